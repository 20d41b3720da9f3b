/*
 * Runtime state for one queued emote, owned by a GDEmotesComponent or, with a null component,
 * played through EmoteSystem's viewport path as an announcer. ValidateEmote stamps the request
 * time and context. UpdateFromQueue is ticked to run down the interruption timer and build up the
 * cooldown. Play resolves the sound, starts playback, registers an event notification and runs the
 * asset's actions. Playback ends through ValidateStop, reached from the sound's end-of-event
 * callback or OnDestroy, or through Interrupt, and both reset the cooldown timer when they act.
 */
using System;
using Engine;
using Engine.Audio;
using Gameplay;

namespace GameDesign
{
	public class GDEmoteInstance
	{
		#region Properties
		public GDEmotesComponent EmoteComponent { get { return m_emoteComponent; } }
		public GDEmote Entry { get { return m_emote; } }
		public EmoteBehaviour CurrentBehaviour { get { return m_currentBehaviour; } }
		public double RequestTime { get { return m_requestTime; } }
		public string ChatLocTag { get { return m_chatLocTag; } }

		public int AdditionalParameter
		{
			get { return m_additionalParameter; }
			set { m_additionalParameter = value; }
		}
		#endregion

		#region Fields
		#region Private
		// Data
		private GDEmotesComponent m_emoteComponent = null;
		private GDEmote m_emote = null;

		// State
		private SoundEventDescription m_soundEventDescription = null;
		private bool m_isPlaying = false;
		/// <summary>
		/// Counts down by deltaTime in UpdateFromQueue and can end slightly below zero; any
		/// positive value makes IsPlaying true.
		/// </summary>
		private float m_isBeingInterruptedTimer = 0.0f;
		/// <summary>
		/// Grows only while HasBeenPlayed is true and is compared with the asset's cooldowns in
		/// IsCoolingDown.
		/// </summary>
		private float m_cooldownTimer = 0.0f;
		private double m_requestTime = 0.0;
		private double m_lastPlayedTime = 0.0;
		private EmoteBehaviour m_currentBehaviour = EmoteBehaviour.None;
		private GDContext m_requestContext;
		private string m_chatLocTag;
		private int m_additionalParameter;
		#endregion

		// Delegates
		private SoundEvent.CustomCallbackDelegate m_cachedEmoteCustomCallback = null;
		#endregion

		public GDEmoteInstance(GDEmote entry, GDEmotesComponent emoteComponent)
		{
			m_emoteComponent = emoteComponent;
			m_emote = entry;

			// Built once, so every Play passes the same delegate instance to the sound call.
			m_cachedEmoteCustomCallback = new SoundEvent.CustomCallbackDelegate(EmoteCustomCallback);

			// AdditionalParameter is still 0 here, so an UltimateCharging emote first resolves to
			// the charging sound; Play recomputes it.
			ComputeSoundId();
		}

		public void OnDestroy()
		{
			ValidateStop();
			EmoteSystem emoteSystem = EmoteSystem.Instance();
			if (emoteSystem != null) { emoteSystem.RemoveEmote(this); }
		}

