/*
 * Runs the state machine for a carryable game-mode objective: waiting to spawn, sitting at its
 * base, carried by an entrant's vehicle, lying abandoned, respawning or exploding. On the locally
 * controlled copy, the public methods ReturnToBase, PickupObjectiveObject, DropObjectiveObject and
 * TriggerRespawn apply their matching *Internal method and then broadcast the new state as message
 * 7. Other peers either apply that notification directly or send message 6 to the owner, and only
 * the host acts on it. UpdateObject advances per-state timers each frame, makes a carried
 * objective follow its courier's vehicle, and returns an abandoned objective to base when its
 * countdown ends. ChangeState fires designer-configured action arrays on specific transitions, and
 * subclasses supply the collision response, the carrying state and the respawn duration.
 */
using System;
using System.Collections.Generic;
using Engine;
using Multiplayer;
using Gameplay;
using Gameplay.Mutator;
using UnityEngine;

namespace GameDesign
{
	public abstract class GDContraptionObjectiveObject : GDContraptionObject
	{
		public enum EState
		{
			eUninitialised,
			eInBase,
			eInTransit,
			eAbandoned,
			eRespawning,
			eExploding
		}

		public enum ETeamAffiliation
		{
			eTeamA,
			eTeamB,
			eNone
		}

		/// <summary>
		/// Values start at 6 and match the literal IDs passed to StartObjectMessage (6u requests a
		/// change, 7u notifies one); OnNetworkReceiveMessage only decodes IDs of 6 or more and
		/// leaves lower IDs to the base class.
		/// </summary>
		protected enum ENetMessageObjectiveExtension
		{
			RequestStateChange = 6,
			NotifyStateChange,
			Last
		}

		[Serializable]
		private class EventTriggers
		{
			[SerializeField]
			protected GDActionArray m_spawnedActions;

			[SerializeField]
			protected GDActionArray m_despawnedActions;

			[SerializeField]
			protected GDActionArray m_pickedUpActions;

			[SerializeField]
			protected GDActionArray m_droppedActions;

			[SerializeField]
			protected GDActionArray m_scoredActions;

			[SerializeField]
			protected GDActionArray m_destroyedFragileActions;

			public GDActionArray SpawnedActions
			{
				get
				{
					return m_spawnedActions;
				}
			}

			public GDActionArray DespawnedActions
			{
				get
				{
					return m_despawnedActions;
				}
			}

			public GDActionArray PickedUpActions
			{
				get
				{
					return m_pickedUpActions;
				}
			}

			public GDActionArray DroppedActions
			{
				get
				{
					return m_droppedActions;
				}
			}

			public GDActionArray ScoredActions
			{
				get
				{
					return m_scoredActions;
				}
			}

			public GDActionArray DestroyedFragileActions
			{
				get
				{
					return m_destroyedFragileActions;
				}
			}
		}

		[Serializable]
		private class PickupHelper
		{
			[SerializeField]
			private float m_duration = 0.8f;

			[SerializeField]
			private Vector3 m_startHandle = Vector3.up;

			[SerializeField]
			private Vector3 m_endHandle = Vector3.up;

			private float m_timer;

			private BezierSegment m_bezierSegment;

			private Quaternion m_initialRotation = Quaternion.identity;

			private Quaternion m_targetRotation = Quaternion.identity;

			public Quaternion InitialRotation
			{
				set
				{
					m_initialRotation = value;
				}
			}

			public Quaternion TargetRotation
			{
				set
				{
					m_targetRotation = value;
				}
			}

			public bool IsValid()
			{
				return m_bezierSegment != null;
			}

			public void Invalidate()
			{
				m_timer = 0f;
				m_bezierSegment = null;
			}

			/// <summary>
			/// The handles are offsets above each endpoint, so the curve arcs upward by default
			/// (both handles are Vector3.up); the timer restarts for each new pickup.
			/// </summary>
			public void ConstructBezierSegment(Vector3 objectPosition, Vector3 targetPosition)
			{
				m_timer = 0f;
				m_bezierSegment = new BezierSegment(objectPosition, objectPosition + m_startHandle, targetPosition, targetPosition + m_endHandle);
			}

