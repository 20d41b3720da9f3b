/*
 * Drives one lobby tile in the front end, whose behaviour depends on m_lobbyId (Event, Quick,
 * Ranked, Local). Set computes offline, locked and out-of-season flags from the lead persona's
 * progression and the server. For Event tiles it also reads event data, playlists and prize boxes,
 * and updateEvent refreshes the countdown texts. UpdateSelected turns those flags, the held state
 * and the current lobby group size into colours and visibility for every image, panel, prompt and
 * mode sub-button. PerformAction marks the tile held and, for Quick and Ranked, moves focus to the
 * sub-buttons. B or moving focus away undoes this through ActivateMainButton. The flags
 * UpdateSelected reads are assigned only in Set and updateEvent, so they keep their defaults until
 * Set runs.
 */
using UnityEngine;
using System;
using OnlineServices.Contracts;
using Player;

using Gameplay;
using Engine.UI;
using Event = OnlineServices.Contracts.Event;
using Time = UnityEngine.Time;

namespace UI
{
    /// <summary>
    /// A lobby tile that can be "held": pressing it keeps it selected and, for Quick and Ranked,
    /// opens its mode sub-buttons until cancelled.
    /// </summary>
    public class UiButtonEvent : UiButton
    {
        /// <summary>
        /// Callback type run by _HandleInput when A is pressed while the tile is held.
        /// </summary>
        public delegate void OnPressed();

        /// <summary>
        /// Animator bool set true by PerformAction and cleared on cancel; _HandleInput reads it to
        /// tell whether the tile is currently held.
        /// </summary>
        protected const string c_animSelectedProperty = "Selected";
        /// <summary>
        /// Bool on m_groupLockAnimator, set while the lobby group is too large for this tile.
        /// </summary>
        protected const string c_animGroupLockedProperty = "disabled";
        [ShowInUiEditor]
        public Gameplay.ELobbyType m_lobbyId;
        [ShowInUiEditor]
        public UiButton m_buttonRandom = null;
        [ShowInUiEditor]
        public UiButton m_buttonRace = null;
        [ShowInUiEditor]
        public UiButton m_buttonBattle = null;
        [ShowInUiEditor]
        public UiButton m_buttonElimination = null;    
        [ShowInUiEditor]
        public UiImage m_imageBackground = null;
        [ShowInUiEditor]
        public UiImage m_imageFrame = null;
        [ShowInUiEditor]
        public UiImage m_imageHeader = null;
        [ShowInUiEditor]
        public UiImage m_imageFooter = null;
        [ShowInUiEditor]
        public UiImage m_imageForeground = null;
        [ShowInUiEditor]
        public UiImage m_imageForegroundEx1 = null;
        /// <summary>
        /// The extra foreground images are optional; every use checks them for null.
        /// </summary>
        [ShowInUiEditor]
        public UiImage m_imageForegroundEx2 = null;
        [ShowInUiEditor]
        public UiImage m_imageForegroundEx3 = null;
        [ShowInUiEditor]
        public UiImage m_imageSelected = null;
        /// <summary>
        /// The event image gets its sprite from GameUiModule, either in Set or later in
        /// UpdateSelected if the sprite was not yet available.
        /// </summary>
        [ShowInUiEditor]
        public UiImage m_imageEvent = null;
        [ShowInUiEditor]
        public GameObject m_panelEvent = null;
        [ShowInUiEditor]
        public UiText m_textTitle = null;
        [ShowInUiEditor]
        public UiText m_textBottom = null;
        [ShowInUiEditor]
        public UiText m_textBottomAlternative = null;
        [ShowInUiEditor]
        public UiText m_textDescription = null;
        /// <summary>
        /// The bottom panel replaces the normal footer texts whenever m_useBottomPanel is true.
        /// </summary>
        [ShowInUiEditor]
        public UnityEngine.GameObject m_bottomPanel = null;
        [ShowInUiEditor]
        public UiImage m_bottomPanelImage = null;
        [ShowInUiEditor]
        public UnityEngine.GameObject m_seasonEndPanel = null;
        /// <summary>
        /// Ranked season strips, toggled only by updateEvent; either may be left null.
        /// </summary>
        [ShowInUiEditor]
        public UiImage m_seasonActiveStrip = null;
        [ShowInUiEditor]
        public UiImage m_seasonInactiveStrip = null;
        /// <summary>
        /// Countdown text and caption, filled by Set and updateEvent from m_timeFormatter.
        /// </summary>
        [ShowInUiEditor]
        public UiText m_seasonEndTextDuration;
        [ShowInUiEditor]
        public UiText m_seasonEndTextDescription;
        /// <summary>
        /// Shown only while the bottom panel is used because the tile is offline; m_connectionText
        /// explains which connection problem applies.
        /// </summary>
        [ShowInUiEditor]
        public UnityEngine.GameObject m_connectionPanel = null;
        [ShowInUiEditor]
        public UiText m_connectionText = null;
        [ShowInUiEditor]
        public UnityEngine.GameObject m_lockedPanel = null;

