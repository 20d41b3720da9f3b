/*
 * Picks a recovery strategy for an entrant when the component initialises, based on the level's
 * game archetype and then its game mode. It then forwards late updates, level restarts, vehicle
 * set and remove events, vehicle status changes, network serialization and the prevent-recovery
 * and pending-vehicle requests to that strategy. The forwarding methods check the strategy for
 * null, because Invalid, or any archetype the switch does not list, leaves none chosen.
 */
using UnityEngine;
using Gameplay;
using Gameplay.Progression;

namespace GameDesign
{
	public class GDVehicleRecoveryComponent : GDEntrantComponent
	{
		// Internal
		VehicleRecoveryLogic m_recoveryLogic;

		#region Properties
		public VehicleRecoveryLogic RecoveryLogic {
			get { 
				return m_recoveryLogic; 
			} 
		}

		public bool IsRecovering {
			get {
				return m_recoveryLogic.IsRecovering;
			}
		}

		public bool IsRecoveryPrevented {
			get {
				return m_recoveryLogic.IsRecoveryPrevented;
			}
		}

		public VehicleChoice PendingVehicleChange {
			get {
				return m_recoveryLogic.PendingVehicleChange;
			}
		}

		public VehicleRecoveryLogic.EState State
		{
			get
			{
				// Reports Off when no strategy was chosen, for example under the Invalid
				// archetype.
				return m_recoveryLogic != null ? m_recoveryLogic.State : VehicleRecoveryLogic.EState.Off;
			}
		}
		#endregion
		#region Public methods
		public override void InitialiseComponent (GDObject self)
		{
			base.InitialiseComponent (self);
			// These subscriptions route the owning object's late update and level restart into the
			// public handlers below.
			self.OnLateUpdateComponent += LateUpdateComponent;
			self.OnRestartLevelFlow += OnRestartLevelFlow;

			// Selection example: Battle archetype with TutorialBattle mode gives
			// VehicleRecoveryLogicTutorialBattle. Battle with any mode not named gives
			// VehicleRecoveryLogicBattle, and Racing gives Elimination or else Race.
			EGameArchetype gameArchetype = LevelLoadingContext.Instance().GameArchetype;
			switch (gameArchetype)
			{
				case EGameArchetype.Racing:
				{
					EGameMode gameMode = LevelLoadingContext.Instance().GameMode;
					if (gameMode == EGameMode.Elimination)
					{
						m_recoveryLogic = new VehicleRecoveryLogicElimination();
					}
					else
					{
						m_recoveryLogic = new VehicleRecoveryLogicRace();
					}
				}
				break;

				case EGameArchetype.Battle:
				{
					EGameMode gameMode = LevelLoadingContext.Instance().GameMode;
					if (gameMode == EGameMode.Territory)
					{
						m_recoveryLogic = new VehicleRecoveryLogicTerritory();
					}
					else if (gameMode == EGameMode.TutorialBattle)
					{
						m_recoveryLogic = new VehicleRecoveryLogicTutorialBattle();
					}
					else if (gameMode == EGameMode.LocalDeathmatch)
					{
						m_recoveryLogic = new VehicleRecoveryLogicLocalDeathmatch();
					}
					else
					{
						m_recoveryLogic = new VehicleRecoveryLogicBattle();
					}
				}
				break;


				case EGameArchetype.Debug:
					{
						m_recoveryLogic = new VehicleRecoveryLogicDebug();
					}
				break;

				// Invalid assigns no logic, so m_recoveryLogic stays null and Initialise is
				// skipped just below.
				case EGameArchetype.Invalid:
				break;
			}
			if (m_recoveryLogic != null)
			{
				// m_self is set by base.InitialiseComponent above. If the owner is not a
				// GDEntrantObject, the cast passes null as the entrant.
				m_recoveryLogic.Initialise(this, m_self as GDEntrantObject);
			}
		}

		public void LateUpdateComponent()
		{
			if (m_recoveryLogic != null)
			{
				m_recoveryLogic.UpdateRecovery();
			}
		}

		public void OnRestartLevelFlow()
		{
			if (m_recoveryLogic != null)
			{
				m_recoveryLogic.OnRestartLevelFlow();
			}
		}

		public override void OnRemoveVehicle(GDVehicleObject vehicle)
		{
			base.OnRemoveVehicle(vehicle);
			if (m_recoveryLogic != null)
			{
				m_recoveryLogic.OnRemoveVehicle(vehicle);
			}
		}

		public override void OnSetVehicle(GDVehicleObject vehicle)
		{
			base.OnSetVehicle(vehicle);
			if (m_recoveryLogic != null)
			{
				m_recoveryLogic.OnSetVehicle(vehicle);
			}
		}

		public override bool IsNetworkSerializationEnabled()
		{
			// Always true, so serialize and deserialize run even with no strategy; they then write
			// and read nothing.
			return true;
		}

		public override void OnNetworkDeserialize(NetworkUtils.Reader reader)
		{
			if (m_recoveryLogic != null)
			{
				m_recoveryLogic.OnNetworkDeserialize(reader);
			}

		}

		public override void OnNetworkSerialize(NetworkUtils.Writer writer)
		{
			if (m_recoveryLogic != null)
			{
				m_recoveryLogic.OnNetworkSerialize(writer);
			}

		}

		public void SetPreventRecovery(bool preventRecovery)
		{
			if (m_recoveryLogic != null)
			{
				m_recoveryLogic.SetPreventRecovery(preventRecovery);
			}
		}

		public void SetPendingVehicleChange(VehicleChoice choice)
		{
			if (m_recoveryLogic != null)
			{
				m_recoveryLogic.SetPendingVehicleChange(choice);
			}
		}

		/// <summary>
		/// Called from the proxy component on the vehicle. The context is not passed on to the
		/// strategy.
		/// </summary>
		public void OnVehicleStatusChanged(GDObjectStatus previousStatus, GDObjectStatus newStatus, GDStatusChangeType statusChangeType, ref GDContext context)
		{
			if (m_recoveryLogic != null)
			{
				m_recoveryLogic.OnObjectStatusChanged(previousStatus, newStatus, statusChangeType);
			}
		}
		#endregion
	}
}
