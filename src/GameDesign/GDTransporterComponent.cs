using System;
using System.Collections.Generic;

using UnityEngine;

using Engine;
using Gameplay;

namespace GameDesign
{
	/// <summary>
	/// GDTransporterComponent
	/// </summary>
	public class GDTransporterComponent : GDComponent
	{
		/// <summary>
		/// Current transporter
		/// </summary>
		[ExposeProperty]
		public GDTransporter CurrentTransporter
		{
			get
			{
				// Return current transporter
				return m_currentTransporter;
			}
		}

		/// <summary>
		/// Initialisation
		/// </summary>
		public override void InitialiseComponent(GDObject self)
		{
			// Call base
			base.InitialiseComponent(self);

			// Register delegates
			self.OnFixedUpdateComponent += FixedUpdateComponent;
			self.OnObjectDestroyed += OnDestroyObject;
			self.OnRestartLevelFlow += OnRestartLevelFlow;
		}

		/// <summary>
		/// Fixed updating
		/// </summary>
		public void FixedUpdateComponent()
		{
			// Check for existing transporter
			if (m_currentTransporter != null)
			{
				// Update transportation
				m_currentTransporter.FixedUpdateTransportation();

				// Check if finished
				if (!m_currentTransporter.IsActive)
				{
					// Clear transporter
					m_currentTransporter = null;
				}
			}
		}

		/// <summary>
		/// Destroy object
		/// </summary>
		public void OnDestroyObject(GDStatusChangeType statusChangeType, ref GDContext context)
		{
			// Stop transportation
			StopTransportationInternal();
		}

		/// <summary>
		/// On restart level flow
		/// </summary>
		public void OnRestartLevelFlow()
		{
			// Stop transportation
			StopTransportationInternal();
		}

		/// <summary>
		/// Start transportation
		/// </summary>
		public void StartTransportation(GDTransporter transporter)
		{
			// Initialise transporter
			m_currentTransporter = transporter;
			// The field is set before the transporter starts, so the next fixed update drives it
			// even if StartTransportation reads back through this component. Any transporter
			// already running is replaced without being stopped.
			m_currentTransporter.StartTransportation(m_self);
		}

		/// <summary>
		/// Stop transportation
		/// </summary>
		public void StopTransportationInternal()
		{
			// Check for current transporter
			if (m_currentTransporter != null)
			{
				// Stop transporter & clear
				m_currentTransporter.StopTransportation(true);
				m_currentTransporter = null;
			}
		}

		/// <summary>
		/// Debug drawing
		/// </summary>
		public override void DebugDraw()
		{
			// Call base
			base.DebugDraw();

			// Check for a current transporter
			if (m_currentTransporter != null)
			{
				// Debug draw transporter
				m_currentTransporter.DebugDraw();
			}
		}

		/// <summary>
		/// Current transporter
		/// </summary>
		private GDTransporter m_currentTransporter;
	}

	/// <summary>
	/// GDPostProcessScreenEffectComponent
	/// </summary>
	public class GDPostProcessScreenEffectComponent : GDComponent
	{
		/// <summary>
		/// Runs after the player flow update, so the camera state read in UpdateComponent belongs
		/// to this frame.
		/// </summary>
		public override int GetUpdateOrder()
		{
			// This update must always be after so we can have the most recent information on player
			return GDPlayerFlowComponent.UpdateOrder + 1;
		}

		/// <summary>
		/// Initialisation
		/// </summary>
		public override void InitialiseComponent(GDObject self)
		{
			// Call base
			base.InitialiseComponent(self);

			// Register delegates
			self.OnUpdateComponent += UpdateComponent;
			self.OnPlayPostProcessScreenEffect += OnPlayPostProcessScreenEffect;
			self.OnStopPostProcessScreenEffect += OnStopPostProcessScreenEffect;

			// Initialise post procecss screen effect player
			m_postProcessScreenEffectPlayer = new Game.PostProcessScreenEffectPlayer();
		}

		/// <summary>
		/// Become valid
		/// </summary>
		public override void OnBecomeValid()
		{
			// Call base
			base.OnBecomeValid();

			// Attach post process screen effect player to player's post process logic
			GDPlayerFlowComponent playerFlowComponent = m_self.GetGameplayComponent<GDPlayerFlowComponent>();
			if (playerFlowComponent != null)
			{
				Engine.Graphics.PostProcessLogic postProcessLogic = playerFlowComponent.PlayerPostProcessLogic;
				if (postProcessLogic != null)
				{
					// Attaching happens only when the object becomes valid and both player flow
					// and post-process logic exist; OnBecomeInvalid removes the same instance.
					postProcessLogic.AddPostProcessEffect(m_postProcessScreenEffectPlayer);
				}
			}
		}

		/// <summary>
		/// Become invalid
		/// </summary>
		public override void OnBecomeInvalid()
		{
			// Detach post process screen effect player to player's post process logic
			GDPlayerFlowComponent playerFlowComponent = m_self.GetGameplayComponent<GDPlayerFlowComponent>();
			if (playerFlowComponent != null)
			{
				Engine.Graphics.PostProcessLogic postProcessLogic = playerFlowComponent.PlayerPostProcessLogic;
				if (postProcessLogic != null)
				{
					// Detach comes before the base call, so the player flow is looked up while the
					// object is still in its valid state.
					postProcessLogic.RemovePostProcessEffect(m_postProcessScreenEffectPlayer);
				}
			}

			// Call base
			base.OnBecomeInvalid();
		}

