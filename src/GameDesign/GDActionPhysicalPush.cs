/*
 * Pushes each selected object along a direction that is worked out per object, with an optional
 * fixed-energy mode. For each target, the context's CurrentObject is set to that target first, so
 * the direction and the push both see it. The previous CurrentObject is restored after the loop,
 * and the selected list is released. With no direction asset set, the action does nothing and
 * selects nothing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GameDesign
{

	public class GDActionPhysicalPush : GDPhysicalAction
	{
		[Tooltip("The direction the object will be pushed in")]
		[SerializeField]
		private GDDirection m_direction = null;

		[Tooltip("The object to push")]

		[SerializeField]
		private GDObjectSelectorAny m_objectToPush = GDObjectSelectorAny.CurrentTarget;
		
		[Tooltip("The force the object will be pushed with")]
		[SerializeField]
		private float m_force = 10f;

		[SerializeField]
		[Tooltip("Optional: the offset to use when applying the push to impair an angular momentum. Not specifying this value will make the force apply to the centre of mass")]
		private GDOffset m_applicationPointOffset;

		[SerializeField]
		private ForceMode m_forceMode;

		[SerializeField]
		[Tooltip("If this is ticked, the action will add an amount of energy to the target, instead of an amount of velocity. Consequently, the change in velocity will be reduced the faster the target object already moves.")]
		private bool m_fixedEnergy;

		public override void Execute(ref GDContext context)
		{
			if (m_direction == null)
				return;

			List<GDObject> targetObjects = context.SelectObjects(m_objectToPush);
			GDObject prevCurrentObject = context.CurrentObject;
			
			for(int i = 0; i<targetObjects.Count; ++i)
			{
				// Change the 'current' object while calculate the action direction
				context.CurrentObject = targetObjects[i];

				bool found = false;
				// The direction is computed while the target is CurrentObject, so relative
				// directions resolve per target. A target whose direction is not found gets no
				// push.
				Vector3 actionDirection = m_direction.GetDirection(ref context, out found);
				
				if(found)
				{
					// Without fixed energy, the push magnitude is m_force, unchanged.
					float forceFinal = m_force;

					if (m_fixedEnergy)
					{
						Vector3 velocity = context.CurrentObject.GetVelocity();
						float velocityMagnitude = velocity.magnitude;
						// Result = sqrt(speed² + force²) − speed. For example, speed 3 and force 4
						// give sqrt(9+16) − 3 = 2, while speed 0 gives the full 4. A faster target
						// therefore gets a smaller change.
						forceFinal = Mathf.Sqrt(velocityMagnitude * velocityMagnitude + forceFinal * forceFinal) - velocityMagnitude;
					}

					// The scalar is multiplied by the direction, so the direction's length also
					// scales the push. The offset and force mode are passed through as configured.
					context.CurrentObject.PhysicalPush(forceFinal * actionDirection, m_applicationPointOffset, m_forceMode, ref context);
				}
			}
			
			// Restore 'CurrentObject'
			context.CurrentObject = prevCurrentObject;

			context.ReleaseSelectedObjects(targetObjects);
		}
	}

}
