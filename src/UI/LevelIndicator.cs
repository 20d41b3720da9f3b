/*
 * Shows a lobby member's level number, finding the member by platform ID or, in the game lobby
 * only, by persona network ID. Each _Update looks the persona up in the frontend or game lobby and
 * hides m_root when none is found. Otherwise Set writes the progression level minus the configured
 * offset. The lobby is taken from SetLobby's override when it is enabled, else from whether the
 * game is in the frontend. The text is rebuilt only when the level or the offset changes, reusing
 * one StringBuilder.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using Engine;
using Engine.UI;
using Player;

namespace UI
{
    public class LevelIndicator : UiControl
    {
        [ShowInUiEditor]
        public GameObject m_root;

        [ShowInUiEditor]
        public UiText m_levelText;

        private Player.PlatformID m_platformId;
        private int m_levelOffset;

        protected bool m_overrideLobby;
        protected bool m_useFrontendLobby;

        /// <summary>
        /// Starts at the invalid network ID, so the persona-ID lookup is skipped unless this
        /// changes. A platform ID takes precedence when both are set.
        /// </summary>
        private uint m_personaId = NetworkInstanceId.Invalid.Value;

        /// <summary>
        /// The -1 sentinels make the first Set with progression data always write the text.
        /// </summary>
        private int m_cachedLevel = -1;
        private int m_cachedOffset = -1;
        private StringBuilder m_stringBuilder = new StringBuilder(32);

        public void SetPlatformId(Player.PlatformID platformId)
        {
            m_platformId = platformId;
        }

        public void SetLobby(bool active = false, bool useFrontend = false)
        {
            m_overrideLobby = active;
            m_useFrontendLobby = useFrontend;
        }

        public bool GetUseFrontendLobby()
        {
            // useFrontend has effect only when the override is active; otherwise the lobby follows
            // GameStateManager's frontend flag.
            if (m_overrideLobby)
            {
                return m_useFrontendLobby;
            }
            
            return GameStateManager.Instance().InFrontend;
        }

        public override void Awake()
        {
            base.Awake();
        }

        public override void _Update()
        {
            base._Update();

            PersonaManager personaMgr = PersonaManager.Instance();
            Persona persona = null;

            //NB.  added null check because when we create an indicator, the LevelManager checks all the indicators with the same names
            if (personaMgr != null)
            {
                if (GetUseFrontendLobby())
                {
                    FrontendLobbyGroup lobbyGroup = personaMgr.FrontendLobby;

                    // The frontend lookup uses only the platform ID. Without one, the persona
                    // stays null and the root is hidden.
                    if (m_platformId != null)
                    {
                        persona = lobbyGroup.GetLobbyMemberInFE(m_platformId);
                    }
                }
                else
                {
                    GameLobbyGroup lobbyGroup = personaMgr.GameLobby;

                    if (m_platformId != null)
                    {
                        persona = lobbyGroup.GetLobbyMemberInGameSession(m_platformId);
                    }
                    else if (m_personaId != NetworkInstanceId.Invalid.Value)
                    {
                        persona = lobbyGroup.GetLobbyMemberInGameSession(m_personaId);
                    }
                }
            }

            bool active = false;

            if (persona != null)
            {
                active = true;
                Set(persona);
            }

            // The root is toggled only on change. When no persona is found, the last level text
            // stays in place but is hidden.
            if (m_root.activeSelf != active)
            {
                m_root.SetActive(active);
            }
        }

        protected virtual void Set(Persona persona)
        {
            bool endGameLobby = false;

            PersonaManager personaMgr = PersonaManager.Instance();

            // For the local lead persona on the victory page, PreviousLevel is shown instead of
            // Level.
            if (persona.PlatformID == personaMgr.LocalLeadPersona.PlatformID)
            {
                int currentPage = MenuSystem.Instance().GetCurrentPageId();            

                if (currentPage == MP_Victory.c_pageId)
                {
                    endGameLobby = true;
                }
            }

            DAOPlayerProgression progression = persona.GetDAO<DAOPlayerProgression>();

            if (progression != null)
            {
                int level = (int)(progression.Level);
            
                if (endGameLobby)
                {
                    level = progression.PreviousLevel;
                }

                if (m_cachedLevel != level || m_cachedOffset != m_levelOffset)
                {
                    m_cachedLevel = level;
                    m_cachedOffset = m_levelOffset;

                    // Example: level 12 with offset 2 writes "10". A later call with the same
                    // level and offset writes nothing.
                    m_stringBuilder.Length = 0;
                    m_stringBuilder.Append(m_cachedLevel - m_levelOffset);
                    m_levelText.text = m_stringBuilder.ToString();
                }
            }
        }

        public void SetLevelOffset(int offset)
        {
            m_levelOffset = offset;
        }

        public void SetDebug(bool d)
        {
        }
    }

    [Serializable]
    public class LevelIndicatorArray : ExtendedArray<LevelIndicator>
    {
        public LevelIndicatorArray(int size)
            : base(size)
        {
        }
    }
}