		/// <summary>
		/// Updating
		/// </summary>
		public void UpdateComponent()
		{
			// Assumes this component sits on an entrant object with a player flow; any other owner
			// fails here.
			GDEntrantObject entrantObject = m_self as GDEntrantObject;

			// Get player camera logic from player flow
			Engine.CameraLogic playerCameraLogic = entrantObject.PlayerFlow.PlayerCameraLogic;
			// A missing camera counts as inactive, so effects still update but are told the camera
			// is off.
			bool playerCameraActive = playerCameraLogic == null ? false : playerCameraLogic.IsActive;

			// Update screen effects
			m_postProcessScreenEffectPlayer.Update(playerCameraActive);
		}

		/// <summary>
		/// On play post process screen effect
		/// </summary>
		public void OnPlayPostProcessScreenEffect(Game.PostProcessScreenEffect effect, float delay, float playSpeed, ref GDContext context)
		{
			// Pass through to post process screen effect player
			m_postProcessScreenEffectPlayer.Play(effect, delay, playSpeed);
		}

		/// <summary>
		/// On stop post process screen effect
		/// </summary>
		public void OnStopPostProcessScreenEffect(Game.PostProcessScreenEffect effect, ref GDContext context)
		{
			// Pass through to post process screen effect player
			m_postProcessScreenEffectPlayer.Stop(effect);
		}

		/// <summary>
		/// Post process screen effect player
		/// </summary>
		private Game.PostProcessScreenEffectPlayer m_postProcessScreenEffectPlayer;
	}

	/// <summary>
	/// GDPostProcessScreenEffectProxyComponent
	/// </summary>
	public class GDPostProcessScreenEffectProxyComponent : GDComponent
	{
		/// <summary>
		/// Initialisation
		/// </summary>
		public override void InitialiseComponent(GDObject self)
		{
			// Call base
			base.InitialiseComponent(self);

			// Register delegates
			self.OnPlayPostProcessScreenEffect += OnPlayPostProcessScreenEffect;
			self.OnStopPostProcessScreenEffect += OnStopPostProcessScreenEffect;
		}

		/// <summary>
		/// On play post process screen effect
		/// </summary>
		public void OnPlayPostProcessScreenEffect(Game.PostProcessScreenEffect effect, float delay, float playSpeed, ref GDContext context)
		{
			// Pass through to visual owner
			m_self.Context.Owner.PlayPostProcessScreenEffect(effect, delay, playSpeed, ref context);
		}

		/// <summary>
		/// On stop post process screen effect
		/// </summary>
		public void OnStopPostProcessScreenEffect(Game.PostProcessScreenEffect effect, ref GDContext context)
		{
			// Pass through to visual owner
			m_self.Context.Owner.StopPostProcessScreenEffect(effect, ref context);
		}
	}

	/// <summary>
	/// GDObject progress component.
	/// </summary>
	public class GDProgressComponent : GDComponent
	{
		/// <summary>
		/// Gets a value indicating whether this progress component is enabled.
		/// </summary>
		/// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
		[ExposeProperty]
		public bool Enabled
		{
			get { return m_isEnabled; }
		}

		/// <summary>
		/// Is this component active and tracking?
		/// </summary>
		[ExposeProperty]
		public bool IsActive
		{
			get { return m_isActive; }
		}

		/// <summary>
		/// How long the track is.
		/// </summary>
		[ExposeProperty]
		public float TrackLength
		{
			get { return m_trackLength; }
		}

		/// <summary>
		/// The progress of this object along the track.
		/// </summary>
		[ExposeProperty]
		public float Progress
		{
			get { return m_currentProgress; }
			set { m_currentProgress = value; }
		}

		/// <summary>
		/// The number of laps this object has done on the track.
		/// </summary>
		[ExposeProperty]
		public int Lap
		{
			// Integer laps from total progress. With a track length of 1000, a progress of 2350 is
			// lap 2. A zero track length, left when no TrackSpace existed at initialisation, gives
			// a division by zero.
			get { return (int)(m_currentProgress / m_trackLength); }
		}

		/// <summary>
		/// The progress of this object within the current lap.
		/// </summary>
		[ExposeProperty]
		public float LapProgress
		{
			// Mod keeps the in-lap value within one track length. With a track length of 1000, a
			// progress of 2350 gives 350.
			get { return m_currentProgress.Mod(m_trackLength); }
		}

		/// <summary>
		/// The farthest progress this object has reached.
		/// </summary>
		[ExposeProperty]
		public float FarthestProgress
		{
			get { return m_farthestProgress; }
		}

		/// <summary>
		/// The number of laps covered by the farthest progress of this object.
		/// </summary>
		[ExposeProperty]
		public int FarthestLap
		{
			get { return (int)(m_farthestProgress / m_trackLength); }
		}

		/// <summary>
		/// The farthest progress of this object within its lap.
		/// </summary>
		[ExposeProperty]
		public float FarthestLapProgress
		{
			get { return m_farthestProgress.Mod(m_trackLength); }
		}

		/// <summary>
		/// The number of vehicles ahead of this one
		/// </summary>
		[ExposeProperty]
		public int RacingPosition
		{
			get { return m_racingPosition; }
		}

		/// <summary>
		/// Gets the overtake data for this component.
		/// </summary>
		public OvertakeData OvertakeData
		{
			get { return m_overtakeData; }
		}

		/// <summary>
		/// Resets the progress of this object to the nearest possible point on the track spline.
		/// </summary>
		public void ResetProgress()
		{
			TrackSpace trackSpace = TrackSpace.Instance();
			trackSpace.GetTrackSpaceDistanceExhaustive(m_self.CachedPosition, out m_currentProgress);
			m_farthestProgress = m_currentProgress;
			OvertakeData.Reset();
		}

