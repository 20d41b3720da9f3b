/*
 * Runs a capture-the-flag home base. It glows while its own team's flag is in base, and it decides
 * when a friendly carrier of the enemy flag scores. Initialise works out the friendly and enemy
 * team ids from the linked flag's team affiliation and sets the starting glow. UpdateObject then
 * steps a four-state emissive fade and retries any queued score. A score starts when a locally
 * controlled vehicle enters the trigger. It is either applied on this object's controlling peer
 * and broadcast, or sent to that peer as a request, which the peer checks again before scoring.
 */
using Engine;
using Gameplay;
using System;
using UnityEngine;
namespace GameDesign {
	public class GDContraptionFlagBase : GDContraptionObject {
		[SerializeField]
		private GDContraptionObjectiveObject m_flagContraption;
		private GDContraptionFlagBase.EAnimState m_animState;
		private float m_animTimer;
		[SerializeField]
		private GDContraptionFlagBase.EmissiveAnimationProiperties m_emissiveAnimationProperties = new GDContraptionFlagBase.EmissiveAnimationProiperties();
		[SerializeField]
		private GDContraptionFlagBase.EventTriggers m_eventTriggers = new GDContraptionFlagBase.EventTriggers();
		/// <summary>
		/// Set when the carrier arrives while the friendly flag is away from base. Together with
		/// m_scoringVehicle it lets UpdateObject score later, once the flag is back, without the
		/// vehicle entering the trigger again.
		/// </summary>
		private bool m_scoreQueued;
		private GDVehicleObject m_scoringVehicle;
		/// <summary>
		/// Holds the material seen at the last colour write. If UpdateEmissiveProperty finds a
		/// different material on the renderer, it writes the steady On or Off colour again.
		/// </summary>
		private Material m_cachedMaterial;
		private TeamManager.TeamID m_cachedFriendlyTeamId;
		private TeamManager.TeamID m_cachedEnemyTeamId = TeamManager.TeamID.TeamB;
		public TeamManager.TeamID FriendlyTeamId {
			get {
				return this.m_cachedFriendlyTeamId;
			}
		}
		public override GDObjectCategory GetObjectCategory() {
			return GDObjectCategory.GameModeItem;
		}
		/// <summary>
		/// Only a change to Active from a different status is allowed. Re-activating an already
		/// Active base, or moving it to any other status, is refused.
		/// </summary>
		public override bool CanChangeStatusTo(GDObjectStatus status, GDStatusChangeType statusChangeType, ref GDContext context) {
			return status != this.Status && status == GDObjectStatus.Active;
		}
		public override void Initialise() {
			base.Initialise();
			this.m_scoreQueued = false;
			this.m_scoringVehicle = null;
			// Any affiliation other than eTeamA makes team B friendly and team A the enemy.
			if (this.m_flagContraption.GetCurrentTeamAffiliation() == GDContraptionObjectiveObject.ETeamAffiliation.eTeamA) {
				this.m_cachedFriendlyTeamId = TeamManager.TeamID.TeamA;
				this.m_cachedEnemyTeamId = TeamManager.TeamID.TeamB;
			} else {
				this.m_cachedFriendlyTeamId = TeamManager.TeamID.TeamB;
				this.m_cachedEnemyTeamId = TeamManager.TeamID.TeamA;
			}
			// This holds the On colour when the flag starts in base, so the glow matches the flag
			// with no fade at level start.
			Color initialEmissionColor;
			if (this.m_flagContraption.CurrentState == GDContraptionObjectiveObject.EState.eInBase) {
				this.m_animState = GDContraptionFlagBase.EAnimState.On;
				initialEmissionColor = this.m_emissiveAnimationProperties.StateOnEmissionColor;
			} else {
				this.m_animState = GDContraptionFlagBase.EAnimState.Off;
				initialEmissionColor = this.m_emissiveAnimationProperties.StateOffEmissionColor;
			}
			this.SetEmissiveColor(initialEmissionColor);
			this.m_cachedMaterial = this.m_emissiveAnimationProperties.Renderer != null ? this.m_emissiveAnimationProperties.Renderer.material : null;
		}
		public override void NotifyRestartLevelFlow() {
			base.NotifyRestartLevelFlow();
			this.m_scoreQueued = false;
			this.m_scoringVehicle = null;
		}
		public override void UpdateObject() {
			base.UpdateObject();
			// The glow is animated only when a renderer with a material is set, a level flow
			// exists and is not Invalid, and the linked flag object is valid.
			if (this.m_emissiveAnimationProperties.Renderer != null && this.m_emissiveAnimationProperties.Renderer.material != null) {
				LevelFlow levelFlow = LevelFlow.Instance();
				if (levelFlow != default(LevelFlow) && levelFlow.CurrentState != ELevelFlowState.Invalid && this.m_flagContraption.IsValid) {
					this.UpdateEmissiveProperty();
				}
			}
			// A queued score is dropped as soon as the enemy flag's courier is no longer the
			// queued vehicle's entrant. While it still matches, the score fires on the first frame
			// the friendly flag is in base.
			if (this.m_scoreQueued) {
				LevelFlowCaptureTheFlag levelFlowCaptureTheFlag = LevelFlow.Instance() as LevelFlowCaptureTheFlag;
				if (levelFlowCaptureTheFlag != default(LevelFlowCaptureTheFlag)) {
					GDEntrantObject flagCourrier = levelFlowCaptureTheFlag.GetFlagCourrier(this.m_cachedEnemyTeamId);
					if (this.m_scoringVehicle == null || flagCourrier != this.m_scoringVehicle.Entrant) {
						this.m_scoreQueued = false;
						this.m_scoringVehicle = null;
					} else if (this.m_flagContraption.CurrentState == GDContraptionObjectiveObject.EState.eInBase) {
						this.OnFriendlyTeamScored(this.m_scoringVehicle.Entrant);
					}
				}
			}
		}
		public override void OnObjectTriggerEnter(GDObject obj) {
			base.OnObjectTriggerEnter(obj);
			// Only the peer controlling the vehicle reacts. The vehicle must be on the friendly
			// team and be the current courier of the enemy team's flag.
			if (obj.IsLocallyControlled) {
				GDVehicleObject vehicle = obj as GDVehicleObject;
				if (vehicle != null && vehicle.Team.ID == this.m_cachedFriendlyTeamId) {
					LevelFlowCaptureTheFlag levelFlowCaptureTheFlag = LevelFlow.Instance() as LevelFlowCaptureTheFlag;
					if (levelFlowCaptureTheFlag != default(LevelFlowCaptureTheFlag)) {
						GDEntrantObject flagCourrier = levelFlowCaptureTheFlag.GetFlagCourrier(this.m_cachedEnemyTeamId);
						if (flagCourrier == vehicle.Entrant) {
							GDContraptionObjectiveObject.EState currentState = this.m_flagContraption.CurrentState;
							// Scoring needs the friendly flag at home. If it is away the vehicle
							// is queued; otherwise the score goes through at once.
							if (currentState != GDContraptionObjectiveObject.EState.eInBase) {
								this.m_scoreQueued = true;
								this.m_scoringVehicle = vehicle;
							} else {
								this.OnFriendlyTeamScored(vehicle.Entrant);
							}
						}
					}
				}
			}
		}
		public override void OnObjectTriggerExit(GDObject obj) {
			base.OnObjectTriggerExit(obj);
			// Leaving the trigger cancels a pending score for that vehicle, so the flag must be
			// back in base while the carrier is still inside.
			if (obj.IsLocallyControlled && obj == this.m_scoringVehicle) {
				this.m_scoreQueued = false;
				this.m_scoringVehicle = null;
			}
		}
		public override void OnNetworkReceiveMessage(uint messageTypeID, NetworkUtils.Reader reader) {
			base.OnNetworkReceiveMessage(messageTypeID, reader);
			// Ids below 6 are handled only by the base call above. Ids 6 and 7 are the
			// ENetMessageFlagBaseExtension values declared at the end of this class.
			if (messageTypeID >= 6u) {
				switch ((GDContraptionFlagBase.ENetMessageFlagBaseExtension)messageTypeID) {
				case GDContraptionFlagBase.ENetMessageFlagBaseExtension.RequestObjectiveScored:
					this.OnReceiveRequestObjectiveScored(reader);
					break;
				case GDContraptionFlagBase.ENetMessageFlagBaseExtension.NotifyObjectiveScored:
					this.OnReceiveNotifyObjectiveScored(reader);
					break;
				}
			}
		}
		/// <summary>
		/// Only the controlling peer acts on a request. It checks again that its flag is in base
		/// and that the named entrant still carries the enemy flag, because either may have changed
		/// before the message arrived.
		/// </summary>
		protected virtual void OnReceiveRequestObjectiveScored(NetworkUtils.Reader reader) {
			GDEntrantObject scoringEntrant = reader.ReadGDObject() as GDEntrantObject;
			if (this.IsLocallyControlled) {
				GDContraptionObjectiveObject.EState currentState = this.m_flagContraption.CurrentState;
				if (currentState == GDContraptionObjectiveObject.EState.eInBase) {
					LevelFlowCaptureTheFlag levelFlowCaptureTheFlag = LevelFlow.Instance() as LevelFlowCaptureTheFlag;
					GDEntrantObject flagCourrier = levelFlowCaptureTheFlag.GetFlagCourrier(this.m_cachedEnemyTeamId);
					if (scoringEntrant != null && flagCourrier == scoringEntrant) {
						this.OnFriendlyTeamScored(scoringEntrant);
					}
				}
			}
		}
		/// <summary>
		/// Peers that receive the broadcast apply the score locally and send nothing further, so a
		/// score is not echoed back.
		/// </summary>
		protected virtual void OnReceiveNotifyObjectiveScored(NetworkUtils.Reader reader) {
			GDEntrantObject scoringEntrant = reader.ReadGDObject() as GDEntrantObject;
			this.OnFriendlyTeamScoredInternal(scoringEntrant);
		}
		/// <summary>
		/// On the controlling peer the score is applied, then broadcast as message 7 if Networking
		/// exists. On any other peer, only the peer controlling the scoring entrant sends message 6
		/// to the owner. Nothing is applied there until the owner's broadcast arrives.
		/// </summary>
		public virtual void OnFriendlyTeamScored(GDEntrantObject scoringEntrant) {
			if (this.IsLocallyControlled) {
				this.OnFriendlyTeamScoredInternal(scoringEntrant);
				if (this.Networking != null) {
					NetworkUtils.Writer writer = this.Networking.StartObjectMessage(7u);
					writer.Write(scoringEntrant);
					this.Networking.SendToObject(writer, 0);
				}
			} else if (scoringEntrant != null && scoringEntrant.IsLocallyControlled && this.Networking != null) {
				NetworkUtils.Writer requestWriter = this.Networking.StartObjectMessage(6u);
				requestWriter.Write(scoringEntrant);
				this.Networking.SendToObjectOwner(requestWriter, 0);
			}
		}
		/// <summary>
		/// Runs the scored actions with this object's context, tells the capture-the-flag level
		/// flow which team scored, and raises a game-mode notification carrying the friendly team
		/// id as an int.
		/// </summary>
		protected virtual void OnFriendlyTeamScoredInternal(GDEntrantObject scoringEntrant) {
			if (this.m_eventTriggers.ScoredActions != null) {
				this.m_eventTriggers.ScoredActions.Execute(ref this.m_context);
			}
			LevelFlowCaptureTheFlag levelFlowCaptureTheFlag = LevelFlow.Instance() as LevelFlowCaptureTheFlag;
			levelFlowCaptureTheFlag.OnTeamScored(this.m_cachedFriendlyTeamId);
			GDEventSystem.Instance().RegisterGameModeObjectNotification(ref this.m_context, 0, (int)this.m_cachedFriendlyTeamId);
		}
		protected override GDUpdateType GetRequiredUpdates() {
			GDUpdateType updateType = base.GetRequiredUpdates();
			updateType |= GDUpdateType.Update;
			return updateType;
		}
		protected override GDEntrantObject GetNetworkOwnerEntrant() {
			return null;
		}
		private void SetEmissiveColor(Color color) {
			if (this.m_emissiveAnimationProperties.Renderer != null && this.m_emissiveAnimationProperties.Renderer.material != null) {
				this.m_emissiveAnimationProperties.Renderer.material.SetColor("_EmissionColor", color);
			}
		}
		/// <summary>
		/// Off and On hold a steady colour and watch the flag state. TransitionOn and TransitionOff
		/// blend between the two colours over Duration seconds. A Duration of zero or less gives
		/// progress 1 at once, so the colour jumps.
		/// </summary>
		private void UpdateEmissiveProperty() {
			switch (this.m_animState) {
			case GDContraptionFlagBase.EAnimState.Off:
				if (this.m_flagContraption.CurrentState == GDContraptionObjectiveObject.EState.eInBase) {
					this.m_animState = GDContraptionFlagBase.EAnimState.TransitionOn;
					this.m_animTimer = 0f;
				} else if (this.m_emissiveAnimationProperties.Renderer.material != this.m_cachedMaterial) {
					this.SetEmissiveColor(this.m_emissiveAnimationProperties.StateOffEmissionColor);
					this.m_cachedMaterial = this.m_emissiveAnimationProperties.Renderer.material;
				}
				break;
			case GDContraptionFlagBase.EAnimState.TransitionOn:
			{
				this.m_animTimer += Time.deltaTime;
				float progress = 1f;
				float duration = this.m_emissiveAnimationProperties.Duration;
				if (duration > 0f) {
					progress = Engine.GenericUtils.Clamp<float>(this.m_animTimer / duration, 0f, 1f);
				}
				Color color = Color.Lerp(this.m_emissiveAnimationProperties.StateOffEmissionColor, this.m_emissiveAnimationProperties.StateOnEmissionColor, progress);
				if (progress >= 1f) {
					this.m_animState = GDContraptionFlagBase.EAnimState.On;
					this.m_animTimer = 0f;
				} else if (this.m_flagContraption.CurrentState != GDContraptionObjectiveObject.EState.eInBase) {
					this.m_animState = GDContraptionFlagBase.EAnimState.TransitionOff;
					this.m_animTimer = duration - this.m_animTimer;
				}
				// This frame's colour is written even when the state has just changed.
				this.SetEmissiveColor(color);
				break;
			}
			case GDContraptionFlagBase.EAnimState.On:
				if (this.m_flagContraption.CurrentState != GDContraptionObjectiveObject.EState.eInBase) {
					this.m_animState = GDContraptionFlagBase.EAnimState.TransitionOff;
					this.m_animTimer = 0f;
				} else if (this.m_emissiveAnimationProperties.Renderer.material != this.m_cachedMaterial) {
					this.SetEmissiveColor(this.m_emissiveAnimationProperties.StateOnEmissionColor);
					this.m_cachedMaterial = this.m_emissiveAnimationProperties.Renderer.material;
				}
				break;
			case GDContraptionFlagBase.EAnimState.TransitionOff:
			{
				this.m_animTimer += Time.deltaTime;
				float progress = 1f;
				float duration = this.m_emissiveAnimationProperties.Duration;
				if (duration > 0f) {
					progress = Engine.GenericUtils.Clamp<float>(this.m_animTimer / duration, 0f, 1f);
				}
				// The blend weight runs from 1 down to 0, so the colour moves from the On colour
				// toward the Off colour as the timer rises.
				Color color = Color.Lerp(this.m_emissiveAnimationProperties.StateOffEmissionColor, this.m_emissiveAnimationProperties.StateOnEmissionColor, 1f - progress);
				if (progress >= 1f) {
					this.m_animState = GDContraptionFlagBase.EAnimState.Off;
					this.m_animTimer = 0f;
				} else if (this.m_flagContraption.CurrentState == GDContraptionObjectiveObject.EState.eInBase) {
					this.m_animState = GDContraptionFlagBase.EAnimState.TransitionOn;
					this.m_animTimer = duration - this.m_animTimer;
				}
				this.SetEmissiveColor(color);
				break;
			}
			}
		}
		[Serializable]
		private class EmissiveAnimationProiperties {
			[SerializeField]
			private Renderer m_renderer;
			[SerializeField]
			private float m_animDuration = 1f;
			[SerializeField]
			[ColorUsage(true, true, 0f, 8f, 0.125f, 3f)]
			private Color m_stateOnEmissionColor;
			[SerializeField]
			[ColorUsage(true, true, 0f, 8f, 0.125f, 3f)]
			private Color m_stateOffEmissionColor;
			public Renderer Renderer {
				get {
					return this.m_renderer;
				}
			}
			public float Duration {
				get {
					return this.m_animDuration;
				}
			}
			public Color StateOnEmissionColor {
				get {
					return this.m_stateOnEmissionColor;
				}
			}
			public Color StateOffEmissionColor {
				get {
					return this.m_stateOffEmissionColor;
				}
			}
		}
		[Serializable]
		private class EventTriggers {
			[SerializeField]
			protected GDActionArray m_scoredActions;
			public GDActionArray ScoredActions {
				get {
					return this.m_scoredActions;
				}
			}
		}
		private enum EAnimState {
			Off,
			TransitionOn,
			On,
			TransitionOff
		}
		/// <summary>
		/// Values start at 6, the lowest id that OnNetworkReceiveMessage passes to its switch. Last
		/// is not matched there.
		/// </summary>
		protected enum ENetMessageFlagBaseExtension {
			RequestObjectiveScored = 6,
			NotifyObjectiveScored,
			Last
		}
	}
}
