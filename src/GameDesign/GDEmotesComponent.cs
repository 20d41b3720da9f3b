/*
 * Manages a vehicle's emotes. It tracks a points budget that drains per emote and recharges over
 * time, runs a two-step input selection, keeps one reusable instance per emote and drives the
 * sound events that voice them. InitialiseComponent subscribes UpdateComponent to the object's
 * update, creates and links four sound events and fills the points. Each locally controlled update
 * recharges points, reads the emote group's input conditions to pick a zone and then a
 * sub-category, and calls Trigger. Trigger resolves the GDEmote, queues an instance with
 * EmoteSystem, spends points and sends a notify message that other peers replay through
 * OnNetworkReceiveMessage.
 */
using UnityEngine;
using System.Collections.Generic;

using GDNetworkSubsystem = GameDesign.GDNetworkSubsystem;

namespace GameDesign
{
	[Engine.DebugLogOptions(0xf77797, typeof(GDEmotesComponent), ShowLog = Engine.DebugEntryManager.ShowLogMode.On, ShowTimeStamp = false, ShowHierarchyIndicator = true, ShowPropertyLayout = true)]
	public class GDEmotesComponent : GDComponent
	{
		/// <summary>
		/// Replaced by the vehicle asset's emote group when the owner is a GDVehicleObject;
		/// ticking, updating, triggering and resetting do nothing while it is null.
		/// </summary>
		[SerializeField]                    private	GDEmoteGroup			m_emotesAsset			= null;

		/// <summary>
		/// Filled by ResetToMaxPoints, reduced by each spending trigger and refilled in
		/// UpdateComponent up to TotalEmotePoints.
		/// </summary>
		private								float							m_currentPoints			= 0.0f;
		private								List<GDEmoteInstance>			m_emoteInstances		= null;
		private								Engine.Audio.SoundEvent			m_backgroundRadioEvent	= null;
		private								Engine.Audio.SoundEvent			m_interruptionEvent     = null;
		private								Engine.Audio.SoundEvent		 	m_emoteEvent 			= null;
		private								Engine.Audio.SoundEvent		 	m_stopEvent 			= null;
		/// <summary>
		/// Gate checked by Trigger(ref context); it turns false after a spend leaves points at or
		/// below Cost, and turns true again only when points are full.
		/// </summary>
		private                             bool                            m_canEmote              = true;
		/// <summary>
		/// Zone picked by the first input step; null means no zone is open, and the OSD shows the
		/// emote menu only while it has a value.
		/// </summary>
		private                             PlayerInputEmotesZone?          m_zoneState             = null;
		/// <summary>
		/// Seconds left before the open zone, or the state kept after a trigger, is cleared.
		/// </summary>
		private                             float                           m_zoneTimer             = 0.0f;
		/// <summary>
		/// True after any frame in which some condition was fulfilled, so an input held across
		/// frames acts once; it clears on the first frame with none fulfilled.
		/// </summary>
		private                             bool                            m_antiSpam              = false;
		/// <summary>
		/// Element 0 is the zone and element 1 the sub-category read by Trigger(ref context), which
		/// refuses to run unless both are set.
		/// </summary>
		private								PlayerInputEmotesZone?[] 		m_playingState 			= new PlayerInputEmotesZone?[2];

		public				PlayerInputEmotesZone?			                ZoneState				{ get { return m_zoneState; }}
		public				GDEmoteGroup					                EmotesAsset				{ get { return m_emotesAsset; } }