		/// <summary>
		/// Each case sets the play ID only when its object tests succeed; otherwise the ID stays
		/// null and is still wrapped in the returned description. Only stopEvent true adds the
		/// shared emote stop ID.
		/// </summary>
		public static SoundEventDescription ComputeSoundDescription(EmoteBespokeBehaviour bespokeBehaviour, string reference, SoundEventId soundId, GDObject currentObject, bool stopEvent, int additionalParameter, string vehicleName = "")
		{
			SoundEventId playSoundEventId = null, stopSoundEventId = null;
			
			switch (bespokeBehaviour)
			{
				// Uses the emote reference stored on the vehicle choice instead of the reference
				// argument; an object of neither vehicle type, including null, leaves the play ID
				// null.
				case EmoteBespokeBehaviour.Custom:
					GDObject gdObj = currentObject;
					GDVehicleObject gdVehicleObject = gdObj as GDVehicleObject;
					if (gdVehicleObject != null)
					{
						Gameplay.Progression.VehicleChoice vehicleChoice = gdVehicleObject.VehicleChoice;
						playSoundEventId = (SoundEventId)("Play_Vox_" + gdVehicleObject.VehicleAsset.name + "_" + vehicleChoice.EmoteDescription.EmoteReference);
					}
					else
					{
						GDAvatarVehicleObject gdAvatarVehicleObject = gdObj as GDAvatarVehicleObject;
						if (gdAvatarVehicleObject != null)
						{
							Gameplay.Progression.VehicleChoice vehicleChoice = gdAvatarVehicleObject.VehicleChoice;
							playSoundEventId = (SoundEventId)("Play_Vox_" + gdAvatarVehicleObject.VehicleProperties.VehicleName + "_" + vehicleChoice.EmoteDescription.EmoteReference);
						}
					}
					break;
				// For a vehicle asset named Tank and reference hello the event is
				// Play_Vox_Tank_hello. With no object the vehicleName argument is used, and its
				// empty default gives Play_Vox__hello.
				case EmoteBespokeBehaviour.Reference:
					if (currentObject != null)
					{
						GDVehicleObject referenceVehicleObject = currentObject as GDVehicleObject;
						if (referenceVehicleObject != null)
						{
							playSoundEventId = (SoundEventId)("Play_Vox_" + referenceVehicleObject.VehicleAsset.name + "_" + reference);
						}
						else
						{
							GDAvatarVehicleObject gdAvatarVehicleObject = currentObject as GDAvatarVehicleObject;
							if (gdAvatarVehicleObject != null)
							{
								playSoundEventId = (SoundEventId)("Play_Vox_" + gdAvatarVehicleObject.VehicleProperties.VehicleName + "_" + reference);
							}
						}
					}
					else
					{
						playSoundEventId = (SoundEventId)("Play_Vox_" + vehicleName + "_" + reference);
					}
					break;
				case EmoteBespokeBehaviour.SoundId:
					playSoundEventId = soundId; // The type is actually defined by the user in the editor field.
					break;
				// An additionalParameter of 100 or more selects the ready line and anything lower
				// the charging line; an object that is not a GDVehicleObject gets none.
				case EmoteBespokeBehaviour.UltimateCharging:
					GDVehicleObject vehicle = currentObject as GDVehicleObject;
					if (vehicle != null && additionalParameter >= 100)
					{
						playSoundEventId = (SoundEventId)("Play_Vox_" + vehicle.VehicleAsset.name + "_comms_ultimateReady");
					}
					else if (vehicle != null)
					{
						playSoundEventId = (SoundEventId)("Play_Vox_" + vehicle.VehicleAsset.name + "_comms_ultimateCharging");
					}
					break;
				// Picks a finish line for the local lead entrant from EmoteSystem audio tables,
				// ignoring currentObject. Each rank index is clamped to the last entry of its
				// table: rank 5 against a three-entry table reads index 2.
				case EmoteBespokeBehaviour.Finish:

					LevelLoadingContext loadingContext = LevelLoadingContext.Instance();
					LevelFlow flow = LevelFlow.Instance();
					GDEntrantObject entrant = EntrantSystem.Instance().LocalLeadEntrant;
					int rank = 0;

					if (loadingContext.LobbyType == ELobbyType.Tutorial)
					{
						Tutorials.TutorialModule.ETutorialStage currentStage = Tutorials.TutorialModule.Instance().GetCurrentTutorialStageId();

						if ((int)currentStage < 6)
						{
							playSoundEventId = EmoteSystem.Instance().AudioProperties.FinishedNeutralDescription;
						}
						else
						{
							rank = flow.GetEntrantRank(entrant);
							rank = Math.Min(rank, EmoteSystem.Instance().AudioProperties.FinishedSoloDescription.Length - 1);
							playSoundEventId = EmoteSystem.Instance().AudioProperties.FinishedSoloDescription[rank];
						}
					}
					else if (loadingContext.TeamsEnabled)
					{
						TeamManager.TeamID teamId = entrant.Team.ID;
						// Any team other than TeamB is compared with TeamB, and TeamB with TeamA.
						TeamManager.TeamID otherTeamId = (TeamManager.TeamID)((teamId == TeamManager.TeamID.TeamB) ? TeamManager.TeamID.TeamA : TeamManager.TeamID.TeamB);
						if (flow.GetTeamScore(teamId) == flow.GetTeamScore(otherTeamId))
						{
							playSoundEventId = EmoteSystem.Instance().AudioProperties.FinishedNeutralDescription;
						}
						else
						{
							// A higher own score picks index 0 and a lower one index 1; equal
							// scores already took the neutral line above.
							rank = (flow.GetTeamScore(teamId) > flow.GetTeamScore(otherTeamId)) ? 0 : 1;
							rank = Math.Min(rank, EmoteSystem.Instance().AudioProperties.FinishedTeamDescription.Length - 1);
							playSoundEventId = EmoteSystem.Instance().AudioProperties.FinishedTeamDescription[rank];
						}
					}
					else if (Player.PersonaManager.Instance().LocalPersonaCount > 1)
					{
						playSoundEventId = EmoteSystem.Instance().AudioProperties.FinishedNeutralDescription;
					}
					else
					{
						rank = flow.GetEntrantRank(entrant);
						if (flow is LevelFlowRace)
						{
							LevelFlowRace flowRace = (LevelFlowRace)flow;
							LevelFlowRace.FinishEntry finishEntry;
							if (flowRace.GetEntrantFinishEntry(entrant, out finishEntry))
							{
								// An entry with FinishTime 0, or no finish entry at all, leaves
								// the play ID null in a race.
								if (finishEntry.FinishTime != 0)
								{
									rank = Math.Min(rank, EmoteSystem.Instance().AudioProperties.FinishedSoloDescription.Length - 1);
									playSoundEventId = EmoteSystem.Instance().AudioProperties.FinishedSoloDescription[rank];
								}
							}
						}
						else
						{
							rank = Math.Min(rank, EmoteSystem.Instance().AudioProperties.FinishedSoloDescription.Length - 1);
							playSoundEventId = EmoteSystem.Instance().AudioProperties.FinishedSoloDescription[rank];
						}
					}

					break;
			}
			if (stopEvent) { stopSoundEventId = AudioSystem.Instance().AudioProperties.EmoteStopId; }
			return new SoundEventDescription(playSoundEventId, stopSoundEventId, CategoryType.Vocalisation, CategoryLevel.Optional);
		}