			/// <summary>
			/// Called every frame while the animation runs so the curve still lands on the vehicle
			/// after it has moved; the start point and start handle stay fixed.
			/// </summary>
			public void UpdateBezierSegment(Vector3 targetPosition)
			{
				m_bezierSegment.End = targetPosition;
				m_bezierSegment.EndHandle = targetPosition + m_endHandle;
			}

			/// <summary>
			/// Progress is elapsed time over duration, for example 0.4 s into a 0.8 s duration
			/// gives 0.5, the curve midpoint and a half slerp; a negative duration skips straight
			/// to progress 1. Reaching 1 clears the segment, so IsValid turns false for later
			/// frames.
			/// </summary>
			public void UpdateProgress(float timeStep, out Vector3 updatedPosition, out Quaternion updatedRotation)
			{
				m_timer += timeStep;
				float progress = 1f;
				if (m_duration >= 0f)
				{
					progress = m_timer / m_duration;
				}
				updatedPosition = m_bezierSegment.GetPosition(progress);
				updatedRotation = Quaternion.Slerp(m_initialRotation, m_targetRotation, progress);
				if (progress >= 1f)
				{
					Invalidate();
				}
			}
		}

		[SerializeField]
		[Tooltip("How long after a flag is dropped before it can be picked up again")]
		protected float m_dropCooldown = 1.3f;

		[SerializeField]
		[Tooltip("How much force to apply to the flag when dropping it (vertical component)")]
		protected float m_dropVerticalVelocity = 2000f;

		[SerializeField]
		[Tooltip("How much force to apply to the flag when dropping it (horizontal component)")]
		protected float m_dropBackwardsVelocity = 2000f;

		[SerializeField]
		[Tooltip("How much force to apply to the flag when dropping it (horizontal component)")]
		protected Vector3 m_courrierPositionOffset = Vector3.zero;

		[SerializeField]
		[Tooltip("How long the flag sits there before returning to its base when dropped")]
		protected float m_abandonedDuration;

		[Tooltip("If an entrant has any of these states, he/she cannot pickup the objective")]
		[SerializeField]
		private GDStateArray m_disallowedStates = new GDStateArray(0);

		[Tooltip("A se3condary collider that is enabled when the object is in its base")]
		[SerializeField]
		private Collider m_baseCollider;

		[SerializeField]
		private EventTriggers m_eventTriggers = new EventTriggers();

		[SerializeField]
		private PickupHelper m_pickupAnimator = new PickupHelper();

		/// <summary>
		/// Changed only through ChangeState, which also resets m_stateTimer.
		/// </summary>
		protected EState m_state;

		protected GDEntrantObject m_courrier;

		protected GDEntrantObject m_lastCourrier;

		protected GameObject m_activeModel;

		protected bool m_modelIsVisible;

		protected Vector3 m_spawnPosition;

		/// <summary>
		/// Seconds spent in the current state; it is reset to zero on every state change and read
		/// by the tweens.
		/// </summary>
		protected float m_stateTimer;

		/// <summary>
		/// Counts up from zero after each pickup, drop, respawn or return to base and stops once it
		/// reaches m_dropCooldown; pickup is refused until then.
		/// </summary>
		protected float m_droppedTimer;

		/// <summary>
		/// Set when an abandoned objective hits a moving platform and cleared when the state leaves
		/// eAbandoned; the two local fields below hold the pose relative to that platform.
		/// </summary>
		protected GDMovingPlatform m_attachedToMovingPlatform;

		protected Vector3 m_movingPlatformLocalPosition;

		protected Quaternion m_movingPlatformLocalRotation;

		protected float m_actualAbandonedDuration;

		protected GameModeProperties m_gameModeProperties;

		/// <summary>
		/// Fraction of the abandoned countdown used, clamped to 0..1. For example, 4 s into a 10 s
		/// duration gives 0.4; a zero or negative duration gives 1, so the objective returns to
		/// base on the next abandoned update.
		/// </summary>
		public float AbandonedTween
		{
			get
			{
				return (m_actualAbandonedDuration > 0f) ? Mathf.Clamp(m_stateTimer / m_actualAbandonedDuration, 0f, 1f) : 1f;
			}
		}