		// -----------------------------------------------------------------------------------------------------------------------------------------------
		// LIFETIME MANAGEMENT
		// -----------------------------------------------------------------------------------------------------------------------------------------------
		public override void InitialiseComponent(GDObject self)
		{
			base.InitialiseComponent(self);
			// UpdateComponent runs only through this subscription; it is not called from elsewhere
			// in this class.
			m_self.OnUpdateComponent			+= UpdateComponent;
			m_self.OnRestartLevelFlow			+= OnRestartLevelFlow;
			m_self.OnObjectDestroyed			+= OnDestroyObject;

			// Assign emotes from vehicle asset
			GDVehicleObject vehicle = m_self as GDVehicleObject;
			if (vehicle != null)
			{
				// The vehicle's group overrides any asset assigned in the inspector.
				m_emotesAsset					= vehicle.VehicleAsset.EmoteGroup;
			}

			m_emoteInstances					= new List<GDEmoteInstance>();
			m_emoteEvent						= new Engine.Audio.SoundEvent();
			m_interruptionEvent					= new Engine.Audio.SoundEvent();
			m_backgroundRadioEvent				= new Engine.Audio.SoundEvent();
			m_stopEvent							= new Engine.Audio.SoundEvent();
			// All four events share the owner's audio object, so the owner needs an AudioComponent
			// before this component is initialised.
			m_emoteEvent.Link(m_self.AudioComponent.AudioObj);
			m_interruptionEvent.Link(m_self.AudioComponent.AudioObj);
			m_backgroundRadioEvent.Link(m_self.AudioComponent.AudioObj);
			m_stopEvent.Link(m_self.AudioComponent.AudioObj);

			Engine.Audio.AudioProperties audioProperties								= Engine.GameAssetSystem.GetAsset<Engine.Audio.AudioProperties>();
			m_interruptionEvent.Description												= audioProperties.EmoteInterruptionDescription;
			m_backgroundRadioEvent.Description											= audioProperties.RadioBackgroundDescription;
			// m_emoteEvent gets no description here; EmotePlay assigns one on every play.
			m_stopEvent.Description														= new Engine.Audio.SoundEventDescription(audioProperties.EmoteStopId, null, Engine.Audio.CategoryType.Vocalisation, Engine.Audio.CategoryLevel.Optional);

			// Starts full with emoting allowed.
			ResetToMaxPoints();
		}

		// -------------------------------------------------------------------------------------------------------------------------------------------
		public override void OnDestroyComponent()
		{
			// Instances are removed from the end so the index stays valid, and each one gets
			// OnDestroy before it leaves the list.
			while (m_emoteInstances.Count > 0)
			{
				int lastInstance		=  m_emoteInstances.Count - 1;
				m_emoteInstances[lastInstance].OnDestroy();
				m_emoteInstances.RemoveAt(lastInstance);
			}
			
			// Each event is checked on its own before it is unlinked.
			if (m_emoteEvent != null) 
			{
				m_emoteEvent.Unlink();
			}

			if (m_interruptionEvent != null) 
			{
				m_interruptionEvent.Unlink();
			}

			if (m_backgroundRadioEvent != null) 
			{
				m_backgroundRadioEvent.Unlink();
			}

			if (m_stopEvent != null) 
			{
				m_stopEvent.Unlink();
			}
		}

		// -----------------------------------------------------------------------------------------------------------------------------------------------
		// OBJECT EVENTS
		// -----------------------------------------------------------------------------------------------------------------------------------------------
		public void OnTick(ref GDContext context)
		{
			if (m_emotesAsset != null)
			{
				Gameplay.EGameMode gameMode			= LevelLoadingContext.Instance().GameMode;
				// OnTick is indexed by the game mode's integer value, so the asset needs an entry
				// for every mode that can be active.
				m_emotesAsset.OnTick[(int)gameMode].Execute(ref context);
			}
		}