		/// <summary>
		/// Starts from the asset's chat tag, and only UltimateCharging replaces it. The replacement
		/// depends on the mega weapon's cooldown rather than on AdditionalParameter, so the text
		/// and the sound are chosen from different inputs.
		/// </summary>
		public string ComputeChatLocTag(EmoteBespokeBehaviour behaviour, GDObject currentObject)
		{
			string locString = m_emote.ChatLocTag;

			switch (behaviour)
			{
				case EmoteBespokeBehaviour.UltimateCharging:
					GDVehicleObject object_gd = currentObject as GDVehicleObject;
					if (object_gd != null)
					{
						GDWeaponComponent weapon = object_gd.MegaWeapon;
						if (weapon != null)
						{
							if (weapon.Cooldown.IsReady())
							{
								locString = "lng_emote_my_ult_is_ready";
								break;
							}
							else
							{
								locString = "lng_emote_my_ult_is_charging";
							}
						}
					}
					break;
			}

			return locString;
		}

		public void ComputeSoundId()
		{
			// With no component the object is null, so Reference emotes fall back to the empty
			// vehicleName and the other object-based cases yield no play ID.
			GDObject myObject = (m_emoteComponent != null) ? m_emoteComponent.Object : null;
			m_chatLocTag = ComputeChatLocTag(m_emote.BespokeBehaviour, myObject);
			// stopEvent is false, so the instance's description never carries a stop ID.
			m_soundEventDescription = ComputeSoundDescription(m_emote.BespokeBehaviour, m_emote.Reference, m_emote.SoundEventID, myObject, false, AdditionalParameter);
		}

		/// <summary>
		/// Timers move by Time.deltaTime on each call, so calling this more than once per frame
		/// makes them run faster.
		/// </summary>
		public void UpdateFromQueue()
		{
			if (m_isBeingInterruptedTimer > 0.0f)
			{
				m_isBeingInterruptedTimer -= UnityEngine.Time.deltaTime;
			}
			// A new instance has both times at 0.0 and is not playing, so it already counts as
			// played and its cooldown grows before any request.
			if (HasBeenPlayed())
			{
				m_cooldownTimer += UnityEngine.Time.deltaTime;
			}
		}

		/// <summary>
		/// Moving m_requestTime forward makes HasBeenPlayed false until the next Play stamps
		/// m_lastPlayedTime at or after it; the cooldown restarts from 0.
		/// </summary>
		public void ValidateEmote(ref GDContext context)
		{
			m_requestContext = context;
			m_requestTime = GameTime.Time;
			m_cooldownTimer = 0.0f;
		}

		public void Play(EmoteBehaviour currentBehaviour)
		{
			// These two depend on live state such as AdditionalParameter, weapon cooldown, ranks
			// and scores, so they are recomputed on every Play; other behaviours keep what the
			// constructor resolved.
			if (Entry.BespokeBehaviour == EmoteBespokeBehaviour.UltimateCharging || Entry.BespokeBehaviour == EmoteBespokeBehaviour.Finish)
			{
				ComputeSoundId();
			}

			m_currentBehaviour = currentBehaviour;
			m_isPlaying = true;
			m_lastPlayedTime = GameTime.Time;

			// With a component the sound plays on the owner; without one it goes through
			// EmoteSystem's viewport path.
			if (m_emoteComponent != null)
			{
				m_emoteComponent.EmotePlay(m_soundEventDescription, m_cachedEmoteCustomCallback);
			}
			else
			{
				EmoteSystem.Instance().ViewportPlay(m_soundEventDescription, m_cachedEmoteCustomCallback);
			}

			// Announcer emotes use a default context; owned ones use the owner object's context
			// for both the notification and the actions.
			GDContext context = new GDContext();
			if (m_emoteComponent != null) context = m_emoteComponent.Object.Context;
			GDEventSystem.Instance().RegisterEmoteNotification(ref context, EmoteSystem.Instance().GetEmoteInstanceQueueIndex(this));
			
			if (Entry != null) Entry.EmoteActions.Execute(ref context);
		}