        /// <summary>
        /// Event reward display: count of boxes still to win, or a tick once the reward has been
        /// received.
        /// </summary>
        [ShowInUiEditor]
        public UnityEngine.GameObject m_lootboxPanel = null;
        [ShowInUiEditor]
        public UiText m_lootboxTextValue = null;
        [ShowInUiEditor]
        public UnityEngine.GameObject m_lootboxIconTick = null;

        /// <summary>
        /// Colour pairs: the first of each pair is used normally, the Disabled one while
        /// m_useBottomPanel is true.
        /// </summary>
        [ShowInUiEditor]
        public Color m_backgroundColour;
        [ShowInUiEditor]
        public Color m_backgroundDisabledColour;
        [ShowInUiEditor]
        public Color m_foregroundColour;
        [ShowInUiEditor]
        public Color m_foregroundDisabledColour;
        [ShowInUiEditor]
        public Color m_textColour;
        [ShowInUiEditor]
        public Color m_textDisabledColour;

        /// <summary>
        /// Override colours applied to the Elimination button while the group is over the size
        /// limit.
        /// </summary>
        [ShowInUiEditor]
        public Color m_groupLockedImageColour;
        [ShowInUiEditor]
        public Color m_groupLockedTextColour;
        [ShowInUiEditor]
        public Animator m_groupLockAnimator;

        /// <summary>
        /// Prompts shown only on a highlighted or held Event tile; exactly one of them is active at
        /// a time.
        /// </summary>
        [ShowInUiEditor]
        public GameObject m_promptPlay;
        [ShowInUiEditor]
        public GameObject m_promptLocked;

        /// <summary>
        /// Turns a target DateTime into the countdown string shown in m_seasonEndTextDuration.
        /// </summary>
        private Engine.UiCommon.TimeFormatter m_timeFormatter = new Engine.UiCommon.TimeFormatter();

        /// <summary>
        /// State flags recomputed by Set. m_useBottomPanel is derived last from the other three and
        /// switches the tile to its disabled look.
        /// </summary>
        protected bool m_isOffline = false;
        protected bool m_isLocked = false;
        protected bool m_isOutOfSeason = false;
        protected bool m_useBottomPanel = false;

        /// <summary>
        /// Event-only state: whether the reward was already given, how many boxes it holds, whether
        /// the event includes Elimination, and whether the event sprite still has to be applied.
        /// </summary>
        protected bool m_eventAwarded = false;
        protected int m_eventAward = 0;
        protected bool m_eventGroupLimited = false;
        protected bool m_eventImageMissing = false;

        private OnPressed m_onPressedAction = null;

        /// <summary>
        /// The action run on A while held; if it is null, A is ignored in the held branches of
        /// _HandleInput.
        /// </summary>
        public OnPressed OnPressedAction
        {
            get
            {
                return m_onPressedAction;
            }
            set
            {
                m_onPressedAction = value;
            }
        }

        /// <summary>
        /// Tells the base class there is no held state; holding is tracked here through m_held and
        /// the Selected animator bool.
        /// </summary>
        protected override bool HasHeldState()
        {
            return false;
        }

        /// <summary>
        /// Likewise reports no pressed state to the base class.
        /// </summary>
        protected override bool HasPressedState()
        {
            return false;
        }

        /// <summary>
        /// Each time the owning page starts opening, the tile is returned to its un-held
        /// interactable state before any input.
        /// </summary>
        protected override void OnOwnerPageOpenStarted() {

            base.OnOwnerPageOpenStarted();
            ActivateMainButton();
        }