		// -------------------------------------------------------------------------------------------------------------------------------------------
		public void UpdateComponent()
		{
			// Only the controlling copy recharges and reads input; other copies act through
			// received network messages.
			if (!IsLocallyControlled)
			{
				return;
			}

			if (m_emotesAsset == null)
			{
				return;
			}

			// Recharge
			if (m_currentPoints < m_emotesAsset.TotalEmotePoints && !IsPlayingEmote())
			{
				// Recharge pauses while an emote sound plays. With TotalEmotePoints 100,
				// RechargeRate 10 and deltaTime 0.5, each frame adds 5, capped at 100 by the next
				// line.
				m_currentPoints					+= m_emotesAsset.RechargeRate * Time.deltaTime;
				m_currentPoints					 = Mathf.Min(m_currentPoints, m_emotesAsset.TotalEmotePoints);

				// Emoting is re-enabled only at full points, not as soon as points exceed the
				// cost.
				if (m_currentPoints				>= m_emotesAsset.TotalEmotePoints)
				{
					m_canEmote					 = true;
				}
			}

			GDContext context					 = m_self.Context;

			bool alreadyInTheZone				 = false;
			// Conditions are read only while the object is Active and the level is Playing;
			// otherwise alreadyInTheZone stays false, which also clears the anti-spam flag.
			bool validObjectStatus				 = (m_self.Status == GDObjectStatus.Active && Gameplay.LevelFlow.Instance().CurrentState == Gameplay.ELevelFlowState.Playing) ? true : false;
			if (validObjectStatus)
			{
				for (int conditionIndex = 0, conditionCount = m_emotesAsset.Conditions.Count; conditionIndex < conditionCount; ++conditionIndex)
				{
					// The condition index doubles as a PlayerInputEmotesZone value, both for
					// choosing the zone and for choosing the sub-category.
					if (m_emotesAsset.Conditions[conditionIndex] != null && m_emotesAsset.Conditions[conditionIndex].IsFulfilled(ref context))
					{
						alreadyInTheZone	= true;

						// The flag is updated only after the loop, so several conditions fulfilled
						// in one frame are all handled. With teams enabled, conditions 0 and 1
						// together open zone 0 and then trigger the pair (0, 1).
						if (!m_antiSpam)
						{
							if (!m_zoneState.HasValue)
							{
								// Assist Emote
								if (conditionIndex == 3)
								{
									// The assist condition skips the zone step and plays the fixed
									// pair Fourth then First directly.
									m_playingState[0]	= PlayerInputEmotesZone.Fourth;
									m_playingState[1]	= PlayerInputEmotesZone.First;
									Trigger(ref context);
									// The zone is cleared even when Trigger fails, and the timer
									// will later clear m_playingState.
									m_zoneState = null;
									m_zoneTimer	= m_emotesAsset.ValidatedTimeout;
								}
								else
								{
									// Without teams, a non-assist condition opens no zone, so only
									// the assist path can play an emote.
									if (LevelLoadingContext.Instance().TeamsEnabled)
									{
										m_zoneState				= (PlayerInputEmotesZone)conditionIndex;
										m_zoneTimer				= m_emotesAsset.ZoneTimeout;
									}
								}
							}
							else
							{
								// Second step: the open zone plus this condition's index form the
								// pair to play.
								m_playingState[0]		= m_zoneState;
								m_playingState[1]		= (PlayerInputEmotesZone)conditionIndex;
								if (Trigger(ref context))
								{
									// When Trigger fails, the zone stays open and its timer keeps
									// running, so another sub-category can still be tried before
									// it expires.
									m_zoneState			= null;
									m_zoneTimer			= m_emotesAsset.ValidatedTimeout;
								}
							}
						}
					}
				}
			}

			if (alreadyInTheZone)
			{
				m_antiSpam							= true;
			}
			else
			{
				m_antiSpam							= false;
			}

			// With ZoneTimeout 2 at 60 frames per second, an open zone closes about 120 frames
			// later unless a trigger restarts the timer with ValidatedTimeout.
			if (m_zoneTimer > 0.0f)
			{
				m_zoneTimer							-= Time.deltaTime;
				if (m_zoneTimer <= 0.0f)
				{
					m_zoneState						= null;

					m_playingState[0]				= null;
					m_playingState[1]				= null;
				}
			}
		}

		// ---------------------------------------------------------------------------------------------------------
		public bool Trigger(GDEmote emote, int																	additionalParameter, ref GDContext context, bool spendCurrency)
		{
			// Shared by the local input path and by network replays; unlike Trigger(ref context),
			// it does not check m_canEmote or a playing emote.
			if (emote == null)
			{
				return false;
			}

			// Returns the existing instance for this emote or a new one; it is null when the owner
			// is not a vehicle.
			GDEmoteInstance emoteInstance															= AddEmote(emote);
			if (emoteInstance																		== null)
			{
				return false;
			}

			// Process events
			emoteInstance.AdditionalParameter														= additionalParameter;
			// Points are spent only when EmoteSystem accepts the queued instance.
			if (EmoteSystem.Instance().QueueEmote(emoteInstance, ref context))
			{
				if (spendCurrency)
				{
					m_currentPoints																-= m_emotesAsset.Cost;
					// With Total 100 and Cost 30, points go 100 to 70 to 40, both above 30, so
					// emoting stays allowed; the next spend leaves 10, which blocks emotes until
					// points recharge to 100.
					if (m_currentPoints															<= m_emotesAsset.Cost)
						m_canEmote																= false;
				}

				return true;
			}

			return false;
		}

