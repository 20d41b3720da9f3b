/*
 * Runs the press-start boot screen. Open creates sound events from the valid descriptions, starts
 * boot music, and resets input, personas, server state, matchmaking, popups and overlays. While
 * the server is uninitialised, GameUpdate shows the prompt and polls for a start press;
 * OnPressedStart builds the lead persona from the pressing controller and starts the server. Once
 * the server is no longer uninitialised and not busy, GameUpdate forwards to the home page, or to
 * the play page when m_skipToPlayMenu is set. Close switches to front-end music, releases the
 * start and welcome sounds, resets matchmaking and switches the keyboard to its custom binding
 * set.
 */
using Engine;
using Engine.Audio;
using Engine.UI;
using Player;
using System;
using UnityEngine;

namespace UI
{
	public class MP_PressStart : MenuPage
	{
		public static readonly int c_pageId = HashUtils.HashString("MP_PressStart");
		[ShowInUiEditor]
		public SoundEventDescription m_pressStartAudioDescription;
		[ShowInUiEditor]
		public SoundEventDescription m_welcomeAudioDescription;
		[ShowInUiEditor]
		public SoundEventDescription m_setStateVideoCaptureOnDescription;
		[ShowInUiEditor]
		public SoundEventDescription m_setStateVideoCaptureOffDescription;
		[ShowInUiEditor]
		public GameObject m_objectPressStart;
		private SoundEvent m_pressStartAudioEvent;
		private SoundEvent m_welcomeAudioEvent;
		private SoundEvent m_setStateVideoCaptureOnEvent;
		private SoundEvent m_setStateVideoCaptureOffEvent;
		/// <summary>
		/// Non-null only between a detected start press and the end of OnPressedStart, or until
		/// OnCancel; while it is null, GameUpdate keeps polling.
		/// </summary>
		private InputProvider m_controllerThatPressedStart;
		private bool m_skipToPlayMenu;
		public SoundEvent SetStateVideoCaptureOnEventDontUseThis
		{
			get
			{
				return this.m_setStateVideoCaptureOnEvent;
			}
		}
		public SoundEvent SetStateVideoCaptureOffEventDontUseThis
		{
			get
			{
				return this.m_setStateVideoCaptureOffEvent;
			}
		}
		public override int GetPageId()
		{
			return MP_PressStart.c_pageId;
		}
		public override void Open(UiPage originatorPage)
		{
			base.Open(originatorPage);
			// Each sound event is created only if its description is valid, so the play and unlink
			// calls elsewhere check for null.
			if (this.m_pressStartAudioDescription.IsValid())
			{
				this.m_pressStartAudioEvent = UiAudio.CreateUISoundEvent(this.m_pressStartAudioDescription);
			}
			if (this.m_welcomeAudioDescription.IsValid())
			{
				this.m_welcomeAudioEvent = UiAudio.CreateUISoundEvent(this.m_welcomeAudioDescription);
			}
			AudioSystem.Instance().m_musicManager.StartMusic(MusicType.Boot, false);
			AudioSystem.Instance().m_flowManager.StartFlow(FlowType.PressStartScreen);
			if (this.m_setStateVideoCaptureOnDescription.IsValid())
			{
				this.m_setStateVideoCaptureOnEvent = UiAudio.CreateUISoundEvent(this.m_setStateVideoCaptureOnDescription);
			}
			if (this.m_setStateVideoCaptureOffDescription.IsValid())
			{
				this.m_setStateVideoCaptureOffEvent = UiAudio.CreateUISoundEvent(this.m_setStateVideoCaptureOffDescription);
			}
			GameInputModule.Instance().SetInputType(GameInputModule.eInputType.SinglePlayer);
			PersonaManager.Instance().Clean();
			UiServer.Instance().TriggerReset();
			// A leftover connecting overlay is closed, with this page passed as the cause.
			if (OverlaySystem.Instance().IsPageOpen(OP_Connecting.c_pageId))
			{
				UiPage pageById = OverlaySystem.Instance().GetPageById(OP_Connecting.c_pageId);
				pageById.Close(this, false);
			}
			UiMatchmaking.Instance().TriggerMatchmakingCancel(null, true);
			PopupSystem.Instance().TriggerCloseOnEnterPressStart();
			GameStateFrontend.CloseOverlayPages();
			this.m_controllerThatPressedStart = null;
			this.m_skipToPlayMenu = false;
		}
		public override void Close(UiPage causativePage, bool force = false)
		{
			AudioSystem.Instance().m_musicManager.StartMusic(MusicType.FrontEnd, false);
			AudioSystem.Instance().m_flowManager.StartFlow(FlowType.FrontEnd);
			// Only the press-start and welcome events are unlinked and dropped here.
			if (this.m_pressStartAudioEvent != null)
			{
				this.m_pressStartAudioEvent.Unlink();
				this.m_pressStartAudioEvent = null;
			}
			if (this.m_welcomeAudioEvent != null)
			{
				this.m_welcomeAudioEvent.Unlink();
				this.m_welcomeAudioEvent = null;
			}
			UiMatchmaking.Instance().Reset();
			// Leaving the screen updates the first keyboard's custom bindings and switches to
			// them.
			KeyboardWin keyboardWin = GameInputModule.Instance().GetFirstInputOfType(GameInputModule.eDeviceType.Keyboard) as KeyboardWin;
			keyboardWin.UpdateCustomBindingSet();
			keyboardWin.SwitchToCustomBindingSet();
			base.Close(causativePage, force);
		}
		public override void GameUpdate(UiTimeDelta timeDelta)
		{
			base.GameUpdate(timeDelta);
			if (this.m_state == UiPage.EState.eState_On)
			{
				// An uninitialised server means no start has been accepted yet, so the prompt
				// stays visible.
				if (UiServer.Instance().IsUninitailsed())
				{
					if (!this.m_objectPressStart.activeSelf)
					{
						this.m_objectPressStart.SetActive(true);
					}
					if (this.m_controllerThatPressedStart == null)
					{
						// Polling pauses while any popup is open or queued.
						if (!PopupSystem.Instance().IsPopupOpenOrQueued())
						{
							this.m_controllerThatPressedStart = GameInputModule.Instance().CheckForPressStart();
						}
						if (this.m_controllerThatPressedStart != null)
						{
							this.OnPressedStart();
						}
					}
				}
				else
				{
					if (this.m_objectPressStart.activeSelf)
					{
						this.m_objectPressStart.SetActive(false);
					}
					// Forwarding waits until the server is no longer busy, and music switches to
					// the front-end track at the same time.
					if (!UiServer.Instance().IsBusy())
					{
						int pageId = MP_Home.c_pageId;
						if (this.m_skipToPlayMenu)
						{
							pageId = MP_Play.c_pageId;
						}
						MenuSystem.Instance().Forward(pageId, false);
						AudioSystem.Instance().m_musicManager.StartMusic(MusicType.FrontEnd, false);
					}
				}
			}
		}
		public void OnCancel()
		{
			// Undoes a start press: input returns to single player, personas are cleared, and
			// clearing the controller lets GameUpdate poll again.
			GameInputModule.Instance().SetInputType(GameInputModule.eInputType.SinglePlayer);
			PersonaManager.Instance().Clean();
			this.m_controllerThatPressedStart = null;
		}
		private void OnPressedStart()
		{
			GameManager gameManager = GameManager.Instance();
			PersonaManager personaManager = PersonaManager.Instance();
			if (this.m_pressStartAudioEvent != null)
			{
				this.m_pressStartAudioEvent.Play();
			}
			if (this.m_welcomeAudioEvent != null)
			{
				this.m_welcomeAudioEvent.Play();
			}
			GameInputModule gameModule = gameManager.GetGameModule<GameInputModule>();
			// Personas are cleared again before the new lead persona is created.
			personaManager.Clean();
			Player.PlatformID platformId = PersonaManager.ConstructLocalLeadPlatformId();
			if (this.m_controllerThatPressedStart != null)
			{
				personaManager.NewLeadPersona(platformId, this.m_controllerThatPressedStart);
				Persona localLeadPersona = personaManager.LocalLeadPersona;
				// The pressing controller becomes the lead persona's input. Every other provider
				// is added as single-player input, and the pressing controller is marked as the
				// last valid one.
				for (int i = gameModule.AllInputProviders.Length, j = 0; j < i; j++)
				{
					if (this.m_controllerThatPressedStart != gameModule.AllInputProviders[j])
					{
						localLeadPersona.AddInputProvider(gameModule.AllInputProviders[j], GameInputModule.eInputType.SinglePlayer);
					}
				}
				localLeadPersona.SetLastValidInput(this.m_controllerThatPressedStart);
			}
			else
			{
				// With no known controller, the first valid input provider is used instead.
				personaManager.NewLeadPersona(platformId, gameModule.GetFirstValidInputProvider());
			}
			OP_Spinner oP_Spinner = OverlaySystem.Instance().GetPageById(OP_Spinner.c_pageId) as OP_Spinner;
			if (oP_Spinner != null)
			{
				// The spinner overlay, if present, registers its persona callback before the
				// server start is triggered.
				oP_Spinner.RegisterPersonaCallback();
			}
			this.m_controllerThatPressedStart = null;
			UiServer.Instance().TriggerStart(null, true);
		}
	}
}