		/// <summary>
		/// Initialise.
		/// </summary>
		public override void InitialiseComponent(GDObject self)
		{
			base.InitialiseComponent(self);

			self.OnObjectDestroyed += OnDestroyObject;
			self.OnObjectUndestroyed += OnUndestroyObject;
			self.OnRestartLevelFlow += OnRestartLevelFlow;
			self.OnLateUpdateComponent += LateUpdateComponent;

			self.OnModificationEnabled += OnModificationEnabled;
			self.OnModificationDisabled += OnModificationDisabled;

			// Without a TrackSpace the component stays disabled and the overtake data is never
			// created, so every handler checks m_isEnabled before touching it.
			TrackSpace trackSpace = TrackSpace.Instance();
			if(trackSpace != null)
			{
				m_isActive = true;
				m_isEnabled = true;

				m_trackLength = trackSpace.GetTrackLength();
				// Zeroing first clears the largest increment, which the track lookup below does
				// not set.
				ResetOrInitialise();
				trackSpace.GetTrackSpaceDistanceExhaustive(m_self.CachedPosition, out m_currentProgress);
				m_farthestProgress = m_currentProgress;
				m_overtakeData = new OvertakeData(m_self.Context.Owner);
				m_overtakeData.Reset();
			}
		}

		/// <summary>
		/// OnDestroyObject.
		/// </summary>
		public void OnDestroyObject(GDStatusChangeType statusChangeType, ref GDContext context)
		{
			// The destroyed object stops tracking but keeps its progress, so its lap count
			// survives until it is undestroyed.
			if(m_isEnabled)
			{
				m_isActive = false;
				m_overtakeData.Reset();
			}
		}

		/// <summary>
		/// OnUndestroyObject.
		/// </summary>
		public void OnUndestroyObject(GDStatusChangeType statusChangeType, ref GenericTransform location, ref GDContext context)
		{
			if(m_isEnabled)
			{
				m_isActive = true;

				TrackSpace trackSpace = TrackSpace.Instance();
				float newProgress;
				trackSpace.GetTrackSpaceDistanceExhaustive(location.Position, out newProgress);
				// Respawn keeps the lap count: a respawn point at lap distance 900 while progress
				// is 2100 on a 1000 track becomes 1900, not 900.
				m_currentProgress = FloatExtensions.CenterAround(newProgress, m_currentProgress, m_trackLength);
				m_farthestProgress = Mathf.Max(m_currentProgress, m_farthestProgress);
				// The increment is reset so the jump to the respawn point is not counted as
				// movement.
				m_largestProgressIncrement = 0.0f;
				m_overtakeData.Reset();
			}
		}

		/// <summary>
		/// Restart re-reads the track length, since the track may differ, and then re-seeds
		/// progress from the current position.
		/// </summary>
		public void OnRestartLevelFlow()
		{
			TrackSpace trackSpace = TrackSpace.Instance();

			if(m_isEnabled && trackSpace != null)
			{
				m_trackLength = trackSpace.GetTrackLength();
				ResetOrInitialise();
				trackSpace.GetTrackSpaceDistanceExhaustive(m_self.CachedPosition, out m_currentProgress);
				m_farthestProgress = m_currentProgress;
				m_overtakeData.Reset();
			}
		}

		public void LateUpdateComponent()
		{
			if(m_isEnabled)
			{
				if(m_isActive)
				{
					TrackSpace trackSpace = TrackSpace.Instance();

					float lapProgressPre = LapProgress;
					float newLapProgress;
					// The seeded lookup starts from the current progress, so it is only used while
					// tracking is continuous; if it fails, progress is left unchanged for this
					// frame.
					if(trackSpace.GetTrackSpaceDistanceSeeded(m_self.CachedPosition, m_currentProgress, out newLapProgress))
					{
						SetNewProgress(newLapProgress, lapProgressPre);
					}
				}

				// Racing position is only computed for vehicles. It runs even while inactive, so a
				// frozen or destroyed vehicle still ranks against the others.
				if(m_self.GetObjectType() == GDObjectType.Vehicle)
				{
					UpdateRacingPosition();				
					m_overtakeData.Update();
				}
			}
		}

		/// <summary>
		/// On Modification Enabled
		/// </summary>
		public void OnModificationEnabled(GDModification modification)
		{
			if(m_isEnabled)
			{
				if(modification == GDModification.FreezeProgress)
				{
					m_isActive = false;
				}
			}
		}

		/// <summary>
		/// On Modification Disabled
		/// </summary>
		public void OnModificationDisabled(GDModification modification)
		{
			if(m_isEnabled)
			{
				if(modification == GDModification.FreezeProgress)
				{
					TrackSpace trackSpace = TrackSpace.Instance();

					float lapProgressPre = LapProgress;
					float newLapProgress;
					// Progress was frozen, so the vehicle may be far from where it stopped; the
					// exhaustive lookup ignores the stale value and searches the whole track.
					if(trackSpace.GetTrackSpaceDistanceExhaustive(m_self.CachedPosition, out newLapProgress))
					{
						SetNewProgress(newLapProgress, lapProgressPre);
					}

					// Tracking resumes only after the new progress is set, so LateUpdate never
					// seeds a search with the frozen value.
					m_isActive = true;
				}
			}
		}

		/// <summary>
		/// Network channel to send on
		/// </summary>
		public override int NetworkSendChannel()
		{
			// Send on peer-to-peer unreliable
			return GDNetworkSubsystem.PEER_TO_PEER_UNRELIABLE_CHANNEL;
		}

		/// <summary>
		/// Gets network send interval
		/// </summary>
		public override float GetNetworkSendInterval()
		{
			// Send at 1 second interval
			return 1.0f;
		}

		/// <summary>
		/// Gets whether network serialization is enabled
		/// </summary>
		public override bool IsNetworkSerializationEnabled()
		{
			// Always enabled
			return true;
		}

		/// <summary>
		/// On network receive message
		/// </summary>
		public override void OnNetworkDeserialize(NetworkUtils.Reader reader)
		{
			// Check for enabled
			if (m_isEnabled)
			{
				// Read message
				float newProgress = reader.ReadSingle();

				// Check for large difference between current progress and new progress (snap)
				if (Mathf.Abs(newProgress - m_currentProgress) > m_trackLength / 2.0f)
				{
					// Set to new progress
					m_currentProgress = newProgress;
					// Farthest progress only ever grows, so a snap backwards never lowers it.
					m_farthestProgress = Mathf.Max(m_currentProgress, m_farthestProgress);
				}
			}
		}