		// ---------------------------------------------------------------------------------------------------------
		public bool Trigger(ref GDContext context)
		{
			if (m_emotesAsset			== null)
			{
				return false;
			}

			if (!m_playingState[0].HasValue
			||  !m_playingState[1].HasValue)
			{
				return false;
			}

			PlayerInputEmotesZone zone						= (PlayerInputEmotesZone)m_playingState[0];
			PlayerInputEmotesZone subCategory				= (PlayerInputEmotesZone)m_playingState[1];

			// A refusal is reported to EmoteSystem rather than silently ignored.
			if (!m_canEmote)
			{
				EmoteSystem.Instance().DenyEmotePlay();
				return false;
			}

			// Check any emote currently playing.
			for (int emoteIndex = 0; emoteIndex < m_emoteInstances.Count; ++emoteIndex)
			{
				// Any instance still playing blocks a new emote.
				if (m_emoteInstances[emoteIndex].IsPlaying())
				{
					EmoteSystem.Instance().DenyEmotePlay();

					return false;
				}
			}

			// Emotes is indexed [zone][subCategory], so it needs a row and a column for every
			// PlayerInputEmotesZone value that conditions can produce.
			GDEmote emote									= m_emotesAsset.Emotes[((int)zone)][((int)subCategory)];
			if (emote										== null)
			{
				return false;
			}

			int additionalParameter							= 0;
			if (emote.BespokeBehaviour						== EmoteBespokeBehaviour.UltimateCharging)
			{
				GDObject gdObject							= m_self;
				GDVehicleObject vehicle						= (gdObject as GDVehicleObject);
				if (vehicle != null)
				{
					GDWeaponComponent megaWeapon			= vehicle.MegaWeapon;
					if (megaWeapon							!= null)
					{
						GDCooldownMegaInstance mgaCooldown  = (megaWeapon.Cooldown as GDCooldownMegaInstance);
						if (mgaCooldown != null)
						{
							// The charge ratio is turned into a whole percentage by truncation;
							// for example, 0.456 gives 45.
							additionalParameter				= (int)(mgaCooldown.CurrentChargeRatio * 100f);
						}
					}
				}
			}

			// The result of this call is not used; once an emote has been resolved, the
			// notification is sent and true is returned.
			Trigger(emote, additionalParameter, ref context, true);

			// Network
			if (m_self.Networking != null)
			{
				// Peers receive the emote and its parameter and replay them through
				// OnNetworkReceiveMessage.
				SendNotifyEmote(emote, additionalParameter, ref context);
			}

			return true;
		}

		// -----------------------------------------------------------------------------------------------------------------------------------------------
		// EVENTS
		// -----------------------------------------------------------------------------------------------------------------------------------------------
		public void OnRestartLevelFlow()
		{
			// A level restart refills the points and allows emoting again.
			ResetToMaxPoints();
		}

		// ---------------------------------------------------------------------------------------------------------
		public void OnDestroyObject(GDStatusChangeType statusChangeType, ref GDContext context)
		{
		}

		// ---------------------------------------------------------------------------------------------------------
		public void EmotePlay(Engine.Audio.SoundEventDescription soundEventDescription, Engine.Audio.SoundEvent.CustomCallbackDelegate customCallback = null)
		{
			// Needs to clear all animation events to avoid a interruption callback.
			m_emoteEvent.ResetCustomCallbacks();

			// The description is replaced on every play, which is why initialisation leaves this
			// event without one.
			m_emoteEvent.Description								= soundEventDescription;

			if (customCallback != null)
			{
				// Added after the reset, so only this play's callback stays attached.
				m_emoteEvent.CustomCallback							+= customCallback;
			}

			// The radio background starts before the emote voice; EmoteStop stops both.
			m_backgroundRadioEvent.Play();

			m_emoteEvent.Play();
		}

		// -----------------------------------------------------------------------------
		public void EmoteInterrupt()
		{
			m_interruptionEvent.Play();
		}

		// -----------------------------------------------------------------------------
		public void EmoteStop()
		{
			// The stop sound is played before the emote and radio events are stopped.
			m_stopEvent.Play();

			m_emoteEvent.Stop(true);
			m_backgroundRadioEvent.Stop(true);
		}