		/// <summary>
		/// Same as AbandonedTween but for the respawn wait; a subclass returning a non-positive
		/// duration gets 1 straight away.
		/// </summary>
		public float RespawnTween
		{
			get
			{
				float result = 1f;
				float respawnDuration = GetRespawnDuration();
				if (respawnDuration > 0f)
				{
					result = Mathf.Clamp(m_stateTimer / respawnDuration, 0f, 1f);
				}
				return result;
			}
		}

		public Vector3 SpawnPosition
		{
			get
			{
				return m_spawnPosition;
			}
		}

		public Vector3 CurrentPosition
		{
			get
			{
				return m_cachedPosition;
			}
		}

		public EState CurrentState
		{
			get
			{
				return m_state;
			}
		}

		public GDEntrantObject Courrier
		{
			get
			{
				return m_courrier;
			}
		}

		/// <summary>
		/// Anything other than resting at its base counts as mobile, including the uninitialised
		/// and respawning states.
		/// </summary>
		public override bool IsMobile
		{
			get
			{
				return m_state != EState.eInBase;
			}
		}

		public override GDObjectCategory GetObjectCategory()
		{
			return GDObjectCategory.GameModeItem;
		}

		/// <summary>
		/// The spawn position is captured from wherever the object sits when it becomes valid, and
		/// every return or respawn teleports back to it; the base collider stays off until
		/// ChangeState enters eInBase.
		/// </summary>
		public override void OnBecomeValid()
		{
			base.OnBecomeValid();
			m_spawnPosition = base.gameObject.transform.position;
			m_actualAbandonedDuration = m_abandonedDuration;
			m_gameModeProperties = GameModeSpecificProperties.GetCurrentGameModeProperties();
			if (m_baseCollider != null)
			{
				m_baseCollider.enabled = false;
			}
			ChangeState(EState.eUninitialised);
			ChangeModelVisibility(false);
		}

		public override void OnBecomeInvalid()
		{
			ChangeState(EState.eUninitialised);
			ChangeModelVisibility(false);
			base.OnBecomeInvalid();
		}

		public override void NotifyRestartLevelFlow()
		{
			base.NotifyRestartLevelFlow();
			ReturnToBaseInternal();
		}

		/// <summary>
		/// Rejects a change to the current status and allows destruction only while the objective
		/// is carried or abandoned.
		/// </summary>
		public override bool CanChangeStatusTo(GDObjectStatus status, GDStatusChangeType statusChangeType, ref GDContext context)
		{
			return status != Status && (status != GDObjectStatus.Destroyed || m_state == EState.eInTransit || m_state == EState.eAbandoned);
		}