		public void Interrupt()
		{
			// While a previous interruption timer is still positive the call does nothing, so
			// repeated interrupts do not stop twice or restart the timer.
			if (m_isBeingInterruptedTimer <= 0.0f)
			{
				if (m_emoteComponent != null)
				{
					m_emoteComponent.EmoteInterrupt();
					m_emoteComponent.EmoteStop();
				}
				else
				{
					EmoteSystem.Instance().ViewportInterrupt();
					EmoteSystem.Instance().ViewportStop();
				}
				// IsPlaying keeps returning true for InterruptionTime after m_isPlaying is
				// cleared. With the default 0.2, an interrupt at time 10 still reports playing
				// until about 10.2, depending on frame deltas.
				m_isBeingInterruptedTimer = Entry.InterruptionTime;
				m_isPlaying = false;
				m_cooldownTimer = 0.0f;
			}
		}

		public void ValidateStop()
		{
			// Does nothing unless playing, so the end-of-event callback and OnDestroy can both
			// reach it without stopping twice.
			if (m_isPlaying)
			{
				if (m_emoteComponent != null)
				{
					m_emoteComponent.EmoteStop();
				}
				else
				{
					EmoteSystem emoteSystem = EmoteSystem.Instance();
					if (emoteSystem != null) { emoteSystem.ViewportStop(); }
				}
				m_isPlaying = false;
				m_cooldownTimer = 0.0f;
			}
		}

		public void EmoteCustomCallback(SoundEvent soundEvent, AkCallbackType type)
		{
			if (type == AkCallbackType.AK_EndOfEvent) { ValidateStop(); }
		}

		/// <summary>
		/// The timer must reach the cooldown: with SharedCooldown 1.5 and 1.0 accumulated it is
		/// still cooling down, and a cooldown of 0 never is.
		/// </summary>
		public bool IsCoolingDown(bool shared) { return m_cooldownTimer < (shared ? Entry.SharedCooldown : Entry.IndividualCooldown); }

		public bool IsPlaying() { return m_isPlaying || (m_isBeingInterruptedTimer > 0.0f); }
		public bool HasBeenPlayed() { return m_lastPlayedTime >= m_requestTime && !IsPlaying(); }
		public bool IsBeingInterrupted() { return m_isBeingInterruptedTimer > 0.0f; }
		public bool CanBeInterrupted()
		{
			// The flag comes from the behaviour passed to the last Play, not from the asset's
			// Behaviour; before any Play it is None.
			bool canInterrupt = (m_currentBehaviour & EmoteBehaviour.CanBeInterrupted) != 0;
			if (IsPlaying())
			{
				double currentTime = GameTime.Time;
				// While playing, interruption also waits out UninterruptibleDuration: played at
				// 10.0 with 0.6 means interruptible from 10.6.
				canInterrupt &= currentTime >= (m_lastPlayedTime + Entry.UninterruptibleDuration);
			}
			return canInterrupt;
		}

		public bool areConditionMet(ref GDContext context)
		{
			bool isValid = true;

			// An empty condition array counts as met; otherwise the result is whatever
			// AreFulfilled reports for the given context.
			if (m_emote.ActivationConditions.Length != 0)
			{
				isValid = m_emote.ActivationConditions.AreFulfilled(ref context);
			}

			return isValid;
		}

		public bool IsRelevant(bool allowRelevancyValidation)
		{
			double currentTime = GameTime.Time;
			// The window ends RelevancyValidation + RelevancyDuration after the request: requested
			// at 5.0 with 0.5 and 2.0, it ends at 7.5. Passing true checks only that end, so the
			// emote counts as relevant even before 5.5. Passing false also needs the time to be at
			// least 5.5 and the conditions to hold for the context stored by ValidateEmote.
			double endTime = m_requestTime + Entry.RelevancyValidation + Entry.RelevancyDuration;
			bool isRelevant = currentTime < endTime;			
			if (!allowRelevancyValidation)
			{
				double startTime = m_requestTime + Entry.RelevancyValidation;
				isRelevant &= currentTime >= startTime;
				isRelevant &= areConditionMet(ref m_requestContext);
			}
			return isRelevant;
		}

		public override string ToString()
		{
			if (m_emoteComponent != null)
			{
				return Entry.name + " (owner : " + m_emoteComponent.Object.ToString() + ")";
			}
			else
			{
				return Entry.name + " (announcer)";
			}
		}
	}
}
