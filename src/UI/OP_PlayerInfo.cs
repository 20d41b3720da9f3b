/*
 * Overlay page for the local player's group that switches between an info view and a member
 * editing view tracked by m_viewingMembers. The context button toggles editing, or opens the lobby
 * invite prompt when editing with the prompt enabled. Selecting a member button opens the
 * OP_PlayerGroupCustomiseButtons menu, with options that depend on who leads the lobby. GameUpdate
 * pushes the prompt and editing state to an animator only when they change, and derives a tooltip
 * state whose sound plays on each change. Open builds a tooltip sound event for each ETooltipState
 * value with a valid description, and Close unlinks them, so they exist only while the page is
 * open.
 */
namespace UI
{
    using Engine;
    using Engine.Audio;
    using Engine.UI;
    using Engine.UiCommon;
    using Player;
    using System;
    using UnityEngine;

    public class OP_PlayerInfo : OverlayPage
    {
        public static readonly int c_pageId = HashUtils.HashString("OP_PlayerInfo");
        [ShowInUiEditor]
        public UiButtonArray m_orderedButtons = new UiButtonArray(6);
        [ShowInUiEditor]
        public PlayerInfoFrontendGroup m_playerInfoGroup;
        [ShowInUiEditor]
        public PlayerInfoGroupEditable m_playerEditableGroup;
        [ShowInUiEditor]
        public float m_editAnimOffset = 0.5f;
        [ShowInUiEditor]
        public Animator m_stateAnimator;
        [ShowInUiEditor]
        public GameObject m_background;
        [ShowInUiEditor]
        public SoundEventDescription m_playerAddedAudioEvent;
        [ShowInUiEditor]
        public SoundEventDescription m_playerRemovedAudioEvent;
        /// <summary>
        /// True while the member editing view is shown. It is changed only through ToggleEditable
        /// and CloseEditable, which also update both groups.
        /// </summary>
        private bool m_viewingMembers;
        /// <summary>
        /// Set by OnContextButtonPressed and consumed by GameUpdate, which fires the Pressed
        /// animator trigger once the animator is initialised.
        /// </summary>
        private bool m_pressedTriggerQueued;
        private ETooltipState m_tooltipState;
        [ShowInUiEditor]
        public ETooltipStateEnumeratedSoundEventDescription m_tooltipSoundEventDescriptions = new ETooltipStateEnumeratedSoundEventDescription();
        /// <summary>
        /// Indexed by ETooltipState; an entry stays null where its description is not valid. The
        /// array itself is null between Close and the next Open.
        /// </summary>
        private SoundEvent[] m_tooltipSoundEvents;
        private AnimationParamteres m_animParameters = new AnimationParamteres();

        public override int GetPageId()
        {
            return c_pageId;
        }

        public override void Open(UiPage originatorPage)
        {
            base.Open(originatorPage);
            if (this.m_playerInfoGroup != null)
            {
                this.m_playerEditableGroup.Initialise(this, this.m_editAnimOffset);
            }
            if ((this.m_background != null) && this.m_background.activeSelf)
            {
                this.m_background.SetActive(false);
            }
            // Resetting the caches makes GameUpdate compare the current prompt and editing state
            // against false on the first update after opening.
            this.m_animParameters.m_cachedEnabled = false;
            this.m_animParameters.m_cachedEditingGroup = false;
            // One slot per enum value, three here, so SetTooltipState can index by the state cast
            // to int.
            int length = EnumUtils.Count<ETooltipState>();
            this.m_tooltipSoundEvents = new SoundEvent[length];
            for (int i = 0; i < length; i++)
            {
                if (this.m_tooltipSoundEventDescriptions[i].IsValid())
                {
                    this.m_tooltipSoundEvents[i] = UiAudio.CreateUISoundEvent(this.m_tooltipSoundEventDescriptions[i]);
                }
            }
            if (this.m_playerInfoGroup != null)
            {
                this.m_playerInfoGroup.InitialiseSoundEvents(this.m_playerAddedAudioEvent, this.m_playerRemovedAudioEvent);
            }
        }

        public override void Close(UiPage causativePage, bool force = false)
        {
            // Unlink is called on every event created in Open before the array is dropped.
            int length = EnumUtils.Count<ETooltipState>();
            for (int i = 0; i < length; i++)
            {
                if (this.m_tooltipSoundEvents[i] != null)
                {
                    this.m_tooltipSoundEvents[i].Unlink();
                    this.m_tooltipSoundEvents[i] = null;
                }
            }
            this.m_tooltipSoundEvents = null;
            base.Close(causativePage, force);
        }