		/// <summary>
		/// Timers and state logic run only while the level flow is Playing, but model visibility is
		/// pushed to the active model on every update regardless.
		/// </summary>
		public override void UpdateObject()
		{
			base.UpdateObject();
			if (LevelFlow.Instance() != null && LevelFlow.Instance().CurrentState == ELevelFlowState.Playing)
			{
				// A destroyed objective has already been sent back to base by OnStatusChanged, so
				// the owner reactivates it here on the next playing update.
				if (IsLocallyControlled && Status == GDObjectStatus.Destroyed)
				{
					GDContext context = m_context;
					SetStatus(GDObjectStatus.Active, ref context);
				}
				bool easeRotationToIdentity = true;
				switch (m_state)
				{
				case EState.eUninitialised:
					// Only bomb-delivery properties impose an initial spawn delay; in any other
					// mode the owner sends the objective to base on the first playing update.
					if (IsLocallyControlled && LevelFlow.Instance().CurrentState == ELevelFlowState.Playing)
					{
						m_stateTimer += Time.deltaTime;
						GameModeBombDeliveryProperties gameModeBombDeliveryProperties = m_gameModeProperties as GameModeBombDeliveryProperties;
						if (gameModeBombDeliveryProperties == null || m_stateTimer >= gameModeBombDeliveryProperties.InitialSpawnDelay)
						{
							ReturnToBase();
						}
					}
					break;
				case EState.eRespawning:
					// Every peer advances the timer so RespawnTween stays smooth, but only the
					// owner performs the return, which then reaches the others through the notify
					// message.
					m_stateTimer += Time.deltaTime;
					if (IsLocallyControlled && m_stateTimer >= GetRespawnDuration())
					{
						ReturnToBase();
					}
					break;
				case EState.eInTransit:
					if (m_courrier != null && m_courrier.Vehicle != null && m_courrier.Vehicle.IsValid)
					{
						easeRotationToIdentity = false;
						GDVehicleObject vehicle = m_courrier.Vehicle;
						Vector3 position = vehicle.CachedTransformPoint(m_courrierPositionOffset);
						// The carried pose is the vehicle's rotation with an extra 270 degree yaw
						// about its up axis.
						Quaternion rotation = vehicle.CachedRotation * Quaternion.Euler(0f, 270f, 0f);
						// While the pickup animation is running, the computed vehicle pose becomes
						// the curve's target and is replaced by the interpolated pose for this
						// frame.
						if (m_pickupAnimator.IsValid())
						{
							m_pickupAnimator.UpdateBezierSegment(position);
							m_pickupAnimator.TargetRotation = rotation;
							m_pickupAnimator.UpdateProgress(Time.deltaTime, out position, out rotation);
						}
						m_transform.position = position;
						m_transform.rotation = rotation;
						bool modelIsVisible = m_modelIsVisible;
						// The objective is hidden whenever the courier's vehicle has the
						// HideVehicle modification enabled, and shown again when it is turned off.
						bool showModel = !m_courrier.Vehicle.Modifications.IsEnabled(GDModification.HideVehicle);
						if (modelIsVisible != showModel)
						{
							ChangeModelVisibility(showModel);
						}
					}
					else if (IsLocallyControlled)
					{
						DropObjectiveObject();
					}
					break;
				case EState.eAbandoned:
					// When a subclass pauses the abandoned timer, the count restarts from zero
					// rather than resuming once it is active again.
					if (AbandonedTimerActive())
					{
						m_stateTimer += Time.deltaTime;
						if (IsLocallyControlled && AbandonedTween >= 1f)
						{
							ReturnToBase();
						}
					}
					else
					{
						m_stateTimer = 0f;
					}
					// Keeps an abandoned objective riding a platform it landed on by re-applying
					// the stored local offset each frame.
					if (m_attachedToMovingPlatform != null)
					{
						m_transform.position = m_attachedToMovingPlatform.CachedTransformPoint(m_movingPlatformLocalPosition);
						m_transform.rotation = m_attachedToMovingPlatform.CachedRotation * m_movingPlatformLocalRotation;
					}
					break;
				}
				// Any objective not being carried eases back to an upright identity rotation,
				// using a frame-rate compensated tween with factor 0.8.
				if (easeRotationToIdentity && m_transform.rotation != Quaternion.identity)
				{
					Quaternion from = m_transform.rotation;
					m_transform.rotation = Tween.FramerateCompensatedTween(from, Quaternion.identity, 0.8f, Time.deltaTime);
				}
				if (m_droppedTimer < m_dropCooldown)
				{
					m_droppedTimer += Time.deltaTime;
				}
			}
			if (m_activeModel != null)
			{
				m_activeModel.SetActive(m_modelIsVisible);
			}
		}

		protected override GDUpdateType GetRequiredUpdates()
		{
			GDUpdateType updateType = base.GetRequiredUpdates();
			return updateType | GDUpdateType.Update;
		}

		/// <summary>
		/// Reports no owning entrant for this object.
		/// </summary>
		protected override GDEntrantObject GetNetworkOwnerEntrant()
		{
			return null;
		}

		protected override void OnStatusChanged(GDObjectStatus previousStatus, GDObjectStatus newStatus, GDStatusChangeType statusChangeType, ref GDContext context)
		{
			base.OnStatusChanged(previousStatus, newStatus, statusChangeType, ref context);
			if (newStatus == GDObjectStatus.Destroyed)
			{
				ReturnToBaseInternal();
			}
		}

		/// <summary>
		/// Seconds left before an abandoned objective returns to base; with a 10 s duration and a
		/// tween of 0.4, it returns 10 - 4 = 6. It is 0 in every other state.
		/// </summary>
		public virtual float GetCurrentTimerValue()
		{
			if (CurrentState == EState.eAbandoned)
			{
				return m_actualAbandonedDuration - m_actualAbandonedDuration * AbandonedTween;
			}
			return 0f;
		}

