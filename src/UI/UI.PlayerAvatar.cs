/*
 * Shows one lobby member's avatar picture, plus an optional leader crown, for whichever player it
 * has been pointed at. Each frame _Update looks the member up by platform id in either the
 * frontend lobby or the game session lobby, as GetUseFrontendLobby decides, and calls the virtual
 * Set to fill in the picture and crown. The widget is shown or hidden by scaling its root between
 * one and zero rather than deactivating it. Awake starts both the root and the crown at zero
 * scale, and the m_was flags remember the last applied state so scales are written only when it
 * flips. The prestige subclass extends Set, and the array types hold fixed-size lists of these
 * widgets for inspector setup.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

using Engine;
using Engine.UI;

namespace UI
{
    public class PlayerAvatar : UiControl
    {
        [ShowInUiEditor]
        public RectTransform m_rootTransform;
        [ShowInUiEditor]
        public RawImage m_avatarImage;
        [ShowInUiEditor]
        public RectTransform m_leaderCrownTransform;

        // Should we display the crown?
        [ShowInUiEditor]
        public bool m_displayCrown;

        protected bool m_active;
        protected Player.PlatformID m_platformId;
        /// <summary>
        /// Last visibility applied to m_rootTransform. It matches the zero scale Awake sets, so the
        /// first frame that finds a persona scales the root up.
        /// </summary>
        protected bool m_wasActive = false;
        protected bool m_wasCrownActive = false;
        /// <summary>
        /// Used for the game session lookup only when no platform id is set. It starts at the
        /// invalid network instance id, which keeps that lookup from running.
        /// </summary>
        private uint m_personaId = UnityEngine.Networking.NetworkInstanceId.Invalid.Value;

        /// <summary>
        /// While m_overrideLobby is set, m_useFrontendLobby picks the lobby instead of the global
        /// frontend state.
        /// </summary>
        protected bool m_overrideLobby = false;
        protected bool m_useFrontendLobby = false;

        public Player.PlatformID PlatformId
        {
            get { return m_platformId; }
        }

        public void SetPlatformId(Player.PlatformID platformId)
        {
            m_platformId = platformId;
        }

        public void SetDebug(bool value)
        {
        }

        /// <summary>
        /// Called with no arguments, this clears the override so the game state decides again.
        /// </summary>
        public void SetLobby(bool active = false, bool useFrontend = false)
        {
            m_overrideLobby = active;
            m_useFrontendLobby = useFrontend;
        }

        /// <summary>
        /// Returns the forced choice when overridden; otherwise follows whether the game is
        /// currently in the frontend.
        /// </summary>
        public bool GetUseFrontendLobby()
        {
            if (m_overrideLobby)
                return m_useFrontendLobby;

            return Engine.GameStateManager.Instance().InFrontend;
        }

        public override void Awake()
        {
            base.Awake();

            if (m_rootTransform != null)
            {
                m_wasActive = false;
                m_rootTransform.localScale = Vector3.zero;
            }

            if (m_leaderCrownTransform != null)
            {
                m_wasCrownActive = false;
                m_leaderCrownTransform.localScale = Vector3.zero;
            }
        }

        public override void _Update()
        {
            base._Update();

            Player.PersonaManager man = Player.PersonaManager.Instance();
            Player.Persona persona = null;
            if (man != null)
            {
                // The frontend lookup uses only the platform id; with none set, persona stays null
                // and the widget hides.
                if (GetUseFrontendLobby())
                {
                    Player.FrontendLobbyGroup feLobby = man.FrontendLobby;
                    if (m_platformId != null)
                    {
                        persona = feLobby.GetLobbyMemberInFE(m_platformId);
                    }
                }
                else
                {
                    Player.GameLobbyGroup gameLobby = man.GameLobby;
                    if (m_platformId != null)
                    {
                        persona = gameLobby.GetLobbyMemberInGameSession(m_platformId, Player.GameLobbyGroup.GameSessionMemberList.AutoSelectList);
                    }
                    else if(m_personaId != UnityEngine.Networking.NetworkInstanceId.Invalid.Value)
                    {
                        persona = gameLobby.GetLobbyMemberInGameSession(m_personaId);
                    }
                }
            }

            // A missing persona or PersonaManager counts as inactive, so the avatar is hidden by
            // zero scale.
            bool active = false;
            if (persona != null)
            {
                active = true;
                // Set runs on every frame that finds the persona, so the texture and crown follow
                // lobby changes.
                this.Set(persona);
            }

            // Scale is written only when visibility flips.
            if (m_wasActive != active)
            {
                m_wasActive = active;
                Vector3 newScale = active ? Vector3.one : Vector3.zero;
                
                m_rootTransform.localScale = newScale;
            }
        }

        /// <summary>
        /// Uses the lobby avatar texture only when it is larger than 8 pixels in both dimensions: a
        /// 9x9 image passes, but 8x8 or 64x8 does not. Otherwise, and when the persona has no lobby
        /// data or avatar, it uses the default persona avatar from the UI properties. Then it
        /// decides the crown.
        /// </summary>
        protected virtual void Set(Player.Persona persona)
        {
            Player.DAOLobby daoLobby = persona.GetDAO<Player.DAOLobby>();
            if (daoLobby != null && daoLobby.Avatar != null)
            {
                const int requiredWidth = 8;
                const int requiredHeight = 8;
                if (daoLobby.Avatar.width > requiredWidth && daoLobby.Avatar.height > requiredHeight)
                {
                    m_avatarImage.texture = daoLobby.Avatar;
                }
                else
                {
                    UiProperties uiProps = GameUiModule.Instance().UIProperties;
                    m_avatarImage.texture = uiProps.DefaultPersonaAvatar.texture;
                }
            }
            else
            {
                UiProperties uiProps = GameUiModule.Instance().UIProperties;
                m_avatarImage.texture = uiProps.DefaultPersonaAvatar.texture;
            }

            if (m_leaderCrownTransform != null)
            {
                // Outside the frontend lobby crownActive stays false, so a crown shown earlier is
                // scaled away.
                bool crownActive = false;
                if (this.GetUseFrontendLobby())
                {
                    if (m_displayCrown && !persona.IsNPC)
                    {
                        Player.FrontendLobbyGroup feLobby = Player.PersonaManager.Instance().FrontendLobby;
                        if (feLobby != null && feLobby.IsActive)
                        {
                            // The crown shows only for the lobby leader of a group with at least
                            // two members, so a solo player never gets one.
                            if (feLobby.IsLobbyLeader(persona.PlatformID) && feLobby.MemberCount > 1)
                            {
                                crownActive = true;
                            }
                        }
                    }
                }

                // m_wasCrownActive starts false with the crown at zero scale from Awake, so the
                // crown is scaled only on a change.
                if (m_wasCrownActive != crownActive)
                {
                    m_wasCrownActive = crownActive;
                    Vector3 newScale = crownActive ? Vector3.one : Vector3.zero;

                    m_leaderCrownTransform.localScale = newScale;
                }
            }
        }
    }

    /// <summary>
    /// Serializable fixed-size list of avatars, so a group can be assigned in the inspector. The
    /// size goes to ExtendedArray.
    /// </summary>
    [Serializable]
    public class PlayerAvatarArray : ExtendedArray<PlayerAvatar>
    {
        public PlayerAvatarArray(int size) : base(size)
        {

        }
    }

    public class PlayerAvatarWithPrestige : PlayerAvatar
    {
        [ShowInUiEditor]
        public Image m_prestigeBackground;
        [ShowInUiEditor]
        public Image m_prestigeForeground;

        /// <summary>
        /// Shared by every prestige avatar and loaded on first use. If the asset lookup returns
        /// null, it is tried again on the next Set.
        /// </summary>
        static PrestigeProperties s_properties = null;

        protected override void Set(Player.Persona persona)
        {
            base.Set(persona);

            if (s_properties == null)
            {
                s_properties = GameAssetSystem.GetAsset<PrestigeProperties>();
            }

            if (persona != null && s_properties != null)
            {
                Player.DAOPlayerProgression daoProgression = persona.GetDAO<Player.DAOPlayerProgression>();

                PrestigeElement prestige = null;
                if (daoProgression != null)
                {
                    // Prestige is cast to int to index the prestige table. When no element
                    // matches, prestige stays null and the foreground keeps its previous sprite.
                    s_properties.GetPrestigeElement((int)daoProgression.Prestige, out prestige);
                }
                if (prestige != null)
                {
                    m_prestigeForeground.sprite = prestige.PrestigeImage;
                }
            }
        }
    }

    [Serializable]
    public class PlayerAvatarWithPrestigeArray : ExtendedArray<PlayerAvatarWithPrestige>
    {
        public PlayerAvatarWithPrestigeArray(int size) : base(size)
        {

        }
    }
}