        /// <summary>
        /// Three routes. Event tiles handle B and A while held and then always pass input to the
        /// base. Other tiles that are not interactable or not active (a held Quick or Ranked tile,
        /// made non-interactable by DeactivateMainButton) handle only B and A. All other cases go
        /// to the base.
        /// </summary>
        public override void _HandleInput(Player.Persona persona)
        {
            if (persona != null)
            {
                if (m_lobbyId == Gameplay.ELobbyType.Event)
                {
                    // Selected is true only between PerformAction and a cancel, so B and A are
                    // only looked at while the tile is held.
                    if (m_animator.GetBool(c_animSelectedProperty))
                    {
                        Engine.UiGamePad input = persona.InputCollector.UiGamePad;
                        // B cancels the hold: it restores interactability, clears the animator
                        // flag and the page selection, and consumes the input so the page does not
                        // also act on this B.
                        if (input._GetButtonPressed(Engine.CommonGamePad.CommonButtons.BUTTON_B))
                        {                            
                            m_held = false;
                            ActivateMainButton();                            
                            m_animator.SetBool(c_animSelectedProperty, false);
                            m_ownerPage.SetSelected(this, false);
                            input.Consume = true;
                        }
                        else if (m_onPressedAction != null && input._GetButtonPressed(Engine.CommonGamePad.CommonButtons.BUTTON_A))
                        {
                            // A is refused when the event includes Elimination and the group has
                            // more than 4 members. For example, 5 members with m_eventGroupLimited
                            // set skips the action; 4 members runs it.
                            FrontendLobbyGroup group = PersonaManager.Instance().FrontendLobby;
                            bool groupLocked = group.MemberCount > 4;
                            if (!(m_eventGroupLimited && groupLocked))
                            {
                                m_onPressedAction();
                            }
                        }
                    }
                    // Runs even after a B cancel in this frame, because the input has already been
                    // marked consumed.
                    base._HandleInput(persona);
                }
                else if (!IsInteractable() || !IsActive())
                {
                    if (m_animator.GetBool(c_animSelectedProperty))
                    {
                        Engine.UiGamePad input = persona.InputCollector.UiGamePad;
                        if (input._GetButtonPressed(Engine.CommonGamePad.CommonButtons.BUTTON_B))
                        {
                            m_held = false;
                            ActivateMainButton();
                            m_animator.SetBool(c_animSelectedProperty, false);
                            m_ownerPage.SetSelected(this, false);
                            input.Consume = true;
                        }
                        else if (m_onPressedAction != null && input._GetButtonPressed(Engine.CommonGamePad.CommonButtons.BUTTON_A))
                        {
                            m_onPressedAction();
                        }
                    }
                }
                else
                {
                    // Ordinary unheld tile: normal button input.
                    base._HandleInput(persona);
                }
            }
        }