		public virtual ETeamAffiliation GetCurrentTeamAffiliation()
		{
			return ETeamAffiliation.eNone;
		}

		/// <summary>
		/// Only the controlling side of the touching object reacts, and only while the objective
		/// can be taken (abandoned or at base), so one peer decides each contact.
		/// </summary>
		public override void OnObjectTriggerStay(GDObject obj)
		{
			base.OnObjectTriggerStay(obj);
			if (obj.IsLocallyControlled && (m_state == EState.eAbandoned || m_state == EState.eInBase))
			{
				GDVehicleObject vehicle = obj as GDVehicleObject;
				if (vehicle != null && vehicle.Status == GDObjectStatus.Active)
				{
					OnVehicleCollision(vehicle);
				}
			}
		}

		protected abstract void OnVehicleCollision(GDVehicleObject vehicle);

		/// <summary>
		/// Making the body kinematic here stops physics from moving it, which lets UpdateObject
		/// carry it along with the platform.
		/// </summary>
		public override void OnObjectCollisionEnter(GDObject obj)
		{
			base.OnObjectCollisionEnter(obj);
			if (m_state == EState.eAbandoned)
			{
				GDMovingPlatform movingPlatform = obj as GDMovingPlatform;
				if (movingPlatform != null)
				{
					m_attachedToMovingPlatform = movingPlatform;
					m_movingPlatformLocalPosition = movingPlatform.CachedInverseTransformPoint(CachedPosition);
					m_movingPlatformLocalRotation = Quaternion.Inverse(movingPlatform.CachedRotation) * CachedRotation;
					m_rigidBody.isKinematic = true;
				}
			}
		}

		/// <summary>
		/// Only the owner can start a respawn; other peers follow when they receive message 7
		/// carrying the eRespawning value.
		/// </summary>
		public virtual void TriggerRespawn()
		{
			if (IsLocallyControlled)
			{
				TriggerRespawnInternal();
				if (Networking != null)
				{
					NetworkUtils.Writer writer = Networking.StartObjectMessage(7u);
					writer.WritePackedUInt32((uint)m_state);
					Networking.SendToObject(writer, 0);
				}
			}
		}

		public virtual void ReturnToBase()
		{
			if (IsLocallyControlled)
			{
				ReturnToBaseInternal();
				if (Networking != null)
				{
					NetworkUtils.Writer writer = Networking.StartObjectMessage(7u);
					writer.WritePackedUInt32((uint)m_state);
					Networking.SendToObject(writer, 0);
				}
			}
		}

		/// <summary>
		/// Pickup needs the objective at base or abandoned, a valid vehicle with a states
		/// component, and none of the disallowed states active on that vehicle; a vehicle with no
		/// states component can never pick it up.
		/// </summary>
		public virtual void PickupObjectiveObject(GDEntrantObject entrant)
		{
			bool stateAllowsPickup = false;
			switch (CurrentState)
			{
			case EState.eInBase:
			case EState.eAbandoned:
				stateAllowsPickup = true;
				break;
			}
			bool canPickup = false;
			if (stateAllowsPickup && entrant.Vehicle != null && entrant.Vehicle.IsValid)
			{
				GDStatesComponent gameplayComponent = entrant.Vehicle.GetGameplayComponent<GDStatesComponent>();
				if (gameplayComponent != null)
				{
					canPickup = true;
					int length = m_disallowedStates.Length;
					// Every disallowed state is compared against every state instance, and a
					// single active match blocks pickup.
					for (int i = 0; i < length; i++)
					{
						using (Dictionary<GDState, GDStateInstance>.Enumerator enumerator = gameplayComponent.StateInstances.GetEnumerator())
						{
							while (enumerator.MoveNext())
							{
								GDStateInstance stateInstance = enumerator.Current.Value;
								if (stateInstance.State == m_disallowedStates[i] && stateInstance.IsActive)
								{
									canPickup = false;
								}
							}
						}
					}
				}
			}
			if (canPickup)
			{
				// The owner applies the pickup right away once the drop cooldown has passed and
				// broadcasts the new state with the entrant appended.
				if (IsLocallyControlled && m_droppedTimer >= m_dropCooldown)
				{
					PickupObjectiveObjectInternal(entrant);
					if (Networking != null)
					{
						NetworkUtils.Writer writer = Networking.StartObjectMessage(7u);
						writer.WritePackedUInt32((uint)m_state);
						writer.Write(entrant);
						Networking.SendToObject(writer, 0);
					}
				}
				else if (Networking != null)
				{
					NetworkUtils.Writer requestWriter = Networking.StartObjectMessage(6u);
					requestWriter.WritePackedUInt32(2u);
					requestWriter.Write(entrant);
					Networking.SendToObjectOwner(requestWriter, 0);
				}
			}
		}

