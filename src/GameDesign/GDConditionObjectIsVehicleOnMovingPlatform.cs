/*
 * Passes when the selected vehicle's physics body state reports that it is on a moving platform.
 */
using UnityEngine;

namespace GameDesign
{
	public class GDConditionObjectIsVehicleOnMovingPlatform : GDCondition
	{
		[SerializeField]
		private GDObjectSelectorSingle m_objectToTest = GDObjectSelectorSingle.CurrentTarget;
		
        /// <summary>
        /// When empty, the check applies in any level. Otherwise only a level whose name matches
        /// exactly can pass.
        /// </summary>
        [SerializeField]
        private string m_forceLevel;


		public GDConditionObjectIsVehicleOnMovingPlatform()
		{
		}
		public override bool IsFulfilledInternal(ref GDContext context)
		{
			GDObject objectRef = context.SelectObject(m_objectToTest);
			if (objectRef != null)
			{
			    GDVehicleObject gdVehicle = objectRef as GDVehicleObject;
			    if (gdVehicle != null)
			    {

                    // A level-name mismatch gives false before any physics query. Objects that are
                    // not vehicles also give false.
                    if (string.IsNullOrEmpty(m_forceLevel) == false && m_forceLevel != LevelLoadingContext.Instance().LevelName)
			        {
			            return false;
			        }

                    return gdVehicle.VehiclePhysics.VehicleSimulator.getBodyState().IsOnMovingPlatform();
			    }
			}
			return false;
		}
	}
}
