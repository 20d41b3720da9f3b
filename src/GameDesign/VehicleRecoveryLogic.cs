/*
 * Base for recovery strategies. It holds the entrant, its recovery component and the current
 * EState, raises OnRecoveryStateChanged through HandleStateChange, and starts recovery when the
 * vehicle's status becomes Destroyed. Subclasses supply StartRecovery and UpdateRecovery, which
 * are reached through status changes and the component's late update. Initialise must come first
 * because it sets m_entrant. Only the state crosses the network; the virtual defaults report no
 * prevention, no pending change and zero timers.
 */
using UnityEngine;
using NetworkUtils;
using Gameplay;
using Gameplay.Progression;

namespace GameDesign
{
	public abstract class VehicleRecoveryLogic
	{
		/// <summary>
		/// State is service per player entity. This represents the current state of their vehicle's recovery
		/// </summary>
		public enum EState
		{
			Off,
			InitialSpawn,
			Exploding,
			RespawnDelay,
			Respawning,
		}

		public delegate void OnRecoveryStateChangeDelegate(EState previousState, EState newState);

		// Internal
		protected GDVehicleRecoveryComponent m_recoveryComponent;
		protected GDEntrantObject m_entrant;
		/// <summary>
		/// Off means not recovering; IsRecovering is true for every other state, InitialSpawn
		/// included.
		/// </summary>
		protected EState m_state = EState.Off;
		protected GDStatusChangeType m_statusChangeType;

		// Callbacks
		protected OnRecoveryStateChangeDelegate m_onRecoveryStateChanged;
		public event OnRecoveryStateChangeDelegate OnRecoveryStateChanged
		{
			add { m_onRecoveryStateChanged += value; }
			remove { m_onRecoveryStateChanged -= value; }
		}

		protected OnRecoveryStateChangeDelegate m_onRecoveryStateCancelled;
		public event OnRecoveryStateChangeDelegate OnRecoveryStateCancelled
		{
			add { m_onRecoveryStateCancelled += value; }
			remove { m_onRecoveryStateCancelled -= value; }
		}


		#region Properties
		public bool IsRecovering {
			get {
				return m_state != EState.Off;
			}
		}

		public virtual bool IsRecoveryPrevented {
			get {
				return false;
			}
		}

		public virtual VehicleChoice PendingVehicleChange {
			get {
				return null;
			}
		}

		public EState State {
			get {
				return m_state;
			}
		}

		public virtual float ExplodeCountdownTimer {
			get {
				return 0f;
			}
		}
		
		public virtual float ExplodeCountdownTimerDuration {
			get {
				return 0f;
			}
		}
		
		public virtual float RespawnCountdownTimer {
			get {
				return 0f;
			}
		}

		public virtual float RespawnCountdownTimerDuration {
			get {
				return 0f;
			}
		}
		#endregion

		public virtual void Initialise(GDVehicleRecoveryComponent recoveryComponent, GDEntrantObject entrant)
		{
			m_recoveryComponent = recoveryComponent;
			m_entrant = entrant;
		}

		/// <summary>
		/// Notifies subscribers with both states; the null check skips the call when no one has
		/// subscribed. Overrides that skip base leave subscribers unnotified.
		/// </summary>
		protected virtual void HandleStateChange(EState previousState, EState newState)
		{
			// Pass to client/server
			if (m_onRecoveryStateChanged != null)
			{
				m_onRecoveryStateChanged(previousState, newState);
			}
		}

		public abstract void StartRecovery(GDStatusChangeType statusChangeType);
		public abstract void UpdateRecovery();

		/// <summary>
		/// Only a change to Destroyed starts recovery, and the change type is passed on to the
		/// strategy.
		/// </summary>
		public virtual void OnObjectStatusChanged(GDObjectStatus previousStatus, GDObjectStatus newStatus, GDStatusChangeType statusChangeType)
		{
			if (newStatus == GDObjectStatus.Destroyed)
			{
				StartRecovery(statusChangeType);
			}
		}
		
		public virtual void SetPreventRecovery(bool preventRecovery)
		{
		}

		public virtual void SetPendingVehicleChange(VehicleChoice choice)
		{
		}

		public virtual void OnRemoveVehicle(GDVehicleObject vehicle)
		{
		}

		public virtual void OnSetVehicle(GDVehicleObject vehicle)
		{
		}

		public void OnNetworkSerialize(NetworkUtils.Writer writer)
		{
			// The enum goes through int to uint and is packed, and deserialization casts it
			// straight back. For example, Respawning is sent as 4, so enum order must match on
			// both ends.
			writer.WritePackedUInt32((uint)(int)m_state);
		}

		public void OnNetworkDeserialize(NetworkUtils.Reader reader)
		{
			// Assigns the state directly without HandleStateChange, so received states raise no
			// OnRecoveryStateChanged event.
			m_state = (EState)reader.ReadPackedUInt32();
		}

		/// <summary>
		/// Sends the vehicle back to its initial transform; m_state is not changed here.
		/// </summary>
		public virtual void OnRestartLevelFlow()
		{
			// Reset the vehicle to its initial position
			GDVehicleObject vehicle = m_entrant.Vehicle;
			if (vehicle != null && vehicle.IsValid)
			{
				TriggerRespawnAtTransform(m_entrant.Vehicle.InitialPosition);
			}
		}

		protected virtual void TriggerRespawnAtTransform(Engine.GenericTransform transform)
		{
			GDVehicleObject vehicle = m_entrant.Vehicle;
			if (vehicle != null && vehicle.IsValid)
			{
				// The target position and rotation travel on the context given to SetStatus with
				// SpawnAnSetPosition, so the status change carries the transform.
				GDContext context = vehicle.Context;
				context.CurrentPosition = transform.Position;
				context.CurrentRotation = transform.Rotation;
				vehicle.SetStatus(GDObjectStatus.Active, GDStatusChangeType.SpawnAnSetPosition, ref context);
			}
		}
	}

}