		public virtual void DropObjectiveObject()
		{
			if (IsLocallyControlled)
			{
				DropObjectiveObjectInternal();
				if (Networking != null)
				{
					NetworkUtils.Writer writer = Networking.StartObjectMessage(7u);
					writer.WritePackedUInt32((uint)m_state);
					Networking.SendToObject(writer, 0);
				}
			}
			else if (Courrier != null && m_courrier.IsLocallyControlled && Networking != null)
			{
				NetworkUtils.Writer requestWriter = Networking.StartObjectMessage(6u);
				requestWriter.WritePackedUInt32(3u);
				Networking.SendToObjectOwner(requestWriter, 0);
			}
		}

		public override void OnNetworkReceiveMessage(uint messageTypeID, NetworkUtils.Reader reader)
		{
			base.OnNetworkReceiveMessage(messageTypeID, reader);
			if (messageTypeID >= 6)
			{
				// The uint is cast straight to the enum, so an ID above 7 matches neither case and
				// is ignored.
				ENetMessageObjectiveExtension messageType = (ENetMessageObjectiveExtension)(int)messageTypeID;
				switch (messageType)
				{
				case ENetMessageObjectiveExtension.RequestStateChange:
				{
					EState requestedState = (EState)(int)reader.ReadPackedUInt32();
					OnReceiveRequestStateChange(requestedState, reader);
					break;
				}
				case ENetMessageObjectiveExtension.NotifyStateChange:
				{
					EState state = (EState)(int)reader.ReadPackedUInt32();
					OnReceiveNotifyStateChange(state, reader);
					break;
				}
				}
			}
		}

		/// <summary>
		/// Only the host acts on requests, and it forwards valid ones to the public methods, which
		/// broadcast the result; requests for eUninitialised or eExploding are ignored.
		/// </summary>
		protected virtual void OnReceiveRequestStateChange(EState state, NetworkUtils.Reader reader)
		{
			if (!MMNetworkManager.IsHost)
			{
				return;
			}
			switch (state)
			{
			case EState.eUninitialised:
			case EState.eExploding:
				break;
			case EState.eInBase:
				ReturnToBase();
				break;
			case EState.eInTransit:
				if ((m_state != EState.eAbandoned && m_state != EState.eInBase) || !(m_droppedTimer >= m_dropCooldown))
				{
					break;
				}
				// The entrant is read only after the guard passes, because the request carries it
				// after the state value.
				GDObject obj = reader.ReadGDObject();
				GDEntrantObject entrant = obj as GDEntrantObject;
				PickupObjectiveObject(entrant);
				break;
			case EState.eAbandoned:
				if (m_state == EState.eInTransit)
				{
					DropObjectiveObject();
				}
				break;
			case EState.eRespawning:
				if (m_state == EState.eExploding)
				{
					TriggerRespawn();
				}
				break;
			}
		}

		/// <summary>
		/// Applies the owner's broadcast through the *Internal methods, which update state locally
		/// without sending anything further.
		/// </summary>
		protected virtual void OnReceiveNotifyStateChange(EState state, NetworkUtils.Reader reader)
		{
			switch (state)
			{
			case EState.eUninitialised:
			case EState.eExploding:
				ChangeState(state);
				break;
			case EState.eInBase:
				ReturnToBaseInternal();
				break;
			case EState.eAbandoned:
				DropObjectiveObjectInternal();
				break;
			case EState.eRespawning:
				TriggerRespawnInternal();
				break;
			case EState.eInTransit:
				GDObject obj = reader.ReadGDObject();
				GDEntrantObject entrant = obj as GDEntrantObject;
				// Skips the pickup when the same courier already holds the objective, so its
				// carrying state and pickup animation are not applied twice.
				if (m_courrier == null || m_courrier != entrant)
				{
					PickupObjectiveObjectInternal(entrant);
				}
				break;
			}
		}