        public override void GameHandleInput(Persona persona)
        {
            if (base.State == UiPage.EState.eState_On)
            {
                // While editing members, the base page handles input. Otherwise only the Y button
                // is read, and only when action slot 3 is set.
                if (this.m_viewingMembers)
                {
                    base.GameHandleInput(persona);
                }
                else if (persona != null)
                {
                    UiGamePad uiGamePad = persona.InputCollector.UiGamePad;
                    if ((base.m_currentActions[3] != null) && uiGamePad._GetButtonPressed(CommonGamePad.CommonButtons.BUTTON_Y))
                    {
                        // When offline, the action is replaced by a popup. Its connect button
                        // starts sign-in through PopupAction_OnGroupSelectConnect, and its cancel
                        // button only dismisses it.
                        if (!UiServer.Instance().IsOnline())
                        {
                            PopupData error = PopupSystem.GetError(10, EErrorId.UnableToAccessGroup);
                            error.SetFlags(0x21);
                            error.SetButton(0, "lng_cancel", UiInput.EInputType.B, new SimpleCallback(PopupSystem.OnSimpleCancel));
                            error.SetButton(1, "lng_connect", UiInput.EInputType.A, new SimpleCallback(this.PopupAction_OnGroupSelectConnect));
                            PopupSystem.Trigger(error, null);
                        }
                        else
                        {
                            base.m_currentActions[3].PerformAction(this);
                        }
                    }
                }
            }
        }

        public override void GameUpdate(UiTimeDelta timeDelta)
        {
            base.GameUpdate(timeDelta);
            if (base.m_state != UiPage.EState.eState_Off)
            {
                // The background is shown only while this page has focus, and SetActive is called
                // only when the two differ.
                if ((this.m_background != null) && (this.m_background.activeSelf != base.Focus))
                {
                    this.m_background.SetActive(base.Focus);
                }
                if ((this.m_stateAnimator != null) && this.m_stateAnimator.isInitialized)
                {
                    bool promptEnabled = this.m_playerInfoGroup.PromptEnabled;
                    bool viewingMembers = this.m_viewingMembers;
                    // Animator bools are written only when they differ from the cached values, so
                    // an unchanged state costs no SetBool call.
                    if (promptEnabled != this.m_animParameters.m_cachedEnabled)
                    {
                        this.m_stateAnimator.SetBool(this.m_animParameters.c_promptEnabled, promptEnabled);
                        this.m_animParameters.m_cachedEnabled = promptEnabled;
                    }
                    if (viewingMembers != this.m_animParameters.m_cachedEditingGroup)
                    {
                        this.m_stateAnimator.SetBool(this.m_animParameters.c_editingMembers, viewingMembers);
                        this.m_animParameters.m_cachedEditingGroup = viewingMembers;
                    }
                    // The trigger waits here until the animator is initialised, then fires once
                    // and the flag clears.
                    if (this.m_pressedTriggerQueued)
                    {
                        this.m_stateAnimator.SetTrigger(this.m_animParameters.c_buttonPressed);
                        this.m_pressedTriggerQueued = false;
                    }
                    // The tooltip state is derived on every update: Disabled when the prompt is
                    // off, Add while editing members, and Edit otherwise. Example: with the prompt
                    // on while viewing members, the result is Add; if m_tooltipState was Edit,
                    // SetTooltipState plays the Add sound once.
                    ETooltipState edit = this.m_tooltipState;
                    if (!promptEnabled)
                    {
                        edit = ETooltipState.Disabled;
                    }
                    else if (viewingMembers)
                    {
                        edit = ETooltipState.Add;
                    }
                    else
                    {
                        edit = ETooltipState.Edit;
                    }
                    if (this.m_tooltipState != edit)
                    {
                        this.SetTooltipState(edit);
                    }
                }
            }
        }

        public void PopupAction_OnGroupSelectConnect()
        {
            // Removes the offline popup before sign-in is started.
            PopupSystem.Instance().Remove(null);
            UiServer.Instance().TriggerSignInWithCheck(null);
        }

        [UiActionable]
        public void OnBack()
        {
            // Back only leaves the editing view; in the info view it does nothing.
            if (this.m_viewingMembers)
            {
                this.ToggleEditable();
            }
        }

        [UiActionable]
        public void OnContextButtonPressed()
        {
            if ((base.State == UiPage.EState.eState_On) && (this.m_playerInfoGroup != null))
            {
                this.m_pressedTriggerQueued = true;
                // While editing with the prompt enabled, the press opens the lobby invite prompt
                // and stays in the editing view. In every other case it switches view.
                if (this.m_viewingMembers && this.m_playerInfoGroup.PromptEnabled)
                {
                    PersonaManager manager = PersonaManager.Instance();
                    FrontendLobbyGroup frontendLobby = manager.FrontendLobby;
                    if ((frontendLobby != null) && frontendLobby.IsActive)
                    {
                        frontendLobby.OpenInvitePrompt();
                    }
                }
                else
                {
                    this.ToggleEditable();
                }
            }
        }

        [UiActionable]
        public void OnPersonaSelected()
        {
            // Finds the index of the selected button. selectedIndex ends up equal to length when nothing
            // matches, and no menu opens in that case.
            int selectedIndex = 0;
            int length = this.m_orderedButtons.Length;
            while (selectedIndex < length)
            {
                if ((this.m_orderedButtons[selectedIndex] != null) && (base.CurrentSelectable == this.m_orderedButtons[selectedIndex]))
                {
                    break;
                }
                selectedIndex++;
            }
            // Slot 0 gets the local player's menu. Example: selecting the button at index 3 opens
            // the member menu for the id at index 3.
            if (selectedIndex == 0)
            {
                this.OpenLocalPersonaContextMenu();
            }
            else if (selectedIndex < length)
            {
                this.OpenContextMenu(selectedIndex);
            }
        }

