/*
 * Runs a local multiplayer sign-in page where up to four controllers join a shared game lobby by
 * pressing start. Open clears the per-slot personas, calls each sign-in pill's OnOpen, starts the
 * skirmish lobby on a forward transition, and builds per-player sign-in and sign-out sound events;
 * Close unlinks and drops them. While the page is on and no popup is open or queued, GameUpdate
 * turns start presses into lobby members and B presses from non-lead members into removals. It
 * also lets the lead move forward or back. Unless the page is off, it then rebuilds the slot table
 * from the lobby and pushes it into the pills.
 */
using UnityEngine;
using System;
using Engine;
using Engine.Audio;
using Engine.UI;
using Player;

// The Sign in page for local play.  After sign in you can play for real.

namespace UI
{
	public class MP_Local_Play_Sign_In : MenuPage
	{
		/// <summary>
		/// Non-generic per-player sound table; Open reads it by the position of each PlayerID
		/// value.
		/// </summary>
		[Serializable] public class PlayerIDEnumeratedSoundEventDescription : EnumeratedProperties<PlayerID, SoundEventDescription> { }

		/// <summary>
		/// Hash of the page name; GetPageId returns it, and other pages pass this value to
		/// MenuSystem.
		/// </summary>
		public static readonly int c_pageId = HashUtils.HashString("MP_Local_Play_Sign_In");
		public override int GetPageId()
		{
			return c_pageId;
		}

		/// <summary>
		/// Its four values size both sound arrays through EnumUtils.Count, so array index n is the
		/// sound for lobby index n.
		/// </summary>
		public enum PlayerID
		{
			One
			,Two
			,Three
			,Four
		}

		[ShowInUiEditor]
		public PlayerIDEnumeratedSoundEventDescription m_signInSoundEventDescription;
		[ShowInUiEditor]
		public PlayerIDEnumeratedSoundEventDescription m_signOutSoundEventDescription;
		[ShowInUiEditor]
		public PlayerSignInFixedArray	m_signInPills = new PlayerSignInFixedArray(4);

		/// <summary>
		/// Created in Open and set to null in Close, so GameUpdate may only index these arrays
		/// while the page is open. Entries stay null where the description is invalid.
		/// </summary>
		private SoundEvent[] m_signInSoundEvent;
		private SoundEvent[] m_signOutSoundEvent;

		/// <summary>
		/// Persona shown in each slot, keyed by lobby index 0 to 3; GameUpdate clears and rebuilds
		/// it on every update.
		/// </summary>
		private Persona[] m_signInPersona = new Persona[4];

		public override void Open(UiPage originatorPage)
		{
			base.Open(originatorPage);

			for( int i=0; i<4; ++i)
			{
				m_signInPersona[i] = null;

				if (m_signInPills[i] != null)
				{
					m_signInPills[i].OnOpen(i);
				}
			}

			// Close mirrors this by stopping the lobby only when the transition is not forward, so
			// moving on to later pages keeps the lobby running.
			if (m_isTransitionForward)
			{
				LevelLoadingContext.Instance().StartSkirmishLobby();
			}
			
			int numSoundEvents = EnumUtils.Count<PlayerID>();
			m_signInSoundEvent = new SoundEvent[numSoundEvents];
			m_signOutSoundEvent = new SoundEvent[numSoundEvents];
			// An invalid description leaves a null entry, which every Play call checks for first.
			for(int index=0; index<numSoundEvents; ++index)
			{
				if(m_signInSoundEventDescription[index].IsValid())
					m_signInSoundEvent[index] = UiAudio.CreateUISoundEvent(m_signInSoundEventDescription[index]);
				if(m_signOutSoundEventDescription[index].IsValid())
					m_signOutSoundEvent[index] = UiAudio.CreateUISoundEvent(m_signOutSoundEventDescription[index]);
			}
		}

		public override void Close(UiPage causativePage,bool force = false)
		{
			int numSoundEvents = EnumUtils.Count<PlayerID>();
			for(int index=0; index<numSoundEvents; ++index)
			{
				// Each event is unlinked before its reference is dropped.
				if(m_signInSoundEvent[index] != null)
				{
					m_signInSoundEvent[index].Unlink();
					m_signInSoundEvent[index] = null;
				}
				if(m_signOutSoundEvent[index] != null)
				{
					m_signOutSoundEvent[index].Unlink();
					m_signOutSoundEvent[index] = null;
				}
			}
			m_signInSoundEvent = null;
			m_signOutSoundEvent = null;

			if (m_isTransitionForward == false)
			{
				LevelLoadingContext.Instance().StopSkirmishLobby();
			}

			for( int i=0; i<4; ++i)
			{
				if (m_signInPills[i] != null)
				{
					m_signInPills[i].OnClose();
				}
				m_signInPersona[i] = null;
			}

			base.Close(causativePage,force);
		}