		/// <summary>
		/// The objective stays hidden at its spawn point until the owner's respawn wait ends and
		/// ReturnToBase shows it again.
		/// </summary>
		public virtual void TriggerRespawnInternal()
		{
			ChangeState(EState.eRespawning);
			ChangeModelVisibility(false);
			base.gameObject.transform.position = m_spawnPosition;
			if (m_rigidBody != null)
			{
				m_rigidBody.detectCollisions = true;
				m_rigidBody.isKinematic = true;
			}
			m_droppedTimer = 0f;
		}

		/// <summary>
		/// Clears any courier and its carrying state, then teleports the objective to its spawn
		/// point, stops and freezes the body, and refreshes the cached position so later reads see
		/// the new location. The drop timer is reset, so the pickup cooldown applies right after a
		/// return to base as well.
		/// </summary>
		protected virtual void ReturnToBaseInternal()
		{
			if (m_courrier != null)
			{
				RemoveCarryingState(m_courrier);
				m_courrier = null;
			}
			ChangeState(EState.eInBase);
			ChangeModelVisibility(true);
			base.gameObject.transform.position = m_spawnPosition;
			if (m_rigidBody != null)
			{
				m_rigidBody.velocity = Vector3.zero;
				m_rigidBody.isKinematic = true;
				m_rigidBody.detectCollisions = true;
			}
			UpdateCachedPositionalData(true);
			m_droppedTimer = 0f;
		}

		protected virtual void PickupObjectiveObjectInternal(GDEntrantObject entrant)
		{
			// A valid entrant clears m_lastCourrier; a null or invalid one stores the previous
			// courier there instead.
			if (entrant != null && entrant.IsValid)
			{
				m_lastCourrier = null;
			}
			else
			{
				m_lastCourrier = m_courrier;
			}
			m_courrier = entrant;
			if (m_courrier != null && m_courrier.Vehicle != null && m_courrier.Vehicle.IsValid)
			{
				m_pickupAnimator.ConstructBezierSegment(CachedPosition, m_courrier.Vehicle.CachedPosition);
			}
			if (m_rigidBody != null)
			{
				// The body is made kinematic with collisions off, so physics neither moves the
				// objective nor lets it hit the vehicle while the in-transit update positions it.
				m_rigidBody.isKinematic = true;
				m_rigidBody.detectCollisions = false;
			}
			if (m_courrier != null)
			{
				ApplyCarryingState(m_courrier);
			}
			m_droppedTimer = 0f;
			ChangeState(EState.eInTransit);
		}

		/// <summary>
		/// The state changes to eAbandoned before m_courrier is cleared; m_lastCourrier keeps the
		/// courier who dropped it.
		/// </summary>
		protected virtual void DropObjectiveObjectInternal()
		{
			if (m_courrier != null)
			{
				RemoveCarryingState(m_courrier);
			}
			if (m_rigidBody != null)
			{
				Vector3 courierForward = Vector3.forward;
				Vector3 courierVelocity = Vector3.zero;
				if (m_courrier != null && m_courrier.Vehicle != null && m_courrier.Vehicle.IsValid)
				{
					courierForward = m_courrier.Vehicle.CachedForward;
					Rigidbody rigidBody = m_courrier.Vehicle.GetRigidBody();
					if (rigidBody != null)
					{
						courierVelocity = rigidBody.velocity;
					}
				}
				// The drop inherits the vehicle's velocity plus a push backwards and upwards. For
				// example, a velocity of (10,0,0), a forward of (1,0,0) and both drop values at
				// 2000 give (-1990, 2000, 0). With no valid vehicle the forward defaults to world
				// forward and the inherited velocity to zero.
				Vector3 dropVelocity = courierVelocity + courierForward * -1f * m_dropBackwardsVelocity + Vector3.up * m_dropVerticalVelocity;
				m_rigidBody.isKinematic = false;
				m_rigidBody.detectCollisions = true;
				m_rigidBody.velocity = dropVelocity;
			}
			m_pickupAnimator.Invalidate();
			ChangeState(EState.eAbandoned);
			ChangeModelVisibility(true);
			m_lastCourrier = m_courrier;
			m_courrier = null;
			m_droppedTimer = 0f;
		}