		/// <summary>
		/// On network serialization
		/// </summary>
		public override void OnNetworkSerialize(NetworkUtils.Writer writer)
		{
			// Check for valid
			if (m_isEnabled)
			{
				// Write message
				writer.Write(m_currentProgress);
			}
		}

		private void ResetOrInitialise()
		{
			m_currentProgress = 0.0f;
			m_farthestProgress = 0.0f;
			m_largestProgressIncrement = 0.0f;
		}

		private void SetNewProgress(float newLapProgress, float previousLapProgress)
		{
			float previousProgress = m_currentProgress;

			// CenterAround places the new lap-relative value on the lap nearest the current
			// progress, so crossing the start line adds or removes a whole track length instead of
			// jumping back by nearly a lap.
			m_currentProgress = FloatExtensions.CenterAround(newLapProgress, m_currentProgress, m_trackLength);
			
			m_farthestProgress = Mathf.Max(m_currentProgress, m_farthestProgress);		
			m_largestProgressIncrement = Mathf.Max(m_largestProgressIncrement, Mathf.Abs(m_currentProgress - previousProgress));
		}

		/// <summary>
		/// Calculates the number of cars ahead of this one and updates m_racingPosition accordingly.
		/// </summary>
		private void UpdateRacingPosition()
		{
			VehicleSystem vehicleSystem = VehicleSystem.Instance();
			// The count starts at zero, so the leader reads 0. Equal progress does not count as
			// ahead, so tied vehicles share a position.
			m_racingPosition = 0;
			
			for(int i = 0, count = vehicleSystem.GetVehicleCount(); i < count; ++i)
			{
				GDVehicleObject vehicle = vehicleSystem.GetVehicle(i);
				// Every other valid vehicle is expected to carry a progress component; the result
				// is used without a null check.
				if(vehicle != m_self && vehicle.IsValid)
				{
					GDProgressComponent progressComponent = vehicle.GetGameplayComponent<GDProgressComponent>();
					if(progressComponent.Progress > this.Progress)
					{
						m_racingPosition++;
					}
				}
			}
		}

		private bool m_isEnabled;
		private bool m_isActive;

		private float m_trackLength;
		private float m_currentProgress;
		private float m_farthestProgress;
		private float m_largestProgressIncrement;
		private int m_racingPosition;		// The number of racers ahead of this one

		private OvertakeData m_overtakeData;
	}

	/// <summary>
	/// GDStatesComponent
	/// </summary>
	public class GDStatesComponent : GDComponent
	{
		enum ENetMessageType
		{
			/// <summary>
			/// Message IDs come from these values, so reordering them breaks compatibility between
			/// peers.
			/// </summary>
			RequestActivate = 0,
			RequestDeactivate,

			NotifyActivate,
			NotifyDeactivate,
		};

		/// <summary>
		/// Activation request resends timeout
		/// </summary>
		const double c_activationRequestSendTimeout = 1.0;

		/// <summary>
		/// State instances
		/// </summary>
		public Dictionary<GDState, GDStateInstance> StateInstances
		{
			get
			{
				// Return state instances
				return m_stateInstances;
			}
			set
			{
				// Set state instances
				m_stateInstances = value;
			}
		}

		/// <summary>
		/// Initialisation
		/// </summary>
		public override void InitialiseComponent(GDObject self)
		{
			// Call base
			base.InitialiseComponent(self);

			// Register delegates
			self.OnLateUpdateComponent += LateUpdateComponent;
			self.OnObjectStatusChanged += OnObjectStatusChanged;
			self.OnActivateState += OnActivateState;
			self.OnDeactivateState += OnDeactivateState;
			self.OnDeactivateStateType += OnDeactivateStateType;
			self.OnRestartLevelFlow += OnRestartLevelFlow;
			self.OnObjectCollisionEnterEvent += OnObjectCollisionEnter;
			self.OnObjectCollisionEnterLocalEvent += OnCollisionEnterLocal;

			// Collections are sized to the number of state assets, the most instances this object
			// can hold, so the dictionary and temp list do not grow during play.
			int numStates = GameAssetSystem.GetAssetCount<GDState>();
			m_stateInstances = new Dictionary<GDState, GDStateInstance>(numStates);
			m_stateInstanceTempList = new List<GDStateInstance>(numStates);
			m_overridenStates = new HashSet<GDState>();
			m_sentActivationRequests = new Dictionary<GDState, double>();
		}

		/// <summary>
		/// Late updating
		/// </summary>
		public void LateUpdateComponent()
		{
			// Update all active state instances
			m_stateInstanceTempList.Clear();
			// Values are copied first because state updates can activate or deactivate states,
			// which may add to the dictionary and would break a live enumerator.
			Dictionary<GDState, GDStateInstance>.Enumerator e = m_stateInstances.GetEnumerator();
			while (e.MoveNext())
			{
				m_stateInstanceTempList.Add(e.Current.Value);
			}

			// The count is taken once, so instances added during this pass are not visited until
			// the next pass.
			for (int i = m_stateInstanceTempList.Count, j = 0; j < i; j++)
			{
				GDStateInstance stateInstance = m_stateInstanceTempList[j];

				if (stateInstance.IsActive)
				{
					stateInstance.Update();
				}
			}

			// Refresh overriden states
			RefreshOverridenStates();
		}

