/*
 * Shows a pause popup when a player's input pad is lost, then settles it from later pad presses.
 * TriggerDisconnect pauses the game and detaches the provider, or clears the persona's last valid
 * input when input is not in multiplayer mode. It then picks the title and body tags, buttons,
 * priority and one of four input callbacks from the input type, the local player count, the lobby
 * type and whether the persona is the local lead. The popup system passes the PopupData to that
 * callback, and TriggeredPersona carries the affected persona. The callbacks close the popup
 * through RemoveDisconnect, which drops the pause requirement and removes the popup.
 */
using System;
using System.Collections.Generic;
using Gameplay;
using Player;
using Engine;
using Engine.UI;
using Engine.UiCommon;

namespace UI
{
	public class UiPadRemoval
	{
		public UiPadRemoval()
		{
			// Instance returns the most recently constructed object and stays null until one
			// exists.
			m_instance = this;
		}

		//
		// Statics
		//
		private static UiPadRemoval m_instance = null;
		public static UiPadRemoval Instance()
		{
			return m_instance;
		}

		//
		// Methods
		//
		public void Initialise()
		{
		}
		public void Update()
		{
		}
		public void TriggerDisconnect(Persona persona, InputProvider provider)
		{
			GameStateManager.RequestPauseState(true);
			PopupData popup = new PopupData();
			// The default of 110 survives only in the secondary-player case, because every other
			// branch raises it to 111.
			int popupPriority = 110;
			string TranslationTag = string.Empty;
			string TranslationTagBody = string.Empty;
			if (GameInputModule.Instance().GetInputType() == GameInputModule.eInputType.Multiplayer)
			{
				GameLobbyGroup game = PersonaManager.Instance().GameLobby;
				ELobbyType lobbyType = LevelLoadingContext.Instance().LobbyType;
				// The shared-screen branches apply only with more than one local player outside a
				// tutorial lobby. A single local player in multiplayer input mode goes to the solo
				// branch instead.
				if (game.GetNumLocalPlayers() > 1 && lobbyType != ELobbyType.Tutorial)
				{
					if (persona.IsLocalLead == true)
					{
						// Remove the input provider
						persona.RemoveInputProvider(provider, GameInputModule.eInputType.Multiplayer);
						popupPriority = 111;
						TranslationTag = "lng_error_pad_removed_lead_player";
						TranslationTagBody = "lng_error_pad_removed_lead_player_body";
						// Both buttons use the empty action, because the callback does the rejoin
						// and kick work by polling pads each time it runs.
						popup.SetButton(0, "lng_rejoin", UiInput.EInputType.A, PopupAction_Empty);
						popup.SetButton(1, "lng_kick", UiInput.EInputType.B, PopupAction_Empty);
						popup.HandleInputCallback = PopupHandleInput_SkirmishLeadPlayerHandleInput;
					}
					else
					{
						// Remove the input provider
						persona.RemoveInputProvider(provider, GameInputModule.eInputType.Multiplayer);
						TranslationTag = "lng_error_pad_removed_secondary_player";
						TranslationTagBody = "lng_error_pad_removed_secondary_player_body";
						popup.SetButton(0, "lng_rejoin", UiInput.EInputType.A, PopupAction_Empty);
						popup.SetButton(1, "lng_kick", UiInput.EInputType.B, PopupAction_Empty);
						popup.HandleInputCallback = PopupHandleInput_SkirmishSecondaryPlayerHandleInput;
					}
				}
				else
				{
					// Remove the input provider
					persona.RemoveInputProvider(provider, GameInputModule.Instance().GetInputType());
					popupPriority = 111;
					TranslationTag = "lng_error_pad_removed_solo_player";
					TranslationTagBody = "lng_error_pad_removed_solo_player_body";
					popup.SetButton(0, "lng_continue", UiInput.EInputType.A, PopupAction_Empty);
					popup.HandleInputCallback = PopupHandleInput_SkirmishSoloPlayerHandleInput;
				}
			}
			else
			{
				// The provider stays attached here, and only the persona's last valid input is
				// cleared.
				persona.SetLastValidInputToNull();
				TranslationTag = "lng_error_pad_removed_lead_win_player";
				TranslationTagBody = "lng_error_pad_removed_lead_win_player_body";
				popupPriority = 111;
				popup.SetButton(0, "lng_continue", UiInput.EInputType.A, PopupAction_Empty);
				popup.HandleInputCallback = PopupHandleInput_LeadPlayerHandleInput;
			}
			popup.Priority = popupPriority;
			popup.TextTitle = Localisation.GetTranslation(TranslationTag);
			popup.TagTitle = TranslationTag;
			// The [profilename] placeholder is replaced after translation, so it must appear in
			// the localised text.
			popup.TextTitle = popup.TextTitle.Replace("[profilename]", persona.GetName());
			popup.TextBody = Localisation.GetTranslation(TranslationTagBody);
			popup.TagBody = TranslationTagBody;
			popup.TextBody = popup.TextBody.Replace("[profilename]", persona.GetName());
			popup.TriggeredPersona = persona;
			PopupSystem.Trigger(popup, null);
		}
		public void RemoveDisconnect()
		{
			// This sets the flag directly and does not call RequestPauseState(false).
			GameStateManager.RequiresPause = false;
			PopupSystem.Instance().Remove(null);
		}
		public void PopupAction_Empty()
		{
		}
		/// <summary>
		/// Pressing A on the persona's own pad dismisses the popup, and so does a start press on
		/// any provider. The provider from CheckForPressStart is not attached to the persona.
		/// </summary>
		public void PopupHandleInput_LeadPlayerHandleInput(PopupPage page, PopupData data)
		{
			if (data != null)
			{
				Persona persona = data.TriggeredPersona;
				UiGamePad pad = persona.InputCollector.UiGamePad;
				if (pad.GetButtonPressed(CommonGamePad.CommonButtons.BUTTON_A))
				{
					pad.Consume = true;

					RemoveDisconnect();
				}
				else
				{
					InputProvider provider = GameInputModule.Instance().CheckForPressStart();
					if (provider != null)
					{
						// This consumes the persona's pad, not the pad that pressed start.
						pad.Consume = true;

						RemoveDisconnect();
					}
				}
			}
		}
		public void PopupHandleInput_SkirmishLeadPlayerHandleInput(PopupPage page, PopupData data)
		{
			if (data != null)
			{
				Persona persona = data.TriggeredPersona;
				UiGamePad pad = persona.InputCollector.UiGamePad;
				if (pad.GetButtonPressed(CommonGamePad.CommonButtons.BUTTON_A))
				{
					pad.Consume = true;

					RemoveDisconnect();
				}
				else
				{
					PersonaManager personaManager = PersonaManager.Instance();
					GameLobbyGroup gameLobby = personaManager.GameLobby;
					InputProvider provider = GameInputModule.Instance().CheckForPressStart();
					if (provider != null)
					{
						// A start press rejoins the persona only with a provider that no lobby
						// member already owns, so a press from another player's pad is ignored.
						if (gameLobby.GetMemberByInputProvider(provider, GameInputModule.eInputType.Multiplayer) == null)
						{
							persona.AddInputProvider(provider, GameInputModule.eInputType.Multiplayer);

							pad.Consume = true;

							RemoveDisconnect();
						}
					}
				}
				PersonaManager personaManager2 = PersonaManager.Instance();
				GameLobbyGroup gameLobby2 = personaManager2.GameLobby;
				// This scan runs on every call, whatever happened above. A B press on any other
				// member's pad raises a critical error and closes the popup.
				for (int i = 0, iTotal = gameLobby2.MemberCount; i < iTotal; ++i)
				{
					Persona nextPersona = gameLobby2.GetMemberByArrayIndex(i);
					if (nextPersona != persona)
					{
						UiGamePad nextPad = nextPersona.InputCollector.UiGamePad;
						if (nextPad.GetButtonPressed(CommonGamePad.CommonButtons.BUTTON_B))
						{
							GameStateManager.Instance().TriggerCritcalError();
							RemoveDisconnect();
						}
					}
				}
			}
		}
		public void PopupHandleInput_SkirmishSecondaryPlayerHandleInput(PopupPage page, PopupData data)
		{
			if (data != null)
			{
				Persona persona = data.TriggeredPersona;
				UiGamePad pad = persona.InputCollector.UiGamePad;
				if (pad.GetButtonPressed(CommonGamePad.CommonButtons.BUTTON_A))
				{
					pad.Consume = true;

					RemoveDisconnect();
				}
				else
				{
					InputProvider provider = GameInputModule.Instance().CheckForPressStart();
					if (provider != null)
					{
						PersonaManager personaManager = PersonaManager.Instance();
						GameLobbyGroup gameLobby = personaManager.GameLobby;
						if (gameLobby.GetMemberByInputProvider(provider, GameInputModule.eInputType.Multiplayer) == null)
						{
							persona.AddInputProvider(provider, GameInputModule.eInputType.Multiplayer);

							pad.Consume = true;

							RemoveDisconnect();
						}
					}
				}
				PersonaManager personaManager2 = PersonaManager.Instance();
				GameLobbyGroup gameLobby2 = personaManager2.GameLobby;
				for (int i = 0, iTotal = gameLobby2.MemberCount; i < iTotal; ++i)
				{
					Persona nextPersona = gameLobby2.GetMemberByArrayIndex(i);
					if (nextPersona != persona)
					{
						UiGamePad nextPad = nextPersona.InputCollector.UiGamePad;
						if (nextPad.GetButtonPressed(CommonGamePad.CommonButtons.BUTTON_B))
						{
							// A B press on another member's pad kicks the disconnected persona.
							// The popup is closed first, and then the persona leaves the lobby.
							RemoveDisconnect();

							// During a game or a load, the persona becomes a non-lead NPC instead
							// of leaving the lobby.
							if (GameStateManager.Instance().InGame == true || GameStateManager.Instance().InLoading == true)
							{
								// If the kicked persona is the current UI player and the pause
								// menu is open without the finish page, the menu returns to the
								// game page. Pause is then requested again, because
								// RemoveDisconnect has just cleared it.
								if (MenuSystem.Instance().GetPageIsActiveOrInHistory(MP_Game.c_pageId) == true &&
									MenuSystem.Instance().GetPageIsActiveOrInHistory(MP_Pause.c_pageId) == true &&
									MenuSystem.Instance().GetPageIsActiveOrInHistory(MP_Finish.c_pageId) == false &&
									EngineUiModule.Instance().CurrentPlayer == persona)
								{
									MenuSystem.Instance().Back(MP_Game.c_pageId, false);
									GameStateManager.RequestPauseState(true);
								}

								bool newIsLocalLead = false;
								gameLobby2.MutatePersonaToNPC(persona, newIsLocalLead);
							}
							else
							{
								gameLobby2.RemoveLobbyMember(persona);
							}

							// Stopping after the first kick keeps the persona from being mutated
							// or removed again when several other pads press B on the same call.
							break;
						}
					}
				}
			}
		}
		/// <summary>
		/// The solo popup has no kick path. Only A on the persona's pad, or start on an unowned
		/// provider, closes it.
		/// </summary>
		public void PopupHandleInput_SkirmishSoloPlayerHandleInput(PopupPage page, PopupData data)
		{
			if (data != null)
			{
				Persona persona = data.TriggeredPersona;
				UiGamePad pad = persona.InputCollector.UiGamePad;
				if (pad.GetButtonPressed(CommonGamePad.CommonButtons.BUTTON_A))
				{
					pad.Consume = true;

					RemoveDisconnect();
				}
				else
				{
					InputProvider provider = GameInputModule.Instance().CheckForPressStart();
					if (provider != null)
					{
						// As in the other branches, only a pad no lobby member already owns is
						// attached to this persona.
						GameLobbyGroup gameLobby = PersonaManager.Instance().GameLobby;
						if (gameLobby.GetMemberByInputProvider(provider, GameInputModule.eInputType.Multiplayer) == null)
						{
							persona.AddInputProvider(provider, GameInputModule.eInputType.Multiplayer);

							pad.Consume = true;

							RemoveDisconnect();
						}
					}
				}
			}
		}
	}
}
