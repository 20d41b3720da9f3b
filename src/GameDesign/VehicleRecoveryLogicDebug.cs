namespace GameDesign
{
	/// <summary>
	/// Recovery for the debug levels: a lost vehicle comes back at once where it first started.
	/// </summary>
	public class VehicleRecoveryLogicDebug : VehicleRecoveryLogic
	{
		public VehicleRecoveryLogicDebug()
		{
		}

		public override void StartRecovery(GDStatusChangeType statusChangeType)
		{
			GDVehicleObject vehicle = m_entrant.Vehicle;
			// Nothing happens for a missing or invalid vehicle; the state stays as it was.
			if (vehicle != null && vehicle.IsValid)
			{
				var oldState = m_state;
				m_state = EState.Respawning;
				m_statusChangeType = statusChangeType;
				HandleStateChange(oldState, m_state);
			}
		}

		public override void UpdateRecovery()
		{
			// Only the peer controlling the vehicle finishes the respawn, one update after it
			// started.
			if (m_state == EState.Respawning && m_recoveryComponent.IsLocallyControlled)
			{
				m_state = EState.Off;
				HandleStateChange(EState.Respawning, EState.Off);
			}
		}

		protected override void HandleStateChange(EState previousState, EState newState)
		{
			if (newState == EState.Respawning)
			{
				GDVehicleObject vehicle = m_entrant.Vehicle;
				// The vehicle is placed at its initial transform before the base class handles the
				// state change.
				TriggerRespawnAtTransform(vehicle.InitialPosition);
			}

			base.HandleStateChange(previousState, newState);
		}
	}
}