		/// <summary>
		/// On object status changed
		/// </summary>
		public void OnObjectStatusChanged(GDObjectStatus previousStatus, GDObjectStatus newStatus, GDStatusChangeType statusChangeType, ref GDContext context)
		{
			// Update all state instances
			m_stateInstanceTempList.Clear();
			Dictionary<GDState, GDStateInstance>.Enumerator e = m_stateInstances.GetEnumerator();
			while (e.MoveNext())
			{
				m_stateInstanceTempList.Add(e.Current.Value);
			}

			for (int i = m_stateInstanceTempList.Count, j = 0; j < i; j++)
			{
				GDStateInstance stateInstance = m_stateInstanceTempList[j];

				if (stateInstance.IsActive)
				{
					stateInstance.OnObjectStatusChanged(previousStatus, newStatus, statusChangeType, ref context);
				}
			}

			// Refresh overriden states
			RefreshOverridenStates();
		}

		/// <summary>
		/// On activate state
		/// </summary>
		public void OnActivateState(GDState state, GDRemoteAffectMode affectMode, ref GDContext context, GDAction onStateEnableAction = null, GDAction onStateDisableAction = null)
		{
			switch (state.NetworkMode)
			{
				case GDNetworkReplication.Networked:
					// For networked states, only the controlling machine applies the change. The
					// affect-mode flags choose whether local or remote aggressors may affect it. A
					// null aggressor counts as local.
					if (IsLocallyControlled)
					{
						if (context.CurrentAggressor == null || context.CurrentAggressor.IsLocallyControlled)
						{
							if ((affectMode & GDRemoteAffectMode.LocalAffectsLocal) != GDRemoteAffectMode.None)
							{
								// Do on activate state
								DoOnActivateState(state, ref context, onStateEnableAction, onStateDisableAction);
							}
						}
						else
						{
							if ((affectMode & GDRemoteAffectMode.RemoteAffectsLocal) != GDRemoteAffectMode.None)
							{
								// Do on activate state
								DoOnActivateState(state, ref context, onStateEnableAction, onStateDisableAction);
							}
						}
					}
					else
					{
						// On a non-owner, a change is sent as a request to the owner instead of
						// being applied. With no networking, a networked state on a remote object
						// is dropped.
						if (m_self.Networking != null)
						{
							if (context.CurrentAggressor != null && context.CurrentAggressor.IsLocallyControlled)
							{
								if ((affectMode & GDRemoteAffectMode.LocalAffectsRemote) != GDRemoteAffectMode.None)
								{
									// Send request activate message
									SendRequestActivate(state, ref context, onStateEnableAction, onStateDisableAction);
								}
							}
							else
							{
								if ((affectMode & GDRemoteAffectMode.RemoteAffectsRemote) != GDRemoteAffectMode.None)
								{
									// Send request activate message
									SendRequestActivate(state, ref context, onStateEnableAction, onStateDisableAction);
								}
							}
						}
					}
					break;
				case GDNetworkReplication.LocalOnLocalObjects:
					if (IsLocallyControlled)
					{
						// Do on activate state
						DoOnActivateState(state, ref context, onStateEnableAction, onStateDisableAction);
					}
					break;
				case GDNetworkReplication.LocalOnAllObjects:
					// Always do on activate state
					DoOnActivateState(state, ref context, onStateEnableAction, onStateDisableAction);
					break;
			}
		}

		/// <summary>
		/// Do on activate state
		/// </summary>
		private void DoOnActivateState(GDState state, ref GDContext context, GDAction onStateEnableAction, GDAction onStateDisableAction)
		{
			// Check for invulnerability
			if (!m_self.IsInvulnerable || (state.Type & (GDStateType.RemovableDebuff | GDStateType.UnremovableDebuff)) == GDStateType.None)
			{
				// Make sure we are not overriden already
				if (!m_overridenStates.Contains(state))
				{
					// Add overriden states
					GDStateArray overridenStates = state.Overrides;
					for (int i = 0; i < overridenStates.Length; i++)
					{
						m_overridenStates.Add(overridenStates[i]);
					}

					// Deactivate any overriden states
					DeactivateOverridenStates(ref context);

					// Deactivate any states with flags to be overriden by this state
					if ((state.Flags & GDStateFlag.PrimaryAbilityBuff) != GDStateFlag.None)
					{
						DeactivateStatesWithFlag(GDStateFlag.PrimaryAbilityDebuff, ref context);
					}
					if ((state.Flags & GDStateFlag.PrimaryAbilityDebuff) != GDStateFlag.None)
					{
						DeactivateStatesWithFlag(GDStateFlag.PrimaryAbilityBuff, ref context);
					}

					// Check for networking
					if (m_self.Networking != null && state.NetworkMode == GDNetworkReplication.Networked)
					{
						// Send notify activate message
						SendNotifyActivate(state, ref context, onStateEnableAction, onStateDisableAction);
					}

					// Activate state internal
					ActivateStateInternal(state, ref context, onStateEnableAction, onStateDisableAction);
				}
			}
		}