        /// <summary>
        /// Runs each refresh. First it drops a stale hold, then it rebuilds the tile's look from
        /// the flags set by Set, the held state and the current group size.
        /// </summary>
        protected override void UpdateSelected()
        {
            bool showFull = true;
            if (m_animator != null && m_held)
            {
                // An Event tile has no sub-buttons, so the hold ends as soon as focus is on
                // anything other than the tile.
                if (m_lobbyId == Gameplay.ELobbyType.Event)
                {
                    if (m_ownerPage.CurrentSelectable != this)
                    {
                        ActivateMainButton();
                        m_animator.SetBool(c_animSelectedProperty, false);
                        m_animator.SetBool(c_animHighlightProperty, false);
                        m_held = false;
                    }
                }
                else
                {
                    // Other tiles stay held while focus is on one of their sub-buttons. For
                    // example, focus on m_buttonBattle leaves doCancel false; focus on another
                    // tile, or no focus at all, cancels.
                    bool doCancel = true;
                    if (m_ownerPage.CurrentSelectable != null)
                    {
                        GameObject currentSelectable = m_ownerPage.CurrentSelectable.CachedGameObject;

                        if (m_buttonRandom != null)
                        {
                            doCancel &= (currentSelectable != m_buttonRandom.CachedGameObject);
                        }
                        if (m_buttonRace != null)
                        {
                            doCancel &= (currentSelectable != m_buttonRace.CachedGameObject);
                        }
                        if (m_buttonBattle != null)
                        {
                            doCancel &= (currentSelectable != m_buttonBattle.CachedGameObject);
                        }
                        if (m_buttonElimination != null)
                        {
                            doCancel &= (currentSelectable != m_buttonElimination.CachedGameObject);
                        }
                    }

                    if (doCancel)
                    {
                        ActivateMainButton();
                        m_animator.SetBool(c_animSelectedProperty, false);
                        m_animator.SetBool(c_animHighlightProperty, false);
                        m_held = false;
                    }
                }

            }

            // Frame and background are shown in every state; only their colours change.
            m_imageFrame._SetActive(true);
            m_imageBackground._SetActive(true);

            if (m_useBottomPanel)
            {
                m_imageBackground.color = m_backgroundDisabledColour;
                m_imageForeground.color = m_foregroundDisabledColour;

                if (m_imageForegroundEx1 != null)
                {
                    m_imageForegroundEx1.color = m_foregroundDisabledColour;
                }

                if (m_imageForegroundEx2 != null)
                {
                    m_imageForegroundEx2.color = m_foregroundDisabledColour;
                }

                if (m_imageForegroundEx3 != null)
                {
                    m_imageForegroundEx3.color = m_foregroundDisabledColour;
                }

                m_textTitle.color = m_textDisabledColour;
            }
            else
            {
                m_imageBackground.color = m_backgroundColour;
                m_imageForeground.color = m_foregroundColour;

                if (m_imageForegroundEx1 != null)
                {
                    m_imageForegroundEx1.color = m_foregroundColour;
                }

                if (m_imageForegroundEx2 != null)
                {
                    m_imageForegroundEx2.color = m_foregroundColour;
                }

                if (m_imageForegroundEx3 != null)
                {
                    m_imageForegroundEx3.color = m_foregroundColour;
                }

                m_textTitle.color = m_textColour;
            }

            // The event sprite may still be loading when Set runs, so this retries each refresh
            // until GameUiModule has it.
            if (m_lobbyId == Gameplay.ELobbyType.Event && m_eventImageMissing)
            {
                Sprite eventImage = GameUiModule.Instance().SpecialEventSprite;
                if (eventImage != null)
                {
                    m_imageEvent.sprite = eventImage;
                    m_imageEvent._SetActive(true);                    
                    m_eventImageMissing = false;
                }
            }

            FrontendLobbyGroup group = PersonaManager.Instance().FrontendLobby;

            // Highlighted by the cursor or held after pressing; both count as selected for the
            // prompts.
            bool isHighlightedOrActuallyHeld = (m_state == SelectionState.Highlighted || m_held);
            // Every lobby type except Quick counts as group-locked when the group has more than 4
            // members. For example, 5 members on a Ranked tile gives true, and on a Quick tile
            // false.
            bool groupLocked = m_lobbyId != Gameplay.ELobbyType.Quick && group.MemberCount > 4;
            if (groupLocked)
            {
                if (m_groupLockAnimator.isInitialized)
                {
                    m_groupLockAnimator.SetBool(c_animGroupLockedProperty, true);
                }

                // Elimination is shown in the locked colours, and if focus sits on it, focus is
                // moved to Race so it cannot stay on a locked button.
                m_buttonElimination.SetStateOverride(m_groupLockedImageColour, m_groupLockedTextColour);
                if (m_ownerPage.CurrentSelectable != null && m_ownerPage.CurrentSelectable.CachedGameObject == m_buttonElimination.CachedGameObject)
                {
                    m_ownerPage.SetSelected(m_buttonRace, true);
                }
            }
            else
            {
                if (m_groupLockAnimator.isInitialized)
                {
                    m_groupLockAnimator.SetBool(c_animGroupLockedProperty, false);
                }
                m_buttonElimination.UnsetStateOverride();
            }

            // This runs after DeactivateMainButton, so Elimination ends up interactable only while
            // the tile is held and the group is not locked.
            if (groupLocked || !m_held)
            {
                m_buttonElimination.interactable = false;
            }
            else
            {
                m_buttonElimination.interactable = true;
            }

            // Only a selected Event tile shows a prompt. Locked and play are complementary, so
            // exactly one of them is visible.
            if (isHighlightedOrActuallyHeld && m_lobbyId == Gameplay.ELobbyType.Event)
            {
                bool lockedGroup = m_eventGroupLimited && groupLocked;
                if (m_promptLocked.activeSelf != lockedGroup)
                {
                    m_promptLocked.SetActive(lockedGroup);
                }


                bool showPlayPrompt = !m_eventGroupLimited || !groupLocked;
                if (m_promptPlay.activeSelf != showPlayPrompt)
                {
                    m_promptPlay.SetActive(showPlayPrompt);
                }
            }
            else
            {
                if(m_promptLocked.activeSelf)
                {
                    m_promptLocked.SetActive(false);
                }

                if (m_promptPlay.activeSelf)
                {
                    m_promptPlay.SetActive(false);
                }
            }
			 
            // The header marks the selected state the same way as m_imageSelected below.
            m_imageHeader._SetActive(m_state == SelectionState.Highlighted || m_held);
            m_textTitle._SetActive(true);

            // The bottom panel takes over, so all footer texts and the description are hidden.
            if (m_useBottomPanel)
            {
                m_textBottom._SetActive(false);
                m_textBottomAlternative._SetActive(false);
                m_imageFooter._SetActive(false);
                m_textDescription._SetActive(false);
            }
            else
            {
                m_imageFooter._SetActive(true);
                // Event tiles show the event title (m_textBottomAlternative) in place of the
                // normal bottom text.
                m_textBottom._SetActive(m_lobbyId != Gameplay.ELobbyType.Event);
                m_textBottomAlternative._SetActive(m_lobbyId == Gameplay.ELobbyType.Event);

                if (m_lobbyId == Gameplay.ELobbyType.Event)
                {
                    // The event description appears only while the tile is held.
                    m_textDescription._SetActive(m_held);
                }
                else if (m_lobbyId == Gameplay.ELobbyType.Quick)
                {
                    // Quick tiles set their bottom text to this key on every refresh.
                    m_textBottom.text = "lng_play_quick_play_desc_private_solo";
                }
                else
                {
                    m_textDescription._SetActive(false);
                }                
            }
			
			// Event tiles use m_imageEvent and m_panelEvent in place of the foreground artwork.
			m_imageForeground._SetActive(m_lobbyId != Gameplay.ELobbyType.Event);

            if (m_imageForegroundEx1 != null)
            {
                m_imageForegroundEx1._SetActive(m_lobbyId != Gameplay.ELobbyType.Event);
            }

            if (m_imageForegroundEx2 != null)
            {
                m_imageForegroundEx2._SetActive(m_lobbyId != Gameplay.ELobbyType.Event);
            }

            if (m_imageForegroundEx3 != null)
            {
                m_imageForegroundEx3._SetActive(m_lobbyId != Gameplay.ELobbyType.Event);
            }

            // The event panel is hidden when the tile falls back to the bottom panel, for example
            // when the event is out of season.
            bool eventPanelActive = m_lobbyId == Gameplay.ELobbyType.Event && !m_useBottomPanel;
            if (m_panelEvent.activeSelf != eventPanelActive)
            {
                m_panelEvent.SetActive(eventPanelActive);
            }

            // Mode sub-buttons exist only for Quick and Ranked, and Random is hidden in both
            // branches. Whether they can be pressed is handled by ActivateMainButton and
            // DeactivateMainButton.
            if (m_lobbyId == Gameplay.ELobbyType.Quick || m_lobbyId == Gameplay.ELobbyType.Ranked)
            {
                m_buttonRandom._SetActive(false);
                m_buttonRace._SetActive(true);
                m_buttonElimination._SetActive(true);
                m_buttonBattle._SetActive(true);
            }
            else 
            {
                m_buttonRandom._SetActive(false);
                m_buttonRace._SetActive(false);
                m_buttonElimination._SetActive(false);
                m_buttonBattle._SetActive(false);
            }

            // Reward display for a normal Event tile. Already awarded shows the panel and tick
            // without a number. Not awarded with 3 boxes shows the panel and "3" without a tick.
            // Not awarded with 0 boxes hides the panel. showFull is true, so the tick follows
            // m_eventAwarded.
            if (m_lobbyId == Gameplay.ELobbyType.Event && !m_useBottomPanel)
            {
                m_lootboxTextValue._SetActive(!m_eventAwarded && m_eventAward > 0);

                bool lootBoxPanelActive = m_eventAwarded || m_eventAward > 0;
                if (m_lootboxPanel.activeSelf != lootBoxPanelActive)
                {
                    m_lootboxPanel.SetActive(lootBoxPanelActive);
                }
            
                bool lootBoxTickActive = m_eventAwarded == showFull;
                if (m_lootboxIconTick.activeSelf != lootBoxTickActive)
                {
                    m_lootboxIconTick.SetActive(lootBoxTickActive);
                }
            }
            else
            {
                m_lootboxTextValue._SetActive(false);
                if (m_lootboxPanel.activeSelf)
                {
                    m_lootboxPanel.SetActive(false);
                }

                if (m_lootboxIconTick.activeSelf)
                {
                    m_lootboxIconTick.SetActive(false);
                }
            }
            // With showFull true, these comparisons reduce to the flags themselves. The locked and
            // connection panels appear inside the bottom panel only for their own cause.
            bool bottomPanelImageActive = (m_useBottomPanel == showFull);
            m_bottomPanelImage._SetActive(bottomPanelImageActive);
            if (m_bottomPanel.activeSelf != bottomPanelImageActive)
            {
                m_bottomPanel.SetActive(bottomPanelImageActive);
            }

            bool lockedPanelActive = (m_useBottomPanel && m_isLocked == showFull);
            if (m_lockedPanel.activeSelf != lockedPanelActive)
            {
                m_lockedPanel.SetActive(lockedPanelActive);
            }


            bool connectionPanelActive = (m_useBottomPanel && m_isOffline == showFull);

            if (m_connectionPanel.activeSelf != connectionPanelActive)
            {
                m_connectionPanel.SetActive(connectionPanelActive);
            }


            // The message depends on the live server status: one text when not online, and another
            // when online but the tile was still marked offline.
            if (UiServer.Instance().ConnectionStatus.Status != OnlineStatus.StatusType.Online)
            {
                m_connectionText.SetTranslation(Engine.Localisation.GetTranslation("lng_no_server_connection"));
            }
            else
            {
                m_connectionText.SetTranslation(Engine.Localisation.GetTranslation("lng_error_network_not_signed_in_game_servers"));
            }

            // Shown on any online Ranked tile (as an end or next-season countdown) and on other
            // tiles that fell back to the bottom panel because they are out of season. It is
            // hidden whenever offline.
            bool seasonEndPanelActive = !m_isOffline && ((m_useBottomPanel && m_isOutOfSeason) || m_lobbyId == Gameplay.ELobbyType.Ranked);
            m_seasonEndTextDuration._SetActive(seasonEndPanelActive);
            m_seasonEndTextDescription._SetActive(seasonEndPanelActive);            
            if (m_seasonEndPanel.activeSelf != seasonEndPanelActive)
            {
                m_seasonEndPanel.SetActive(seasonEndPanelActive);
            }

            m_imageSelected._SetActive(m_state == SelectionState.Highlighted || m_held);
		}

