/*
 * Runs the multiplayer play menu, with four buttons: special event, quick play, ranked play and
 * skirmish. Open subscribes to connection and session status changes, which Close unsubscribes,
 * and then chooses which button gets focus. Each frame, GameUpdate compares the event and season
 * state against flags cached in Open; when an option goes away it refreshes the buttons and moves
 * focus to skirmish. Action handlers either start matchmaking through UiMatchmaking or forward to
 * the local sign-in page. Each handler records the button it came from in m_lastSelected, so focus
 * returns to that button when the player comes back.
 */
using Engine;
using Engine.UI;
using Engine.UiCommon;
using Gameplay;
using Gameplay.Progression;
using Player;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
	public class MP_Play : MenuPage
	{
		/// <summary>
		/// Hashed from the page name; other pages compare their own ids against this value, as Open
		/// does with MP_PressStart and MP_Local_Play_Sign_In.
		/// </summary>
		public static readonly int c_pageId = HashUtils.HashString("MP_Play");
		[ShowInUiEditor]
		public PopupTrigger m_popupTriggerTutorial;
		[ShowInUiEditor]
		public UiButtonEvent m_buttonSpecialEvent;
		[ShowInUiEditor]
		public UiButtonEvent m_buttonQuickPlay;
		[ShowInUiEditor]
		public UiButtonEvent m_buttonRankedPlay;
		[ShowInUiEditor]
		public UiButtonEvent m_buttonSkirmish;
		/// <summary>
		/// Baselines set at the end of Open; GameUpdate compares them with live UiServer state to
		/// react once per change rather than every frame.
		/// </summary>
		private bool m_hasSpecialEventBeenActive;
		private bool m_hasRankedEventBeenActive;
		/// <summary>
		/// Separate from m_hasRankedEventBeenActive: it is cleared once the season end time passes,
		/// so the season-end handling in GameUpdate runs only once.
		/// </summary>
		private bool m_hasRankedEventBeenActiveTimer;
		private bool m_invertSeasonData;
		/// <summary>
		/// Set by the trigger methods before leaving the page, used by Deactivate and the next Open
		/// to restore focus, and cleared at the end of Open.
		/// </summary>
		private UiButtonEvent m_lastSelected;
		public bool InvertSeasonData
		{
			get
			{
				return this.m_invertSeasonData;
			}
		}
		public override int GetPageId()
		{
			return MP_Play.c_pageId;
		}
		public override void Open(UiPage originatorPage)
		{
			// Reaching this page straight from the press-start screen skips the home page, so the
			// home page id is pushed into the menu history before base.Open runs.
			if (originatorPage != null && originatorPage.GetPageId() == MP_PressStart.c_pageId)
			{
				MenuSystem menuSystem = MenuSystem.Instance();
				if (menuSystem != null)
				{
					menuSystem.AddPageToHistory(MP_Home.c_pageId);
				}
			}
			base.Open(originatorPage);
			// Close removes these same handlers; removing a freshly built delegate works because
			// delegates compare equal by target and method.
			UiServer.Instance().ConnectionStatus.OnStatusChanged += new OnlineStatus.OnStatusChangedDelegate(this.OnConnectionStatusChanged);
			UiServer.Instance().SessionStatus.OnStatusChanged += new OnlineStatus.OnStatusChangedDelegate(this.OnSessionStatusChanged);
			// Routes the special-event button's press to OnSpecialEvent; the other buttons only
			// get a Set refresh.
			this.m_buttonSpecialEvent.OnPressedAction = new UiButtonEvent.OnPressed(this.OnSpecialEvent);
			this.m_buttonSpecialEvent.Set();
			this.m_buttonQuickPlay.Set();
			this.m_buttonRankedPlay.Set();
			this.m_buttonSkirmish.Set();
			// Focus priority: a forward transition always takes the default; otherwise the
			// remembered button if still interactable, then skirmish when returning from local
			// sign-in, then the button matching the last lobby type.
			bool selectDefaultButton = false;
			if (this.m_isTransitionForward)
			{
				selectDefaultButton = true;
			}
			else if (this.m_lastSelected != null && this.m_lastSelected.interactable)
			{
				base.SetSelected(this.m_lastSelected, false);
			}
			else if (originatorPage.GetPageId() == MP_Local_Play_Sign_In.c_pageId)
			{
				base.SetSelected(this.m_buttonSkirmish, false);
			}
			else if (LevelLoadingContext.Instance() != null)
			{
				// For example, returning with LobbyType Ranked while the ranked button is not
				// interactable sets selectDefaultButton, which picks quick play if interactable
				// and otherwise skirmish.
				switch (LevelLoadingContext.Instance().LobbyType)
				{
				case ELobbyType.Quick:
					if (this.m_buttonQuickPlay.interactable)
					{
						base.SetSelected(this.m_buttonQuickPlay, false);
					}
					else
					{
						selectDefaultButton = true;
					}
					break;
				case ELobbyType.Ranked:
					if (this.m_buttonRankedPlay.interactable)
					{
						base.SetSelected(this.m_buttonRankedPlay, false);
					}
					else
					{
						selectDefaultButton = true;
					}
					break;
				case ELobbyType.Event:
					if (this.m_buttonSpecialEvent.interactable)
					{
						base.SetSelected(this.m_buttonSpecialEvent, false);
					}
					else
					{
						selectDefaultButton = true;
					}
					break;
				case ELobbyType.Local:
					if (this.m_buttonSkirmish.interactable)
					{
						base.SetSelected(this.m_buttonSkirmish, false);
					}
					else
					{
						selectDefaultButton = true;
					}
					break;
				}
			}
			// Skirmish is the fallback here and throughout the class, whenever the online options
			// cannot take focus.
			if (selectDefaultButton)
			{
				if (this.m_buttonQuickPlay.interactable)
				{
					base.SetSelected(this.m_buttonQuickPlay, false);
				}
				else
				{
					base.SetSelected(this.m_buttonSkirmish, false);
				}
			}
			// Cleared once it has been applied, so a choice from an earlier visit is not reused;
			// the trigger methods set it again.
			this.m_lastSelected = null;
			this.SetActionList();
			// Takes the current state as the baseline, so GameUpdate only acts on changes that
			// happen while the page is open.
			this.m_hasSpecialEventBeenActive = UiServer.Instance().IsEventActive();
			this.m_hasRankedEventBeenActive = UiServer.Instance().IsSeasonActive();
			this.m_hasRankedEventBeenActiveTimer = UiServer.Instance().IsSeasonActive();
		}
		public override void Close(UiPage causativePage, bool force = false)
		{
			UiServer.Instance().ConnectionStatus.OnStatusChanged -= new OnlineStatus.OnStatusChangedDelegate(this.OnConnectionStatusChanged);
			UiServer.Instance().SessionStatus.OnStatusChanged -= new OnlineStatus.OnStatusChangedDelegate(this.OnSessionStatusChanged);
			base.Close(causativePage, force);
		}
		public override void Deactivate()
		{
			// On a forward transition, focus goes back to the button the player used before the
			// page is deactivated.
			if (this.m_lastSelected != null && this.m_isTransitionForward)
			{
				base.SetSelected(this.m_lastSelected, false);
			}
			base.Deactivate();
		}
		public override void GameUpdate(UiTimeDelta timeDelta)
		{
			base.GameUpdate(timeDelta);
			// The action list is rebuilt every frame while the page is not off, because the
			// online/offline state can change at any time.
			if (this.m_state != UiPage.EState.eState_Off)
			{
				this.SetActionList();
			}
			// These two buttons refresh every frame, even when the page is off.
			this.m_buttonSpecialEvent.updateEvent();
			this.m_buttonRankedPlay.updateEvent();
			// Compares the UTC clock with the season end. When the end passes while the timer flag
			// is set, the ranked button is refreshed once and the flag is cleared.
			DateTime activeSeasonEnd = UiServer.Instance().GetActiveSeasonEnd();
			DateTime d = TimeFormatter.ForceGetUTCTime();
			if (this.m_hasRankedEventBeenActiveTimer && d > activeSeasonEnd)
			{
				this.m_buttonRankedPlay.Set();
				this.m_hasRankedEventBeenActiveTimer = false;
				// Focus may sit on the ranked button or on one of its race, battle or elimination
				// sub-buttons; any of these moves to skirmish.
				if (this.m_currentSelected == this.m_buttonRankedPlay || this.m_currentSelected == this.m_buttonRankedPlay.m_buttonRace || this.m_currentSelected == this.m_buttonRankedPlay.m_buttonBattle || this.m_currentSelected == this.m_buttonRankedPlay.m_buttonElimination)
				{
					base.SetSelected(this.m_buttonSkirmish, false);
				}
			}
			// Fires only on a change in event activity; focus leaves the special-event button only
			// when the event has ended.
			if (UiServer.Instance().IsEventActive() != this.m_hasSpecialEventBeenActive)
			{
				this.m_buttonSpecialEvent.Set();
				this.m_hasSpecialEventBeenActive = UiServer.Instance().IsEventActive();
				if (!this.m_hasSpecialEventBeenActive && this.m_currentSelected == this.m_buttonSpecialEvent)
				{
					base.SetSelected(this.m_buttonSkirmish, false);
				}
			}
			// A change in season activity resets both season flags, so a newly started season
			// re-arms the season-end timer check above.
			if (UiServer.Instance().IsSeasonActive() != this.m_hasRankedEventBeenActive)
			{
				this.m_buttonRankedPlay.Set();
				this.m_hasRankedEventBeenActive = UiServer.Instance().IsSeasonActive();
				this.m_hasRankedEventBeenActiveTimer = UiServer.Instance().IsSeasonActive();
				if (!this.m_hasRankedEventBeenActive)
				{
					if (this.m_currentSelected == this.m_buttonRankedPlay || this.m_currentSelected == this.m_buttonRankedPlay.m_buttonRace || this.m_currentSelected == this.m_buttonRankedPlay.m_buttonBattle || this.m_currentSelected == this.m_buttonRankedPlay.m_buttonElimination)
					{
						base.SetSelected(this.m_buttonSkirmish, false);
					}
				}
			}
		}
		private void SetActionList()
		{
			// Online uses the default action set; otherwise the "offline" set is used.
			if (UiServer.Instance().IsOnline())
			{
				base.SetActions();
			}
			else
			{
				base.SetActions("offline");
			}
		}
		[UiActionable]
		public void OnEventButtonPressed()
		{
			// Only shows the tutorial popup; once the tutorial is complete, this handler does
			// nothing.
			if (this.ShouldTriggerTutoral())
			{
				PopupSystem.Trigger(this.m_popupTriggerTutorial, this);
			}
		}
		[UiActionable]
		public void OnPublicRace()
		{
			// Each online handler passes the matching Trigger method, which TriggerOnlinePlay runs
			// straight away.
			this.TriggerOnlinePlay(new SimpleCallback(this.TriggerPublicRace));
		}
		[UiActionable]
		public void OnPublicBattle()
		{
			this.TriggerOnlinePlay(new SimpleCallback(this.TriggerPublicBattle));
		}
		[UiActionable]
		public void OnPublicElimination()
		{
			this.TriggerOnlinePlay(new SimpleCallback(this.TriggerPublicElimination));
		}
		[UiActionable]
		public void OnPublicRandom()
		{
			this.TriggerOnlinePlay(new SimpleCallback(this.TriggerPublicRandom));
		}
		[UiActionable]
		public void OnPrivateRace()
		{
			this.TriggerOnlinePlay(new SimpleCallback(this.TriggerPrivateRace));
		}
		[UiActionable]
		public void OnPrivateBattle()
		{
			this.TriggerOnlinePlay(new SimpleCallback(this.TriggerPrivateBattle));
		}
		[UiActionable]
		public void OnPrivateElimination()
		{
			this.TriggerOnlinePlay(new SimpleCallback(this.TriggerPrivateElimination));
		}
		[UiActionable]
		public void OnPrivateRandom()
		{
			this.TriggerOnlinePlay(new SimpleCallback(this.TriggerPrivateRandom));
		}
		[UiActionable]
		public void OnSpecialEvent()
		{
			this.TriggerOnlinePlay(new SimpleCallback(this.TriggerSpecialEvent));
		}
		[UiActionable]
		public void OnSkirmish()
		{
			// An incomplete tutorial takes priority over skirmish. Skirmish also checks the
			// frontend lobby group: with two or more members the player must confirm leaving it
			// first.
			if (this.ShouldTriggerTutoral())
			{
				PopupSystem.Trigger(this.m_popupTriggerTutorial, this);
			}
			else
			{
				FrontendLobbyGroup frontendLobby = PersonaManager.Instance().FrontendLobby;
				if (frontendLobby.MemberCount >= 2)
				{
					PopupData error = PopupSystem.GetError(10, EErrorId.LeaveGroupToPressStart);
					error.SetFlags(33);
					// Cancel only closes the popup; continue goes to
					// PopupAction_OnSkirmishGroupErrorContinue.
					error.SetButton(0, "lng_cancel", UiInput.EInputType.B, new SimpleCallback(PopupSystem.OnSimpleCancel));
					error.SetButton(1, "lng_continue", UiInput.EInputType.A, new SimpleCallback(this.PopupAction_OnSkirmishGroupErrorContinue));
					PopupSystem.Trigger(error, null);
				}
				else
				{
					this.TriggerSkirmish();
				}
			}
		}
		[UiActionable]
		public void OnSignIn()
		{
			UiServer.Instance().TriggerSignInWithCheck(null);
		}
		private void TriggerPublicRace()
		{
			// Public matches use a Ranked lobby while a season is active and a Quick lobby
			// otherwise, and always return focus to the ranked button.
			ELobbyType lobbyType = ELobbyType.Quick;
			if (UiServer.Instance().IsSeasonActive())
			{
				lobbyType = ELobbyType.Ranked;
			}
			UiMatchmaking.Instance().BeginMatchMaking(lobbyType, EPlaylistType.Race, UiMatchmaking.MatchMakingVisibility.ePublic);
			this.m_lastSelected = this.m_buttonRankedPlay;
		}
		private void TriggerPublicBattle()
		{
			ELobbyType lobbyType = ELobbyType.Quick;
			if (UiServer.Instance().IsSeasonActive())
			{
				lobbyType = ELobbyType.Ranked;
			}
			UiMatchmaking.Instance().BeginMatchMaking(lobbyType, EPlaylistType.Battle, UiMatchmaking.MatchMakingVisibility.ePublic);
			this.m_lastSelected = this.m_buttonRankedPlay;
		}
		private void TriggerPublicElimination()
		{
			ELobbyType lobbyType = ELobbyType.Quick;
			if (UiServer.Instance().IsSeasonActive())
			{
				lobbyType = ELobbyType.Ranked;
			}
			UiMatchmaking.Instance().BeginMatchMaking(lobbyType, EPlaylistType.Elimination, UiMatchmaking.MatchMakingVisibility.ePublic);
			this.m_lastSelected = this.m_buttonRankedPlay;
		}
		private void TriggerPublicRandom()
		{
			ELobbyType lobbyType = ELobbyType.Quick;
			if (UiServer.Instance().IsSeasonActive())
			{
				lobbyType = ELobbyType.Ranked;
			}
			UiMatchmaking.Instance().BeginMatchMaking(lobbyType, EPlaylistType.Random, UiMatchmaking.MatchMakingVisibility.ePublic);
			this.m_lastSelected = this.m_buttonRankedPlay;
		}
		private void TriggerPrivateRace()
		{
			// Private matches always use a Quick lobby and return focus to the quick play button,
			// whatever the season state.
			UiMatchmaking.MatchMakingVisibility matchMakingVisibility = UiMatchmaking.MatchMakingVisibility.ePrivate;
			UiMatchmaking.Instance().BeginMatchMaking(ELobbyType.Quick, EPlaylistType.Race, matchMakingVisibility);
			this.m_lastSelected = this.m_buttonQuickPlay;
		}
		private void TriggerPrivateBattle()
		{
			UiMatchmaking.MatchMakingVisibility matchMakingVisibility = UiMatchmaking.MatchMakingVisibility.ePrivate;
			UiMatchmaking.Instance().BeginMatchMaking(ELobbyType.Quick, EPlaylistType.Battle, matchMakingVisibility);
			this.m_lastSelected = this.m_buttonQuickPlay;
		}
		private void TriggerPrivateElimination()
		{
			UiMatchmaking.MatchMakingVisibility matchMakingVisibility = UiMatchmaking.MatchMakingVisibility.ePrivate;
			UiMatchmaking.Instance().BeginMatchMaking(ELobbyType.Quick, EPlaylistType.Elimination, matchMakingVisibility);
			this.m_lastSelected = this.m_buttonQuickPlay;
		}
		private void TriggerPrivateRandom()
		{
			UiMatchmaking.MatchMakingVisibility matchMakingVisibility = UiMatchmaking.MatchMakingVisibility.ePrivate;
			UiMatchmaking.Instance().BeginMatchMaking(ELobbyType.Quick, EPlaylistType.Random, matchMakingVisibility);
			this.m_lastSelected = this.m_buttonQuickPlay;
		}
		private void TriggerSpecialEvent()
		{
			// The special event always uses an Event lobby with the Random playlist and public
			// visibility.
			UiMatchmaking.Instance().BeginMatchMaking(ELobbyType.Event, EPlaylistType.Random, UiMatchmaking.MatchMakingVisibility.ePublic);
			this.m_lastSelected = this.m_buttonSpecialEvent;
		}
		public void PopupAction_OnSkirmishGroupErrorContinue()
		{
			// Leaves the frontend lobby group before starting skirmish, as the group error popup
			// required.
			FrontendLobbyGroup frontendLobby = PersonaManager.Instance().FrontendLobby;
			frontendLobby.LeaveGroup();
			this.TriggerSkirmish();
		}
		private bool ShouldTriggerTutoral()
		{
			// Tutorial state is read from the local lead persona's progression data only.
			Persona localLeadPersona = PersonaManager.Instance().LocalLeadPersona;
			DAOPlayerProgression progression = localLeadPersona.GetDAO<DAOPlayerProgression>();
			return !progression.TutorialComplete;
		}
		private void TriggerSkirmish()
		{
			// Clears mutators, allowed vehicles and playlist from the shared LevelLoadingContext
			// before forwarding to local sign-in. Returning from that page puts focus back on
			// skirmish.
			LevelLoadingContext.Instance().ClearMutators();
			LevelLoadingContext.Instance().ClearAllowedVehicles();
			LevelLoadingContext.Instance().CurrentPlaylist = null;
			MenuSystem.Instance().Forward(MP_Local_Play_Sign_In.c_pageId, false);
			this.m_lastSelected = this.m_buttonSkirmish;
		}
		public void OnConnectionStatusChanged(OnlineStatus.StatusType newStatus)
		{
			this.m_buttonSpecialEvent.Set();
			this.m_buttonQuickPlay.Set();
			this.m_buttonRankedPlay.Set();
			this.m_buttonSkirmish.Set();
			// Both status handlers refresh all four buttons. They move focus to skirmish when the
			// status is not Online, or when nothing selectable is focused.
			if (newStatus != OnlineStatus.StatusType.Online || this.m_currentSelected == null || !this.m_currentSelected.interactable)
			{
				base.SetSelected(this.m_buttonSkirmish, false);
			}
		}
		public void OnSessionStatusChanged(OnlineStatus.StatusType newStatus)
		{
			this.m_buttonSpecialEvent.Set();
			this.m_buttonQuickPlay.Set();
			this.m_buttonRankedPlay.Set();
			this.m_buttonSkirmish.Set();
			if (newStatus != OnlineStatus.StatusType.Online || this.m_currentSelected == null || !this.m_currentSelected.interactable)
			{
				base.SetSelected(this.m_buttonSkirmish, false);
			}
		}
		private void TriggerOnlinePlay(SimpleCallback callback)
		{
			// Runs the callback immediately, with no check of its own.
			callback();
		}
	}
}