		/// <summary>
		/// On deactivate state
		/// </summary>
		public void OnDeactivateState(GDState state, GDRemoveStateMode removeMode, GDRemoteAffectMode affectMode, ref GDContext context)
		{
			switch (state.NetworkMode)
			{
				case GDNetworkReplication.Networked:
					if (IsLocallyControlled)
					{
						if (context.CurrentAggressor == null || context.CurrentAggressor.IsLocallyControlled)
						{
							if ((affectMode & GDRemoteAffectMode.LocalAffectsLocal) != GDRemoteAffectMode.None)
							{
								// Do on deactivate state
								DoOnDeactivateState(state, removeMode, ref context);
							}
						}
						else
						{
							if ((affectMode & GDRemoteAffectMode.RemoteAffectsLocal) != GDRemoteAffectMode.None)
							{
								// Do on deactivate state
								DoOnDeactivateState(state, removeMode, ref context);
							}
						}
					}
					else
					{
						if (m_self.Networking != null)
						{
							if (context.CurrentAggressor != null && context.CurrentAggressor.IsLocallyControlled)
							{
								if ((affectMode & GDRemoteAffectMode.LocalAffectsRemote) != GDRemoteAffectMode.None)
								{
									// Send request deactivate message
									SendRequestDeactivate(state, removeMode, ref context);
								}
							}
							else
							{
								if ((affectMode & GDRemoteAffectMode.RemoteAffectsRemote) != GDRemoteAffectMode.None)
								{
									// Send request deactivate message
									SendRequestDeactivate(state, removeMode, ref context);
								}
							}
						}
					}
					break;
				case GDNetworkReplication.LocalOnLocalObjects:
					if (IsLocallyControlled)
					{
						// Do on deactivate state
						DoOnDeactivateState(state, removeMode, ref context);
					}
					break;
				case GDNetworkReplication.LocalOnAllObjects:
					// Always do on deactivate state
					DoOnDeactivateState(state, removeMode, ref context);
					break;
			}
		}

		/// <summary>
		/// Do on deactivate state
		/// </summary>
		private void DoOnDeactivateState(GDState state, GDRemoveStateMode removeMode, ref GDContext context)
		{
			// Check for instance
			if (m_stateInstances.ContainsKey(state))
			{
				// Check for networking
				if (m_self.Networking != null && state.NetworkMode == GDNetworkReplication.Networked)
				{
					// Send notify deactivate message
					SendNotifyDeactivate(state, removeMode, ref context);
				}

				// Deactivate state
				DeactivateStateInternal(state, removeMode, ref context);

				// Refresh overriden states
				RefreshOverridenStates();
			}
		}

		/// <summary>
		/// On deactivate state type
		/// </summary>
		public void OnDeactivateStateType(GDStateType stateType, GDRemoveStateMode removeMode, GDRemoteAffectMode affectMode, ref GDContext context)
		{
			// Deactivate all states with given type
			Dictionary<GDState, GDStateInstance>.Enumerator e = m_stateInstances.GetEnumerator();
			// This calls OnDeactivateState while enumerating the dictionary. The deactivate paths
			// shown only change instances and never add or remove keys, so the enumerator stays
			// valid.
			while (e.MoveNext())
			{
				if ((e.Current.Value.State.Type & stateType) != GDStateType.None)
				{
					// Deactivate state
					OnDeactivateState(e.Current.Key, removeMode, affectMode, ref context);
				}
			}
		}

		/// <summary>
		/// On restart level flow
		/// </summary>
		public void OnRestartLevelFlow()
		{
			// Clear all states
			ClearAllStates();
		}

		/// <summary>
		/// On object collision enter (with any object)
		/// </summary>
		public void OnObjectCollisionEnter(ref GDContext context)
		{
			// An early exit skips copying when there are no instances, since collision events are
			// frequent.
			if (m_stateInstances.Count == 0)
			{
				return;
			}

			// Call event on each active state
			m_stateInstanceTempList.Clear();
			Dictionary<GDState, GDStateInstance>.Enumerator e = m_stateInstances.GetEnumerator();
			while (e.MoveNext())
			{
				m_stateInstanceTempList.Add(e.Current.Value);
			}

			for (int i = m_stateInstanceTempList.Count, j = 0; j < i; j++)
			{
				if (m_stateInstanceTempList[j].IsActive)
				{
					m_stateInstanceTempList[j].OnObjectCollisionEnter(ref context);
				}
			}
		}

		/// <summary>
		/// On collision enter (locally)
		/// </summary>
		public void OnCollisionEnterLocal(Collision collision, ref GDContext context)
		{
			if (m_stateInstances.Count == 0)
			{
				return;
			}

			// Call event on each active state
			m_stateInstanceTempList.Clear();
			Dictionary<GDState, GDStateInstance>.Enumerator e = m_stateInstances.GetEnumerator();
			while (e.MoveNext())
			{
				m_stateInstanceTempList.Add(e.Current.Value);
			}

			for (int i = m_stateInstanceTempList.Count, j = 0; j < i; j++)
			{
				if (m_stateInstanceTempList[j].IsActive)
				{
					m_stateInstanceTempList[j].OnCollisionEnterLocal(collision, ref context);
				}
			}
		}

		/// <summary>
		/// Is state active?
		/// </summary>
		public bool IsStateActive(GDState state)
		{
			// Check for instance
			if (m_stateInstances.ContainsKey(state))
			{
				// Return instance active
				return m_stateInstances[state].IsActive;
			}
			else
			{
				// State is inactive
				return false;
			}
		}

		/// <summary>
		/// Clear all states
		/// </summary>
		public void ClearAllStates()
		{
			// Call on deactivate on each state
			GDContext context = m_self.Context;
			Dictionary<GDState, GDStateInstance>.Enumerator e = m_stateInstances.GetEnumerator();
			while (e.MoveNext())
			{
				// Clearing deactivates locally and sends no notifies; each peer restarts its own
				// level flow. Instances stay in the dictionary so they can be reused.
				DeactivateStateInternal(e.Current.Key, GDRemoveStateMode.Clear, ref context);
			}
			m_overridenStates.Clear();
		}

		/// <summary>
		/// Get state instance
		/// </summary>
		public GDStateInstance GetStateInstance(GDState state)
		{
			// Check for instance
			if (m_stateInstances.ContainsKey(state))
			{
				// Return instance
				GDStateInstance result = m_stateInstances[state];
				return result;
			}
			else
			{
				// Return null
				return null;
			}
		}

		/// <summary>
		/// Gets duration tween
		/// </summary>
		public float GetDurationTween(GDState state)
		{
			// Get state instance
			GDStateInstance stateInstance = GetStateInstance(state);

			// Return 0.0 if not valid
			if (stateInstance == null || !stateInstance.IsActive)
			{
				return 0.0f;
			}
			else
			{
				// Return duration tween
				return stateInstance.DurationTween;
			}
		}

