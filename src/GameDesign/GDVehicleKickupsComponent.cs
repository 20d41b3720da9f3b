/*
 * Places a kickup effect under each wheel of a vehicle, driven by the surface each wheel touches.
 * It runs in late update after physics. It reads each wheel's surface material and swaps pooled
 * effects from the kickups system when that surface's kickup asset changes. It then scales each
 * effect by horizontal speed, smoothing the scale over frames. While the vehicle is hidden or its
 * rigidbody is kinematic, all effects are released. While surface immunity is enabled, nothing is
 * updated.
 */
using UnityEngine;

using Engine;

namespace GameDesign
{
	public class GDVehicleKickupsComponent : GDComponent
	{
		/// <summary>
		/// Cached per-wheel state. Material and KickupsFXAsset remember the last surface, so the
		/// asset lookup only runs when a wheel's material changes.
		/// </summary>
		private struct WheelKickup
		{
			public GDKickupsFXComponent	KickupsFX;
			public PhysicMaterial		Material;
			public GDSurfaceKickups		KickupsFXAsset;
			public float				Scale;
		}

 		// system references
		private GDSurfaceSubsystem				m_surfaceSubsystem;
		private GDKickupsSystem					m_kickupsSystem;

		// component references
		private VehicleSimulationState			m_vehicleSimulationState;

		// array
		private WheelKickup[]					m_wheelKickups;

		public GDVehicleKickupsComponent()
		{

		}

		/// <summary>
		/// Ordered after vehicle physics so wheel surfaces and ground positions come from the
		/// current step.
		/// </summary>
		public override int GetUpdateOrder()
		{
			return GDVehiclePhysicsComponent.UpdateOrder + 1;
		}
		
		public override void InitialiseComponent(GDObject self)
		{
			base.InitialiseComponent(self);

			self.OnLateUpdateComponent += LateUpdateComponent;

			m_surfaceSubsystem	= GDSurfaceSubsystem.Instance();
			m_kickupsSystem		= GDKickupsSystem.Instance();

			// Get Components

			var vehiclePhysics = m_self.GetGameplayComponent<GDVehiclePhysicsComponent>();
			m_vehicleSimulationState = vehiclePhysics.VehicleSimulator.getSimulationState();
			// Sized once from the wheel count; the update loops index this array and the
			// simulation's wheels with the same index.
			m_wheelKickups = new WheelKickup[m_vehicleSimulationState.m_wheels.Length];
		}

		public void LateUpdateComponent()
		{
			bool immuneToSurfaces = m_self.Modifications.IsEnabled(GDModification.ImmuneToSurfaces);

			if(!immuneToSurfaces)
			{
				bool isVisible = !m_self.Modifications.IsEnabled(GDModification.HideVehicle);
				var wheels = m_vehicleSimulationState.m_wheels;

	            if (isVisible && !m_self.GetRigidBody().isKinematic)
	            {
					float speed = m_vehicleSimulationState.m_bodyState.m_currentHorizontalSpeedTween;

					for(int i = 0, iMax = m_wheelKickups.Length; i < iMax; ++i)
					{
						// WheelKickup is a struct, so this is a copy; changes persist only through
						// the write-back at the end of the loop body.
						WheelKickup wheelKickup = m_wheelKickups[i];
						VehiclePhysicsWheel wheel = wheels[i];

                        PhysicMaterial surfaceMat = wheel.SurfaceMaterial;
						bool forceScale = false;

                        if (wheelKickup.Material != surfaceMat)
                        {
							GDSurfaceKickups kickupsFX = m_surfaceSubsystem.GetSurfaceKickups(surfaceMat);

							// Different materials can map to the same asset; in that case the
							// running effect is kept as is.
							if(kickupsFX != wheelKickup.KickupsFXAsset)
							{
								if(wheelKickup.KickupsFX != null)
								{
									m_kickupsSystem.ReleaseKickupFX(wheelKickup.KickupsFX);
									wheelKickup.KickupsFX = null;
								}

								if(kickupsFX != null)
								{
									wheelKickup.KickupsFX = m_kickupsSystem.GetKickupFX(kickupsFX);
									// A newly acquired effect jumps straight to its target scale
									// instead of easing from a stale value.
									forceScale = true;
								}

								wheelKickup.KickupsFXAsset = kickupsFX;
							}

                            wheelKickup.Material = surfaceMat;
                        }

						if(wheelKickup.KickupsFX != null)
						{
							var transform = wheelKickup.KickupsFX.Transform;

							// For example, asset Scale 2 and a curve value of 0.5 at the current
							// speed give a target of 1.
							float targetScale = wheelKickup.KickupsFXAsset.Scale * wheelKickup.KickupsFXAsset.SpeedToScale.Evaluate(speed);

							if(forceScale)
							{
								wheelKickup.Scale = targetScale;
							}
							else
							{
		                        // Otherwise the scale eases toward the target each frame, using
		                        // the frame delta.
		                        wheelKickup.Scale = Tween.FramerateCompensatedTween(
		                        	wheelKickup.Scale,
		                        	targetScale,
		                        	2.0f,
		                        	GameTime.DeltaTime);
							}

							transform.localPosition = wheel.getGroundPos();
							transform.localScale = new Vector3(wheelKickup.Scale, wheelKickup.Scale, wheelKickup.Scale);
						}

						m_wheelKickups[i] = wheelKickup;
					}
	            }
	            else
	            {
					// Clearing Material and the asset too forces a fresh lookup once the vehicle
					// is visible and non-kinematic again.
					for(int i = 0, iMax = m_wheelKickups.Length; i < iMax; ++i)
					{
						WheelKickup wheelKickup = m_wheelKickups[i];

						if(wheelKickup.KickupsFX != null)
						{
							m_kickupsSystem.ReleaseKickupFX(wheelKickup.KickupsFX);

							wheelKickup.KickupsFX = null;
							wheelKickup.KickupsFXAsset = null;
							wheelKickup.Material = null;
							wheelKickup.Scale = 0.0f;

							m_wheelKickups[i] = wheelKickup;
						}
					}
				}
			}
		}
	}
}
