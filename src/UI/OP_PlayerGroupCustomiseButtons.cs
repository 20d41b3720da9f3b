/*
 * Context menu overlay offering player actions (view profile, kick, make leader, leave group) for
 * one lobby member. A caller sets the target with SetMenuData and the layout with SetLayout, then
 * opens the page; Open shows only the chosen layout and selects its first button. OnButtonPressed
 * maps the selected button to an action and then closes the page, and Close clears the target id.
 * GameUpdate closes the page whenever the target is no longer found in the frontend lobby or the
 * current layout entry is null. A kick goes through a confirmation popup whose callback reads the
 * static m_kickId.
 */
namespace UI
{
    using Engine;
    using Engine.UI;
    using Engine.UiCommon;
    using Player;
    using System;
    using UnityEngine;

    public class OP_PlayerGroupCustomiseButtons : OverlayPage
    {
        public static readonly int c_pageId = HashUtils.HashString("OP_PlayerGroupCustomiseButtons");
        /// <summary>
        /// Target of the menu. Close sets it to null, so SetMenuData must be called before every
        /// Open or GameUpdate closes the page on its first update.
        /// </summary>
        private Player.PlatformID m_platformId;
        /// <summary>
        /// Static copy of the target kept for the kick popup, because the page closes and clears
        /// m_platformId before the popup's kick button can run OnKickPersona.
        /// </summary>
        private static Player.PlatformID m_kickId = null;
        [ShowInUiEditor]
        public PlayerContextMenuLayout m_menuLayouts = new PlayerContextMenuLayout();
        private ELayout m_layout = ELayout.ePostRace;

        public override int GetPageId()
        {
            return c_pageId;
        }

        [UiActionable]
        public void OnButtonPressed()
        {
            // When GetButtonOption returns false, no action runs and the page only closes.
            PlayerInfoContextMenu.EOptions options = PlayerInfoContextMenu.EOptions.Kick;
            int layout = (int) this.m_layout;
            if (this.m_menuLayouts[layout].GetButtonOption(base.m_currentSelected, out options))
            {
                switch (options)
                {
                    case PlayerInfoContextMenu.EOptions.ViewProfile:
                        this.OnViewProfile();
                        break;

                    case PlayerInfoContextMenu.EOptions.ChangeProfile:
                        this.OnChangeProfile();
                        break;

                    case PlayerInfoContextMenu.EOptions.Kick:
                    {
                        // Copied before Close below runs. The confirmation's kick button calls
                        // OnKickPersona and its cancel button only dismisses the popup.
                        m_kickId = this.m_platformId;
                        PopupData error = PopupSystem.GetError(10, EErrorId.GroupManagementKickPlayer);
                        error.SetFlags(0x23);
                        error.SetButton(0, "lng_kick", UiInput.EInputType.A, new SimpleCallback(this.OnKickPersona));
                        error.SetButton(1, "lng_cancel", UiInput.EInputType.B, new SimpleCallback(PopupSystem.OnSimpleCancel));
                        PopupSystem.Trigger(error, null);
                        break;
                    }
                    case PlayerInfoContextMenu.EOptions.MakeLeader:
                        this.OnMakeLeader();
                        break;

                    case PlayerInfoContextMenu.EOptions.LeaveGroup:
                        this.OnLeaveGroup();
                        break;
                }
            }
            this.Close(this, false);
        }

        public void OnChangeProfile()
        {
        }

        [UiActionable]
        public void OnBackPressed()
        {
            this.Close(this, false);
        }

        public void OnKickPersona()
        {
            bool kicked = false;
            PersonaManager manager = PersonaManager.Instance();
            FrontendLobbyGroup frontendLobby = manager.FrontendLobby;
            // The kick goes ahead only if the lobby is active and the member is still in it when
            // the user confirms; otherwise a failed-kick popup follows.
            if (((frontendLobby != null) && frontendLobby.IsActive) && (((m_kickId != null) && (frontendLobby.GetLobbyMemberInFE(m_kickId) != null))))
            {
                frontendLobby.KickPersona(m_kickId);
                kicked = true;
            }
            // Removes the confirmation popup before any failure popup is triggered.
            PopupSystem.Instance().Remove(null);
            if (!kicked)
            {
                PopupData error = PopupSystem.GetError(10, EErrorId.GroupManagementFailedKick);
                error.Flags = 0x23;
                error.SetButton(0, "lng_ok", UiInput.EInputType.A, new SimpleCallback(PopupSystem.OnSimpleCancel));
                PopupSystem.Trigger(error, null);
            }
            // Cleared on both paths, so the next kick starts from a fresh copy.
            m_kickId = null;
        }