        /// <summary>
        /// Holds the tile only when the advanced animator is in use. The press sound and the action
        /// at index id run in all cases, and then focus is handed to the sub-buttons.
        /// </summary>
        protected override void PerformAction(int id, Engine.UiGamePad input, Engine.CommonGamePad.CommonButtons button)
        {
            if (m_useAdvancedAnimator && m_animator != null)
            {            
                m_held = true;
                m_heldInput = input;
                m_heldButton = button;
                m_animator.SetBool(c_animSelectedProperty, true);
             
            }
            // Plays m_pressAudioOverride directly on every press that reaches this method.
            m_pressAudioOverride.Play();
            m_currentActions[id].PerformAction(m_ownerPage);
            DeactivateMainButton();
        }

        /// <summary>
        /// Quick and Ranked only: the tile itself becomes pressable again (unless the bottom panel
        /// disables it) and its sub-buttons are disabled. Unity object truth tests skip unassigned
        /// or destroyed buttons.
        /// </summary>
        private void ActivateMainButton()
        {
            if (m_lobbyId == Gameplay.ELobbyType.Quick || m_lobbyId == Gameplay.ELobbyType.Ranked)
            {
                interactable = !m_useBottomPanel;
                if(m_buttonRandom) {
                    m_buttonRandom.interactable = false;
                }
                if (m_buttonRace)
                {
                    m_buttonRace.interactable = false;
                }
                if (m_buttonBattle)
                {
                    m_buttonBattle.interactable = false;
                }
                if (m_buttonElimination)
                {
                    m_buttonElimination.interactable = false;
                }
            }
        }