		/// <summary>
		/// Send request activate message
		/// </summary>
		private void SendRequestActivate(GDState state, ref GDContext context, GDAction onStateEnableAction, GDAction onStateDisableAction)
		{
			// Check if we should send - if there is a send request in the recent past, we don't want to send multiple
			// requests to the server for the same state activation
			double time = GameTime.Time;
			double lastRequestSendTime;
			// Repeat requests for the same state are dropped for one second. Deactivation requests
			// have no such limit.
			if(m_sentActivationRequests.TryGetValue(state, out lastRequestSendTime) && time - lastRequestSendTime < c_activationRequestSendTimeout)
			{
				// If we have sent recently, exit as we do not want to send again
				return;
			}

			// Set this state as having been sent now
			m_sentActivationRequests[state] = time;

			// Write message to server
			NetworkUtils.Writer writer = m_self.Networking.StartComponentMessage(this, (uint)ENetMessageType.RequestActivate);
			// The message order is context, state, then actions. OnNetworkReceiveMessage reads in
			// this same order, so the two must change together.
			context.Serialize(writer);
			writer.Write(state);
			writer.Write(onStateEnableAction);
			writer.Write(onStateDisableAction);
			m_self.Networking.SendToComponentOwner(writer);
		}

		/// <summary>
		/// Send request deactivate message
		/// </summary>
		private void SendRequestDeactivate(GDState state, GDRemoveStateMode removeMode, ref GDContext context)
		{
			// Write message to server
			NetworkUtils.Writer writer = m_self.Networking.StartComponentMessage(this, (uint)ENetMessageType.RequestDeactivate);
			context.Serialize(writer);
			writer.Write(state);
			writer.WritePackedUInt32((uint)removeMode);
			m_self.Networking.SendToComponentOwner(writer);
		}

		/// <summary>
		/// Send notify activate message
		/// </summary>
		private void SendNotifyActivate(GDState state, ref GDContext context, GDAction onStateEnableAction, GDAction onStateDisableAction)
		{
			// Write message to non-owners
			NetworkUtils.Writer writer = m_self.Networking.StartComponentMessage(this, (uint)ENetMessageType.NotifyActivate);
			context.Serialize(writer);
			writer.Write(state);
			writer.Write(onStateEnableAction);
			writer.Write(onStateDisableAction);
			m_self.Networking.SendToComponent(writer);
		}

		/// <summary>
		/// Send notify deactivate message
		/// </summary>
		private void SendNotifyDeactivate(GDState state, GDRemoveStateMode removeMode, ref GDContext context)
		{
			// Write message to non-owners
			NetworkUtils.Writer writer = m_self.Networking.StartComponentMessage(this, (uint)ENetMessageType.NotifyDeactivate);
			context.Serialize(writer);
			writer.Write(state);
			writer.WritePackedUInt32((uint)removeMode);
			m_self.Networking.SendToComponent(writer);
		}

		/// <summary>
		/// On network receive message
		/// </summary>
		public override void OnNetworkReceiveMessage(uint messageTypeID, NetworkUtils.Reader reader)
		{
			// Read context
			GDContext context = new GDContext();
			// Every message type starts with the context, so it is read before the type is
			// checked.
			context.Deserialize(reader);

			// Perform operation from request or notification
			ENetMessageType messageType = (ENetMessageType)messageTypeID;
			switch (messageType)
			{
				case ENetMessageType.RequestActivate:
					{
						GDState state = reader.ReadGDElement() as GDState;
						GDAction onStateEnableAction = reader.ReadGDElement() as GDAction;
						GDAction onStateDisableAction = reader.ReadGDElement() as GDAction;
						// A state that did not resolve, or is not networked, is ignored, so a peer
						// cannot use these messages to change local-only states.
						if (IsNetworkedState(state))
						{
							// Requests go through the full local path, with its invulnerability,
							// override and notify steps, because this machine owns the object.
							DoOnActivateState(state, ref context, onStateEnableAction, onStateDisableAction);
						}
					}
					break;
				case ENetMessageType.RequestDeactivate:
					{
						GDState state = reader.ReadGDElement() as GDState;
						GDRemoveStateMode removeMode = (GDRemoveStateMode)reader.ReadPackedUInt32();
						if (IsNetworkedState(state))
						{
							DoOnDeactivateState(state, removeMode, ref context);
						}
					}
					break;
				case ENetMessageType.NotifyActivate:
					{
						GDState state = reader.ReadGDElement() as GDState;
						GDAction onStateEnableAction = reader.ReadGDElement() as GDAction;
						GDAction onStateDisableAction = reader.ReadGDElement() as GDAction;
						if (IsNetworkedState(state))
						{
							// Notifies skip the override and invulnerability checks. The owner
							// already applied them, and they are mirrored here as sent.
							ActivateStateInternal(state, ref context, onStateEnableAction, onStateDisableAction);
						}
					}
					break;
				case ENetMessageType.NotifyDeactivate:
					{
						GDState state = reader.ReadGDElement() as GDState;
						GDRemoveStateMode removeMode = (GDRemoveStateMode)reader.ReadPackedUInt32();
						if (IsNetworkedState(state))
						{
							DeactivateStateInternal(state, removeMode, ref context);
						}
					}
					break;
			}
		}

		/// <summary>
		/// Is the given state present and replicated over the network?
		/// </summary>
		private static bool IsNetworkedState(GDState state)
		{
			return state != null && state.NetworkMode == GDNetworkReplication.Networked;
		}