        public void OnLeaveGroup()
        {
            PersonaManager manager = PersonaManager.Instance();
            FrontendLobbyGroup frontendLobby = manager.FrontendLobby;
            if ((frontendLobby != null) && frontendLobby.IsActive)
            {
                frontendLobby.HasLeft = true;
                frontendLobby.LeaveGroup();
            }
        }

        public void OnMakeLeader()
        {
            PersonaManager manager = PersonaManager.Instance();
            FrontendLobbyGroup frontendLobby = manager.FrontendLobby;
            if ((frontendLobby != null) && frontendLobby.IsActive)
            {
                frontendLobby.ChangeLeader(this.m_platformId);
            }
        }

        public void OnViewProfile()
        {
            PersonaManager manager = PersonaManager.Instance();
            FrontendLobbyGroup frontendLobby = manager.FrontendLobby;
            if ((frontendLobby != null) && frontendLobby.IsActive)
            {
                frontendLobby.ViewProfile(this.m_platformId);
            }
        }

        public override void Open(UiPage originatorPage)
        {
            base.Open(originatorPage);
            int layout = (int) this.m_layout;
            int count = this.m_menuLayouts.Count;
            for (int i = 0; i < count; i++)
            {
                // Only the entry whose index equals m_layout is shown: index 0 for ePersistent and
                // index 1 for ePostRace.
                bool active = i == layout;
                if (this.m_menuLayouts[i] != null)
                {
                    this.m_menuLayouts[i]._SetActive(active);
                }
            }
            if (this.m_menuLayouts[layout] != null)
            {
                // The active layout is initialised with this page, then its first button takes
                // selection and the page takes focus. With a null entry, the page opens unfocused.
                this.m_menuLayouts[layout].Initialise(this);
                base.SetSelected(this.m_menuLayouts[layout].GetFirstSelected(), false);
                base.Focus = true;
            }
        }

        public override void Close(UiPage causativePage, bool force = false)
        {
            base.Focus = false;
            this.m_platformId = null;
            int layout = (int) this.m_layout;
            // The current layout entry may be null. Open and GameUpdate null-check it, and so does
            // this line.
            if (this.m_menuLayouts[layout] != null)
            {
                this.m_menuLayouts[layout].Shutdown();
            }
            base.Close(causativePage, force);
        }

        public override void GameUpdate(UiTimeDelta timeDelta)
        {
            // On each update while on, the menu closes itself if no target is set, if the target
            // member has left the lobby, or if the current layout entry is null.
            if (base.m_state == UiPage.EState.eState_On)
            {
                Persona lobbyMemberInFE = null;
                if (this.m_platformId != null)
                {
                    FrontendLobbyGroup frontendLobby = PersonaManager.Instance().FrontendLobby;
                    if (frontendLobby != null)
                    {
                        lobbyMemberInFE = frontendLobby.GetLobbyMemberInFE(this.m_platformId);
                    }
                }
                if ((lobbyMemberInFE == null) || (this.m_menuLayouts[(int) this.m_layout] == null))
                {
                    this.Close(this, false);
                }
            }
            base.GameUpdate(timeDelta);
        }

        public void SetLayout(ELayout layout)
        {
            this.m_layout = layout;
        }

        /// <summary>
        /// Passes the same id and option list to every non-null layout, so the menu content is
        /// ready whichever layout SetLayout picks.
        /// </summary>
        public void SetMenuData(Player.PlatformID platformId, PlayerInfoContextMenu.EOptions[] options)
        {
            this.m_platformId = platformId;
            int count = this.m_menuLayouts.Count;
            for (int i = 0; i < count; i++)
            {
                PlayerInfoContextMenu menu = this.m_menuLayouts[i];
                if (menu != null)
                {
                    menu.SetMenuData(platformId, options);
                }
            }
        }

        [Serializable]
        public class PlayerContextMenuLayout : EnumeratedProperties<OP_PlayerGroupCustomiseButtons.ELayout, PlayerInfoContextMenu>
        {
            /// <summary>
            /// Returns null for every index. Open, Close, GameUpdate and SetMenuData all check
            /// entries for null.
            /// </summary>
            protected override PlayerInfoContextMenu CreateInstance(int enumIndex)
            {
                return null;
            }
        }

        /// <summary>
        /// Values double as indexes into m_menuLayouts through int casts.
        /// </summary>
        public enum ELayout
        {
            ePersistent,
            ePostRace
        }
    }
}