        /// <summary>
        /// Opposite of ActivateMainButton: the tile stops taking input, its sub-buttons are enabled
        /// and focus moves to Battle. While held, input then goes through the non-interactable
        /// branch of _HandleInput.
        /// </summary>
        private void DeactivateMainButton()
        {
            if (m_lobbyId == Gameplay.ELobbyType.Quick || m_lobbyId == Gameplay.ELobbyType.Ranked)
            {
                interactable = false;
                if (m_buttonRandom)
                {
                    m_buttonRandom.interactable = true;
                }
                if ( m_buttonRace)
                {
                    m_buttonRace.interactable = true;
                }
                if (m_buttonBattle)
                {
                    m_buttonBattle.interactable = true;
                }
                if (m_buttonElimination)
                {
                    m_buttonElimination.interactable = true;
                }

                if (m_buttonBattle)
                {
                    m_ownerPage.SetSelected(m_buttonBattle, true);
                }
            }
        }

        /// <summary>
        /// After the base transition, the highlight animator flag is forced on while the tile is
        /// held, so a held tile keeps its highlighted look after focus moves to a sub-button.
        /// </summary>
        protected override void StateTrigger(SelectionState state, bool instant)
        {
            bool showFull = true;
            base.StateTrigger(state, instant);

            if(transition == Transition.Animation && m_animator != null)
            {
                if (HasEnabledState())
                {
                    m_animator.SetBool(c_animEnabledProperty, !(state == SelectionState.Disabled));
                }

                if (HasHighlightState())
                {
                    bool highlightedOrHeld = (state == SelectionState.Highlighted) || (m_held == showFull);
                    m_animator.SetBool(c_animHighlightProperty, highlightedOrHeld);
                }
            }
        }