        private void OpenContextMenu(int index)
        {
            OverlaySystem system = OverlaySystem.Instance();
            OP_PlayerGroupCustomiseButtons overlay = system.GetPageById(OP_PlayerGroupCustomiseButtons.c_pageId) as OP_PlayerGroupCustomiseButtons;
            if (overlay != null)
            {
                bool isLobbyLeader = false;
                PersonaManager manager = PersonaManager.Instance();
                Persona localLeadPersona = manager.LocalLeadPersona;
                if (localLeadPersona != null)
                {
                    // Only the lobby leader gets Kick and MakeLeader. Anyone else, including when
                    // there is no local lead persona, sees ViewProfile only.
                    isLobbyLeader = manager.FrontendLobby.IsLobbyLeader(localLeadPersona.PlatformID);
                }
                PlayerInfoContextMenu.EOptions[] options = null;
                if (isLobbyLeader)
                {
                    options = new PlayerInfoContextMenu.EOptions[] { PlayerInfoContextMenu.EOptions.ViewProfile, PlayerInfoContextMenu.EOptions.Kick, PlayerInfoContextMenu.EOptions.MakeLeader };
                }
                else
                {
                    options = new PlayerInfoContextMenu.EOptions[] { PlayerInfoContextMenu.EOptions.ViewProfile };
                }
                Player.PlatformID platformId = this.m_playerEditableGroup.GetPlatformId(index);
                // Order matters: the target and layout must be set before Open, because Open
                // activates the layout from m_layout and GameUpdate closes a menu with no target.
                overlay.SetMenuData(platformId, options);
                overlay.SetLayout(OP_PlayerGroupCustomiseButtons.ELayout.ePersistent);
                system.Open(overlay.GetPageId(), this);
            }
        }

        private void OpenLocalPersonaContextMenu()
        {
            OverlaySystem system = OverlaySystem.Instance();
            OP_PlayerGroupCustomiseButtons overlay = system.GetPageById(OP_PlayerGroupCustomiseButtons.c_pageId) as OP_PlayerGroupCustomiseButtons;
            if (overlay != null)
            {
                // The local player's own menu offers ViewProfile and LeaveGroup, always for slot
                // 0.
                PlayerInfoContextMenu.EOptions[] options = new PlayerInfoContextMenu.EOptions[] { PlayerInfoContextMenu.EOptions.ViewProfile, PlayerInfoContextMenu.EOptions.LeaveGroup };
                Player.PlatformID platformId = this.m_playerEditableGroup.GetPlatformId(0);
                overlay.SetMenuData(platformId, options);
                overlay.SetLayout(OP_PlayerGroupCustomiseButtons.ELayout.ePersistent);
                system.Open(overlay.GetPageId(), this);
            }
        }

        public void SetTooltipState(ETooltipState state)
        {
            this.m_tooltipState = state;
            // The state is stored even when no sound exists for it.
            if (this.m_tooltipSoundEvents[(int) state] != null)
            {
                this.m_tooltipSoundEvents[(int) state].Play();
            }
        }

        public void ToggleEditable()
        {
            // Both groups receive the new value, so their modify mode matches the page.
            this.m_viewingMembers = !this.m_viewingMembers;
            this.m_playerInfoGroup.SetModifyingGroup(this.m_viewingMembers);
            this.m_playerEditableGroup.SetModifyingGroup(this.m_viewingMembers);
        }

        public void CloseEditable()
        {
            // Unlike ToggleEditable, this only moves to the info view, and does nothing if the
            // page is already there.
            if (this.m_viewingMembers)
            {
                this.m_viewingMembers = false;
                this.m_playerInfoGroup.SetModifyingGroup(this.m_viewingMembers);
                this.m_playerEditableGroup.SetModifyingGroup(this.m_viewingMembers);
            }
        }

        private void ViewProfile(int index)
        {
            Player.PlatformID platformId = this.m_playerEditableGroup.GetPlatformId(index);
            // A null id from the editable group skips the profile request.
            if (platformId != null)
            {
                PersonaManager manager = PersonaManager.Instance();
                FrontendLobbyGroup frontendLobby = manager.FrontendLobby;
                frontendLobby.ViewProfile(platformId);
            }
        }

        [Serializable]
        public class ETooltipStateEnumeratedSoundEventDescription : EnumeratedProperties<OP_PlayerInfo.ETooltipState, SoundEventDescription>
        {
        }

        public enum ETooltipState
        {
            Edit,
            Add,
            Disabled
        }

        /// <summary>
        /// Animator parameter hashes, plus the last values sent, which GameUpdate compares against.
        /// </summary>
        private class AnimationParamteres
        {
            public readonly int c_promptEnabled = HashUtils.HashString("PromptEnabled");
            public readonly int c_editingMembers = HashUtils.HashString("EditingMembers");
            public readonly int c_buttonPressed = HashUtils.HashString("Pressed");
            public bool m_cachedEnabled;
            public bool m_cachedEditingGroup;
        }
    }
}