		/// <summary>
		/// Activate state (internally)
		/// </summary>
		private void ActivateStateInternal(GDState state, ref GDContext context, GDAction onStateEnableAction = null, GDAction onStateDisableAction = null)
		{
			// Check for debuff
			if ((state.Type & (GDStateType.RemovableDebuff | GDStateType.UnremovableDebuff)) != GDStateType.None)
			{
				// Set aggressor
				m_self.SetLastAggressor(context.CurrentAggressor, context.CurrentWeapon);
			}

			// Check for existing instance
			GDStateInstance stateInstance = null;
			if (!m_stateInstances.ContainsKey(state))
			{
				// Create instance
				stateInstance = state.CreateInstance(m_self);
				m_stateInstances.Add(state, stateInstance);
				// New instances are added to the dictionary before Initialise, so any lookup of
				// this state during Initialise finds the instance. Instances are never removed,
				// only deactivated.
				stateInstance.Initialise();
			}
			else
			{
				// Get instance
				stateInstance = m_stateInstances[state];
			}

			// Activate state instance
			stateInstance.Activate(ref context, onStateEnableAction, onStateDisableAction);
		}

		/// <summary>
		/// Deactivate state (internally)
		/// </summary>
		private void DeactivateStateInternal(GDState state, GDRemoveStateMode removeMode, ref GDContext context)
		{
			// Check for existing instance
			if (m_stateInstances.ContainsKey(state))
			{
				// Deactivate state instance
				m_stateInstances[state].Deactivate(removeMode, ref context);
			}
		}

		/// <summary>
		/// Refresh overriden states
		/// Goes through all states, finding active states, adding all the state overrides to the hash set
		/// </summary>
		private void RefreshOverridenStates()
		{
			// Go through all active states in this status, finding the ones that should be deactivated if they are active
			m_overridenStates.Clear();
			Dictionary<GDState, GDStateInstance>.Enumerator e = m_stateInstances.GetEnumerator();
			while (e.MoveNext())
			{
				if (e.Current.Value.IsActive)
				{
					GDStateArray overridenStates = e.Current.Key.Overrides;
					for (int i = 0; i < overridenStates.Length; i++)
					{
						m_overridenStates.Add(overridenStates[i]);
					}
				}
			}
		}

		/// <summary>
		/// Deactivate overriden states
		/// </summary>
		private void DeactivateOverridenStates(ref GDContext context)
		{
			// Go through all active states in this status, finding the ones that should be deactivated if they are active
			m_stateInstanceTempList.Clear();
			Dictionary<GDState, GDStateInstance>.Enumerator e = m_stateInstances.GetEnumerator();
			while (e.MoveNext())
			{
				m_stateInstanceTempList.Add(e.Current.Value);
			}

			for (int i = m_stateInstanceTempList.Count, j = 0; j < i; j++)
			{
				GDStateInstance stateInstance = m_stateInstanceTempList[j];
				GDState state = stateInstance.State;

				if (stateInstance.IsActive)
				{
					if (m_overridenStates.Contains(state))
					{
						// Both branches deactivate. A networked state on a networked object also
						// notifies the other peers, because they would not work out the override
						// themselves.
						if (m_self.Networking == null || state.NetworkMode != GDNetworkReplication.Networked)
						{
							// We need to remove this state, so deactivate state
							DeactivateStateInternal(state, GDRemoveStateMode.StateOverride, ref context);
						}
						else
						{
							// We need to remove this state, so deactivate state
							DeactivateStateInternal(state, GDRemoveStateMode.StateOverride, ref context);

							// Send notify deactivate message
							SendNotifyDeactivate(state, GDRemoveStateMode.StateOverride, ref context);
						}
					}
				}
			}
		}

		/// <summary>
		/// Deactivates any states with the given state flag
		/// </summary>
		private void DeactivateStatesWithFlag(GDStateFlag flag, ref GDContext context)
		{
			// Go through all active states in this status, finding the ones that should be deactivated if they are active
			m_stateInstanceTempList.Clear();
			Dictionary<GDState, GDStateInstance>.Enumerator e = m_stateInstances.GetEnumerator();
			while (e.MoveNext())
			{
				m_stateInstanceTempList.Add(e.Current.Value);
			}

			for (int i = m_stateInstanceTempList.Count, j = 0; j < i; j++)
			{
				GDStateInstance stateInstance = m_stateInstanceTempList[j];
				GDState state = stateInstance.State;

				// Only active states with the given flag are removed. The copy protects the
				// enumeration, since deactivation can trigger further state changes.
				if (stateInstance.IsActive && (state.Flags & flag) != GDStateFlag.None)
				{
					if (m_self.Networking == null || state.NetworkMode != GDNetworkReplication.Networked)
					{
						// We need to remove this state, so deactivate state
						DeactivateStateInternal(state, GDRemoveStateMode.StateOverride, ref context);
					}
					else
					{
						// We need to remove this state, so deactivate state
						DeactivateStateInternal(state, GDRemoveStateMode.StateOverride, ref context);

						// Send notify deactivate message
						SendNotifyDeactivate(state, GDRemoveStateMode.StateOverride, ref context);
					}
				}
			}
		}

		/// <summary>
		/// Debug drawing
		/// </summary>
		public override void DebugDraw()
		{
			// Call base
			base.DebugDraw();

			// Get context
			GDContext context = m_self.Context;

			// Debug draw all states
			Dictionary<GDState, GDStateInstance>.Enumerator e = m_stateInstances.GetEnumerator();
			while (e.MoveNext())
			{
				e.Current.Key.DebugDraw(ref context);
			}
		}

		/// <summary>
		/// State instances
		/// </summary>
		private Dictionary<GDState, GDStateInstance> m_stateInstances;
		private List<GDStateInstance> m_stateInstanceTempList;
		private HashSet<GDState> m_overridenStates;

		/// <summary>
		/// Last times activation request messages were sent (used to avoid sending multiple requests in rapid succession for the same state)
		/// </summary>
		private Dictionary<GDState, double> m_sentActivationRequests;
	}
}