        /// <summary>
        /// Refreshes countdown texts without rerunning Set; it does nothing while offline or
        /// locked. m_useBottomPanel is not recomputed here, so changes to m_isOutOfSeason reach the
        /// bottom-panel layout only after the next Set.
        /// </summary>
        public void updateEvent()
        {

            if(!m_isOffline && !m_isLocked)
            {
                if (m_lobbyId == Gameplay.ELobbyType.Event)
                {
                    // For Event tiles this only sets out-of-season and the next-start countdown;
                    // it never clears the flag.
                    if (!UiServer.Instance().IsEventActive())
                    {
                        m_isOutOfSeason = true;

                        DateTime nextEventStart = UiServer.Instance().GetNextEventStart();
                        string timestamp = string.Empty;
                        m_timeFormatter.CalculateTimeDifferenceAccuracyHours(nextEventStart, out timestamp);
                        m_seasonEndTextDuration.SetTranslation(timestamp);
                        m_seasonEndTextDescription.text = "lng_special_event_next_in";

                    }
                }
                else if (m_lobbyId == Gameplay.ELobbyType.Ranked)
                {                    
                    // Ranked counts down to the season end while the server reports the season
                    // active and the end is still ahead of UTC now. Otherwise it counts down to
                    // the end of the inactive period, the next season's start.
                    string locString = null;

                    UiServer uiServer = UiServer.Instance();
                    DateTime timestampToFormat = uiServer.GetActiveSeasonEnd();
                    DateTime now = Engine.UiCommon.TimeFormatter.ForceGetUTCTime();                                        
                    if (uiServer.IsSeasonActive() && now < timestampToFormat)
                    {
                        m_isOutOfSeason = false;
                        locString = "lng_ranked_ends_in";
                    }
                    else
                    {
                        m_isOutOfSeason = true;
                        locString = "lng_ranked_next_in_short";

                        timestampToFormat = UiServer.Instance().GetInactiveSeasonEnd();
                    }


                    string timestamp = string.Empty;
                    // Passed as true for both Ranked cases, active and inactive.
                    bool forceFullDayWhenOutOfSeason = true;
                    m_timeFormatter.CalculateTimeDifferenceAccuracyHours(timestampToFormat, out timestamp, forceFullDayWhenOutOfSeason);
                    m_seasonEndTextDuration.SetTranslation(timestamp);
                    m_seasonEndTextDescription.text = locString;

                    // The strips show which of the two states applies; either may be absent.
                    if (m_seasonActiveStrip != null)
                    {
                        m_seasonActiveStrip._SetActive(!m_isOutOfSeason);
                    }

                    if (m_seasonInactiveStrip != null)
                    {
                        m_seasonInactiveStrip._SetActive(m_isOutOfSeason);
                    }
                }
            }
        }