		/// <summary>
		/// Actions fire before m_state is updated, so they run while the previous state is still
		/// current. Transition actions depend on the old state: leaving eAbandoned for base fires
		/// despawned actions, and leaving eRespawning or eUninitialised for base fires spawned
		/// actions. Entering eInTransit fires picked-up actions from any state.
		/// </summary>
		protected virtual void ChangeState(EState newState)
		{
			if (m_state != newState)
			{
				bool baseColliderEnabled = false;
				bool fireSpawnedActions = false;
				bool fireDespawnedActions = false;
				switch (m_state)
				{
				case EState.eAbandoned:
					m_attachedToMovingPlatform = null;
					if (newState == EState.eInBase)
					{
						fireDespawnedActions = true;
					}
					break;
				case EState.eRespawning:
					if (newState == EState.eInBase)
					{
						fireSpawnedActions = true;
					}
					break;
				case EState.eUninitialised:
					if (newState == EState.eInBase)
					{
						fireSpawnedActions = true;
					}
					break;
				case EState.eInTransit:
					if (newState == EState.eAbandoned)
					{
						// When either fragile mutator is set to exactly 1, a drop from a carrier
						// runs the fragile-destroyed actions instead of the dropped actions.
						if (LevelLoadingContext.Instance().GetMutator(MutatorType.FlagFragile) == 1f || LevelLoadingContext.Instance().GetMutator(MutatorType.BombFragile) == 1f)
						{
							m_eventTriggers.DestroyedFragileActions.Execute(ref m_context);
						}
						else
						{
							m_eventTriggers.DroppedActions.Execute(ref m_context);
						}
					}
					break;
				}
				switch (newState)
				{
				case EState.eInTransit:
					m_eventTriggers.PickedUpActions.Execute(ref m_context);
					break;
				case EState.eInBase:
					baseColliderEnabled = true;
					break;
				}
				if (fireSpawnedActions)
				{
					m_eventTriggers.SpawnedActions.Execute(ref m_context);
				}
				if (fireDespawnedActions)
				{
					m_eventTriggers.DespawnedActions.Execute(ref m_context);
				}
				// The base collider is enabled only in eInBase and disabled on any other
				// transition.
				if (m_baseCollider != null && m_baseCollider.enabled != baseColliderEnabled)
				{
					m_baseCollider.enabled = baseColliderEnabled;
				}
				m_state = newState;
				m_stateTimer = 0f;
			}
		}

		/// <summary>
		/// Only records the flag; UpdateObject applies it to the active model on its next call.
		/// </summary>
		protected virtual void ChangeModelVisibility(bool visible)
		{
			m_modelIsVisible = visible;
		}

		/// <summary>
		/// Subclasses can return false to hold the abandoned countdown at zero.
		/// </summary>
		protected virtual bool AbandonedTimerActive()
		{
			return true;
		}

		protected void ApplyCarryingState(GDEntrantObject entrant)
		{
			GDState carryingFlagState = GetCarryingFlagState();
			if (carryingFlagState != null && entrant.Vehicle != null && entrant.Vehicle.IsValid)
			{
				// The vehicle is recorded as the aggressor in the shared context before the
				// carrying state is activated on it.
				m_context.CurrentAggressor = entrant.Vehicle;
				entrant.Vehicle.ActivateState(carryingFlagState, GDConstants.DefaultRemoteAffectMode, ref m_context);
			}
		}

		protected void RemoveCarryingState(GDEntrantObject entrant)
		{
			GDState carryingFlagState = GetCarryingFlagState();
			if (carryingFlagState != null && entrant.Vehicle != null && entrant.Vehicle.IsValid)
			{
				entrant.Vehicle.DeactivateState(carryingFlagState, GDRemoveStateMode.Gameplay, GDConstants.DefaultRemoteAffectMode, ref m_context);
			}
		}

		protected abstract GDState GetCarryingFlagState();

		protected abstract float GetRespawnDuration();
	}
}
