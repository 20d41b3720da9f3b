/*
 * Forwards camera shake requests raised on a vehicle object to its context owner. Play is
 * forwarded only while the object is player controllable and its vehicle AI is not in control.
 * Stop is forwarded unconditionally, so shakes started earlier can still be ended.
 */
using UnityEngine;
using Game;
using Engine;

namespace GameDesign
{
	public class GDCameraShakeProxyComponent : GDComponent
	{

		private GDVehicleObject m_vehicle;
		
		#region GDComponent
		
		public override void InitialiseComponent (GDObject self)
		{
			base.InitialiseComponent (self);

			// OnPlayCameraShake reads the vehicle AI through this cast.
			m_vehicle = m_self as GDVehicleObject;

			self.OnPlayCameraShake += OnPlayCameraShake;
			self.OnStopCameraShake += OnStopCameraShake;
		}
		
		#endregion
		
		public void OnPlayCameraShake (CameraShakeEffect effect, float amplitude, float delay, float playSpeed, ref GDContext context)
		{
			if ( m_self.Modifications.IsEnabled(GDModification.PlayerControllable) && !m_vehicle.VehicleAI.IsAIControlled) 
			{
				m_self.Context.Owner.PlayCameraShake (effect, amplitude, delay, playSpeed, ref context);
			}
		}
		
		public void OnStopCameraShake (CameraShakeEffect effect, ref GDContext context)
		{
			m_self.Context.Owner.StopCameraShake (effect, ref context);
		}
	}
}