        /// <summary>
        /// Recomputes all tile state from scratch. The flags are reset first so values from an
        /// earlier call cannot carry over. It requires a local lead persona with progression data.
        /// </summary>
        public void Set()
        {
            m_isOffline = false;
            m_isLocked = false;
            m_isOutOfSeason = false;
            m_useBottomPanel = false;

            var persona = Player.PersonaManager.Instance().LocalLeadPersona;
            var playerProgression = persona.GetDAO<Player.DAOPlayerProgression>();
            if (m_lobbyId == Gameplay.ELobbyType.Ranked)
            {
                var playerLevel = playerProgression.Level;
                var prestige = playerProgression.Prestige;
                // Ranked is locked only for players who have never prestiged and are below the
                // unlock level. For example, prestige 0 at level 9 with unlock level 10 is locked;
                // prestige 1 at level 1 is not.
                m_isLocked= (prestige == 0)
                    && (playerLevel < Engine.GameAssetSystem.GetAsset<Gameplay.Progression.ProgressionProperties>().RankedPlayUnlockLevel);
            }


            // Local tiles never go offline, and a locked tile skips the online check so it shows
            // the locked panel and not the connection one.
            if (m_lobbyId != Gameplay.ELobbyType.Local && !m_isLocked)
            {
                m_isOffline = !UiServer.Instance().IsOnline();
            }

            if (!m_isOffline && !m_isLocked && m_lobbyId == Gameplay.ELobbyType.Event)
            {
                // Reset before recomputing, so a previous event's Elimination limit or missing
                // image does not linger.
                m_eventGroupLimited = false;
                m_eventImageMissing = false;
                if (!UiServer.Instance().IsEventActive())
                {
                    m_isOutOfSeason = true;

                    DateTime nextEventStart = UiServer.Instance().GetNextEventStart();
                    string timestamp = string.Empty;
                    m_timeFormatter.CalculateTimeDifferenceAccuracyHours(nextEventStart, out timestamp);
                    m_seasonEndTextDuration.SetTranslation(timestamp);
                    m_seasonEndTextDescription.text = "lng_special_event_next_in";

                }
                else
                {
                    Event eventData = UiServer.Instance().GetEventData();

                    ConfigurationResult configResult = UiServer.Instance().ConfigurationResult;

                    if (configResult != null)
                    {

                        GetPlaylistsResult playlists = configResult.Playlists;

                        // The event is group-limited if any playlist whose type equals the
                        // lowercased Event enum name lists the Elimination mode string among its
                        // game modes.
                        string gameModeString = Gameplay.GameMode.GetGameModeString(EGameMode.Elimination);

                        for (int i = 0; i < playlists.Playlists.Count; ++i)
                        {
                            Playlist playlist = playlists.Playlists[i];
                            if (playlist.Type == Gameplay.ELobbyType.Event.ToString().ToLower())
                            {
                                for (int j = 0; j < playlist.GameModes.Count; ++j)
                                {
                                    string gameMode = playlist.GameModes[j];
                                    if (gameMode == gameModeString)
                                    {
                                        m_eventGroupLimited = true;
                                    }
                                }                                
                            }
                        }
                    }
                    // If there is no event data, the image, texts and reward values are left as
                    // they were.
                    if (eventData != null)
                    {
                        // If an image URL exists but the sprite is not loaded yet, the image is
                        // hidden and flagged so UpdateSelected applies it later.
                        if (eventData.BackgroundImageURL != null)
                        {
                            Sprite eventImage = GameUiModule.Instance().SpecialEventSprite;
                            if (eventImage == null)
                            {
                                m_imageEvent._SetActive(false);
                                m_eventImageMissing = true;
                            }
                            else
                            {
                                m_imageEvent.sprite = eventImage;
                                m_imageEvent._SetActive(true);
                                m_eventImageMissing = false;
                            }
                        }

                        if (eventData.DescriptionLocString != null)
                        {
                            m_textDescription.SetTranslation(Engine.Localisation.GetTranslation(eventData.DescriptionLocString));
                        }

                        if (eventData.TitleLocString != null)
                        {
                            m_textBottomAlternative.SetTranslation(Engine.Localisation.GetTranslation(eventData.TitleLocString));
                        }

                        // The reward counts as received when the player's last rewarded event id
                        // matches this event. Otherwise only Boxes awards are summed, so Boxes 2
                        // and Boxes 1 plus one other award type give 3.
                        m_eventAwarded = playerProgression.LastRewardEventId == eventData.EventID;
                        m_eventAward = 0;
                        if (!m_eventAwarded)
                        {
                            if (eventData.PrizeCode != null)
                            {
                                int count = 0;
                                Gameplay.Progression.ProgressionSystem.AwardDescription[] descriptions = Gameplay.Progression.ProgressionSystem.Instance().GetAwardDescriptionFromPrizeCode(eventData.PrizeCode, Gameplay.Progression.ProgressionSystem.AwardReason.EventReward, out count);
                                for (int i = 0; i < count; ++i)
                                {
                                    Gameplay.Progression.ProgressionSystem.AwardDescription desc = descriptions[i];
                                    if (desc.m_type == Gameplay.Progression.ProgressionSystem.AwardType.Boxes)
                                    {
                                        m_eventAward += desc.m_amount;
                                    }
                                }
                            }
                            // The box count is set even when it is 0; UpdateSelected then hides
                            // both the number and the panel.
                            m_lootboxTextValue.SetTranslation(m_eventAward.ToString());
                        }
                    }
                }
            }

            // The tile switches to the disabled bottom-panel look when offline, when locked, or
            // when an Event is out of season. An out-of-season Ranked tile keeps its normal look.
            m_useBottomPanel = (m_isOffline || m_isLocked || (m_isOutOfSeason && m_lobbyId == Gameplay.ELobbyType.Event));
            interactable = !m_useBottomPanel;
        }

    }
}