		// -----------------------------------------------------------------------------------------------------------------------------------------------
		// EMOTE INSTANCES
		// -----------------------------------------------------------------------------------------------------------------------------------------------
		public GDEmoteInstance AddEmote(GDEmote emoteEntry)
		{
			// Update teams emotes
			GDEmoteInstance emote			= null;
			// Looks for an existing instance with the same entry first, so each GDEmote has one
			// instance that is reused.
			for (int emoteIndex = 0; emoteIndex < m_emoteInstances.Count; ++emoteIndex)
			{
				emote						= m_emoteInstances[emoteIndex];
				if (emote.Entry				== emoteEntry)
				{
					return emote;
				}
			}

			GDVehicleObject obj				= null;
			// Only vehicle owners get instances; for any other owner, AddEmote returns null and
			// Trigger fails.
			if (Object						is GDVehicleObject)
			{
				obj							= Object as GDVehicleObject;
			}
			
			if (obj != null)
			{
				emote						= new GDEmoteInstance(emoteEntry, this);
				m_emoteInstances.Add(emote);
				return emote;
			}
			else
			{
				return null;
			}
		}

		// -----------------------------------------------------------------------------------------------------------------------------------------------
		// LOGIC
		// -----------------------------------------------------------------------------------------------------------------------------------------------
		public bool IsPlayingEmote()
		{
			// Reflects only m_emoteEvent, and this result is what pauses recharge in
			// UpdateComponent.
			return m_emoteEvent.IsEventPlaying();
		}

		// -----------------------------------------------------------------------------------------------------------------------------------------------
		public bool CanEmote()
		{
			// Counts both the Active and the Replaced object status as able to emote.
			return Object.Status == GDObjectStatus.Active || Object.Status == GDObjectStatus.Replaced;
		}

		// -----------------------------------------------------------------------------------------------------------------------------------------------
		// INTERNAL
		// -----------------------------------------------------------------------------------------------------------------------------------------------
		private void ResetToMaxPoints()
		{
			// With no asset, points and m_canEmote are left unchanged.
			if (m_emotesAsset != null)
			{
				m_currentPoints		= m_emotesAsset.TotalEmotePoints;
				m_canEmote			= true;
			}
		}

		// ---------------------------------------------------------------------------------------------------------
		// NETWORK
		// ---------------------------------------------------------------------------------------------------------
		enum ENetMessageType
		{
			/// <summary>
			/// Message id written by SendNotifyEmote and switched on in OnNetworkReceiveMessage.
			/// </summary>
			NotifyEmote				= 0,
		}

		// -----------------------------------------------------------------------------------------------------------------------------------------------
		private void SendNotifyEmote(GDEmote emoteEntry, int additionalParameter, ref GDContext context)
		{
			// The write order is context, emote and then parameter, which must match the read
			// order in OnNetworkReceiveMessage.
			NetworkUtils.Writer	nw	= m_self.Networking.StartComponentMessage(this, (uint)ENetMessageType.NotifyEmote);
			context.Serialize(nw);
			nw.Write(emoteEntry);
			nw.Write(additionalParameter);
			// Sent on the unreliable peer-to-peer channel, so a notification can be lost, and
			// nothing here resends it.
			m_self.Networking.SendToComponent(nw, (int)GDNetworkSubsystem.PEER_TO_PEER_UNRELIABLE_CHANNEL);
		}

		// -----------------------------------------------------------------------------------------------------------------------------------------------
		public override void OnNetworkReceiveMessage(uint messageTypeID, NetworkUtils.Reader reader)
		{
			GDContext context	= new GDContext();
			// The context is read before the switch for every message type, so every sender must
			// write the context first.
			context.Deserialize(reader);

			switch ((ENetMessageType)messageTypeID)
			{
				case ENetMessageType.NotifyEmote:
				{
					// The replay passes spendCurrency as true, so the receiving copy also spends
					// points, and it skips the m_canEmote and playing checks.
					GDEmote emote										= (GDEmote)reader.ReadGDElement();
					int additionalParameter								= reader.ReadInt32();
					
					// Process event
					Trigger(emote, additionalParameter, ref context, true);
				} break;
			}
		}
	}
}
