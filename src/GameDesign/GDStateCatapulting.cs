/*
 * Hands the affected vehicle to a catapult contraption for animation while that catapult stays in
 * its PreFire state. On activation the catapult is taken from the current aggressor, and the
 * vehicle's pose relative to it is recorded and registered. Each update ends the state if the
 * catapult reference is gone, or if a state-machine catapult has left PreFire. Deactivation
 * unregisters the vehicle and drops both references.
 */
using Engine;
using UnityEngine;

namespace GameDesign
{
	public class GDStateCatapulting : GDState
	{
		public GDStateCatapulting()
		{
		}

		public override GDStateInstance CreateInstance(GDObject owner)
		{
			return new GDStateCatapultingInstance(this, owner);
		}
	}

	public class GDStateCatapultingInstance : GDStateInstance
	{
		private GDVehicleObject m_affectedVehicle;
		private GDContraptionObjectCatapult m_catapult;
		private GenericTransform m_initialTransform;
		/// <summary>
		/// Compared against the catapult state machine's CurrentStateHash on every update.
		/// </summary>
		private int m_preFireState = HashUtils.HashString("PreFire");

		public GDStateCatapultingInstance(GDState state, GDObject owner) : base(state, owner)
		{
		}

		protected override void OnActivate(ref GDContext context)
		{
			base.OnActivate(ref context);
			TriggerCatapult(ref context);
		}

		protected override void OnDeactivate(GDRemoveStateMode removeMode, ref GDContext context)
		{
			base.OnDeactivate(removeMode, ref context);
			if (m_catapult != null)
				m_catapult.RemoveObjectToAnimate(m_affectedVehicle);
			m_catapult = null;
			m_affectedVehicle = null;
		}

		protected override void OnUpdate()
		{
			base.OnUpdate();

			// If we lose reference to the catapult, then we will deactivate immediately
			if (m_catapult == null)
			{
				SelfDeactivateState();
			}
			else
			{
				var sm = m_catapult.Object as GDContraptionStateMachineObject;

				// If no longer in the right state
				if (sm != null)
				{
					// If the catapult's object is not a state machine, this check never ends the
					// state.
					if (sm.CurrentStateHash != m_preFireState)
					{
						SelfDeactivateState();
					}
				}
			}
		}

		void SelfDeactivateState()
		{
			var context = m_owner.Context;
			m_owner.DeactivateState(m_state, GDRemoveStateMode.Clear, GDRemoteAffectMode.LocalAffectsLocal | GDRemoteAffectMode.RemoteAffectsLocal, ref context);
		}

		void TriggerCatapult(ref GDContext context)
		{
			if (m_catapult != null)
				return;

			// The state stays bound to nothing if the aggressor has no catapult component or Self
			// is not a vehicle, and the next update then deactivates it.
			var catapult = context.CurrentAggressor.GetGameplayComponent<GDContraptionObjectCatapult>();
			if (catapult == null)
				return;

			var vehicle = context.Self as GDVehicleObject;
			if (vehicle == null)
				return;
				
			m_catapult = catapult;
			m_affectedVehicle = vehicle;

			// Create a transform of the car as it is now
			m_initialTransform = new GenericTransform(m_affectedVehicle);
			// Position and rotation are stored in the catapult's local space. The rotation is the
			// inverse of the catapult's rotation times the vehicle's rotation, so the pose does
			// not depend on where the catapult currently is.
			m_initialTransform.Position = catapult.Transform.InverseTransformPoint(m_affectedVehicle.CachedPosition);
			var inverseRot = Quaternion.Inverse(catapult.Transform.rotation);
			m_initialTransform.Rotation = inverseRot * m_affectedVehicle.CachedRotation;

			m_catapult.AddObjectToAnimate(m_affectedVehicle, m_initialTransform);
		}
	}
}
