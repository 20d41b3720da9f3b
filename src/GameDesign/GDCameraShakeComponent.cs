/*
 * Plays camera shake effects on the player camera, but only for a locally controlled object whose
 * owner exists and is not an NPC. InitialiseComponent creates the effect player and subscribes to
 * the object's update and play/stop shake events only in that case. OnBecomeValid then adds the
 * player to the camera logic exposed by GDPlayerFlowComponent, and OnBecomeInvalid removes it.
 * Removing a vehicle stops every running shake.
 */
using UnityEngine;
using Engine;
using Game;

namespace GameDesign
{
	public class GDCameraShakeComponent : GDEntrantComponent
	{
		CameraShakeEffectPlayer	m_cameraShakeEffectPlayer;

		#region GDEntrantComponent

		public override int GetUpdateOrder ()
		{
			// Update order is set one step after GDPlayerFlowComponent, whose camera logic holds
			// the shake player as an effect.
			return GDPlayerFlowComponent.UpdateOrder + 1;
		}

		public override void InitialiseComponent (GDObject self)
		{
			base.InitialiseComponent (self);

			var owner = m_self.Context.Owner;

			if (self.IsLocallyControlled &&
				owner != null &&
				!owner.Persona.IsNPC)
			{
				self.OnUpdateComponent += UpdateComponent;
				self.OnPlayCameraShake += OnPlayCameraShake;
				self.OnStopCameraShake += OnStopCameraShake;

				// The handlers above call the player without null checks, so they are subscribed
				// only in the same branch that creates it.
				m_cameraShakeEffectPlayer = new CameraShakeEffectPlayer();
			}
		}

		public override void OnBecomeValid ()
		{
			base.OnBecomeValid ();

			// A null player means initialisation skipped this object, so there is nothing to
			// register.
			if (m_cameraShakeEffectPlayer != null)
			{
				var componentFlow = m_self.GetGameplayComponent<GDPlayerFlowComponent> ();
				if (componentFlow != null)
				{
					CameraLogic	playerCameraLogic = componentFlow.PlayerCameraLogic;
					if (playerCameraLogic != null)
					{
						playerCameraLogic.AddCameraEffect (m_cameraShakeEffectPlayer);
					}
				}
			}
		}

		public override void OnBecomeInvalid ()
		{
			if (m_cameraShakeEffectPlayer != null)
			{
				var componentFlow = m_self.GetGameplayComponent<GDPlayerFlowComponent> ();
				if (componentFlow != null)
				{
					CameraLogic	playerCameraLogic = componentFlow.PlayerCameraLogic;
					if (playerCameraLogic != null)
					{
						// Mirrors the registration in OnBecomeValid and runs before the base
						// invalidation.
						playerCameraLogic.RemoveCameraEffect (m_cameraShakeEffectPlayer);
					}
				}
			}

			base.OnBecomeInvalid ();
		}

		#endregion

		public void UpdateComponent()
		{
			m_cameraShakeEffectPlayer.Update ();
		}

		public void OnPlayCameraShake (CameraShakeEffect effect, float amplitude, float delay, float playSpeed, ref GDContext context)
		{
			m_cameraShakeEffectPlayer.Play (effect, amplitude, delay, playSpeed);
		}

		public void OnStopCameraShake (CameraShakeEffect effect, ref GDContext context)
		{
			m_cameraShakeEffectPlayer.Stop (effect);
		}

		public override void OnRemoveVehicle (GDVehicleObject vehicle)
		{
			// Null when initialisation did not create a player.
			if (m_cameraShakeEffectPlayer != null)
			{
				m_cameraShakeEffectPlayer.StopAll ();
			}
		}
	}
}