		public override void GameUpdate(UiTimeDelta timeDelta)
		{
			if (m_state == EState.eState_On && PopupSystem.Instance().IsPopupOpenOrQueued() == false)
			{
				InputProvider inputProvider = null;
				
				if (PopupSystem.Instance().IsPopupOpenOrQueued() == false)
				{
					// Check for controllers that aren't executive members
					inputProvider = GameInputModule.Instance().CheckForPressStart();
				}

				if (inputProvider != null)
				{
					PersonaManager personaManager = PersonaManager.Instance();
					GameLobbyGroup lobby = personaManager.GameLobby;
					Persona leadPersona = personaManager.LocalLeadPersona;

					// If the lead persona has no multiplayer input provider yet, the first start
					// press claims the lead role and plays slot 0's sign-in sound.
					if (leadPersona.GetNumProviders(GameInputModule.eInputType.Multiplayer) <= 0)
					{
						// This devices becomes the new lead.
						GameInputModule.Instance().SetInputType(GameInputModule.eInputType.Multiplayer);
						leadPersona.InputCollector.AddLocalInputProvider(inputProvider, true);
						leadPersona.InputCollector.UiGamePad.Consume = true; // consume input so we don't go back
						if (m_signInSoundEvent[0] != null)
							m_signInSoundEvent[0].Play();
					}
					else if (lobby.GetMemberByInputProvider(inputProvider, GameInputModule.eInputType.Multiplayer) == null)
					{
						// A device not yet in the lobby becomes a new local player at the next
						// free lobby index. For example, with the lead's platform ID "P" and
						// nextId 2, the new player's ID is "P:102".
						int nextId = lobby.GetNextAvailableLobbyIndex();

						string idString = string.Format("{0}:{1}", personaManager.LocalLeadPersona.PlatformID.ToString(), 100+nextId);
						Player.PlatformID pId = new Player.PlatformID(idString);
						Persona persona = lobby.AddLocalPlayer(inputProvider, pId, nextId);

						int arrayIndex = persona.LobbyIndex;
						// The range check matters because LobbyIndex comes from the lobby and may
						// fall outside the four sound slots.
						if (arrayIndex >= 0 && arrayIndex < m_signInSoundEvent.Length && m_signInSoundEvent[arrayIndex] != null)
							m_signInSoundEvent[arrayIndex].Play();
					}
				}

				PersonaManager personaMgr = PersonaManager.Instance();
				GameLobbyGroup gameLobby = personaMgr.GameLobby;
				int playerCount = gameLobby.MemberCount;
				// The loop walks backwards so that removing a member does not shift any member
				// still waiting to be visited.
				for (int index = playerCount - 1; index >= 0; --index)
				{
					Persona member = gameLobby.GetMemberByArrayIndex(index);
					if ((member != null) && (member.InputCollector != null) && !member.IsLocalLead)
					{
						UiGamePad inputGamePad = member.InputCollector.UiGamePad;
						
						// client pressed back button, remove lobby member
						if (inputGamePad.GetButtonPressed(CommonGamePad.CommonButtons.BUTTON_B))
						{
							// The index is read before removal, so the sign-out sound matches the
							// slot the member held.
							int memberIndex = member.LobbyIndex;
							gameLobby.RemoveLobbyMember(member);

							if (memberIndex >= 0 && memberIndex < m_signOutSoundEvent.Length && m_signOutSoundEvent[memberIndex] != null)
								m_signOutSoundEvent[memberIndex].Play();
						}
					}
				}

				PersonaManager personaMgr2 = PersonaManager.Instance();
				Persona leadPersonaMember = personaMgr2.LocalLeadPersona;
				UiGamePad leadInputGamePad = leadPersonaMember.InputCollector.UiGamePad;
				// Start moves forward only when GetNumPlayers counts at least one player.
				if (GetNumPlayers() > 0 && leadInputGamePad._GetButtonPressed(CommonGamePad.CommonButtons.BUTTON_START_BUTTON))
				{
					MenuSystem.Instance().Forward(MP_Local_Play_Select_Options.c_pageId);
				}

				if (leadInputGamePad.GetButtonPressed(CommonGamePad.CommonButtons.BUTTON_B))
				{
					MenuSystem.Instance().Back();
				}
			}

			// This runs in every state except Off, so the pills also refresh during transitions.
			if (m_state != EState.eState_Off)
			{
				// Reset
				for(int i=0; i<4; ++i)
				{
					m_signInPersona[i] = null;
				}

				PersonaManager personaMgr = PersonaManager.Instance();
				GameLobbyGroup gameLobby = personaMgr.GameLobby;
				int playerCount = gameLobby.MemberCount;
				for (int index = 0; index < playerCount; ++index)
				{
					Persona member = gameLobby.GetMemberByArrayIndex(index);
					int id = member.LobbyIndex;
					// Only lobby indices 0 to 3 have a pill. A member with no local input provider
					// leaves its slot empty.
					if (id >= 0 && id < 4)
					{
						System.Collections.Generic.List<InputProvider> inputs = member.InputCollector.GetLocalInputProviders();
						if (inputs.Count > 0)
						{
							m_signInPersona[id] = member;
						}
						else
						{
							m_signInPersona[id] = null;
						}
					}
				}

				// Every pill receives its slot's persona, or null for an empty slot.
				for(int i=0; i<4; ++i)
				{
					if (m_signInPills[i])
					{
						m_signInPills[i].Set(m_signInPersona[i]);
					}
				}
			}

			base.GameUpdate(timeDelta);
		}

		/// <summary>
		/// Uses the same test as the slot rebuild: lobby index 0 to 3 and at least one local input
		/// provider. For example, a lead with a device plus a member at index 2 with no providers
		/// gives 1.
		/// </summary>
		int GetNumPlayers()
		{
			PersonaManager personaMgr = PersonaManager.Instance();
			GameLobbyGroup gameLobby = personaMgr.GameLobby;
			int playerCount = gameLobby.MemberCount;
			int result = 0;
			for (int index = 0; index < playerCount; ++index)
			{
				Persona member = gameLobby.GetMemberByArrayIndex(index);
				int id = member.LobbyIndex;
				if (id >= 0 && id < 4)
				{
					System.Collections.Generic.List<InputProvider> inputs = member.InputCollector.GetLocalInputProviders();
					if (inputs.Count > 0)
					{
						result++;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Empty; going back is handled in GameUpdate through the lead's B button.
		/// </summary>
		[UiActionable] public void OnBack()
		{
		}
	};
}
