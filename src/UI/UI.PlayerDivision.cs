/*
 * Shows the season division icon of one lobby member. Each frame it finds the member the same way
 * the avatar widget does, by platform id in the frontend or game session lobby, and shows or hides
 * m_root with SetActive. Set reads the member's season data, chooses which division to show, and
 * looks up its icon in the division table after shifting it by an offset the caller can set with
 * SetOffset.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

using Engine;
using Engine.UI;

namespace UI
{
    public class PlayerDivision : UiControl
    {
        [ShowInUiEditor]
        public GameObject m_root;
        [ShowInUiEditor]
        public Image m_divisionIcon;

        Player.PlatformID m_platformId;
        /// <summary>
        /// Subtracted from the division before the table lookup.
        /// </summary>
        int m_divisionOffset;
        /// <summary>
        /// Used for the game session lookup only when no platform id is set. It starts at the
        /// invalid network instance id, which keeps that lookup from running.
        /// </summary>
        private uint m_personaId = UnityEngine.Networking.NetworkInstanceId.Invalid.Value;
        protected bool m_overrideLobby = false;
        protected bool m_useFrontendLobby = false;

        public void SetOffset(int offset)
        {
            m_divisionOffset = offset;
        }

        public void SetDebug(bool d)
        {
        }

        public void SetLobby(bool active = false, bool useFrontend = false)
        {
            m_overrideLobby = active;
            m_useFrontendLobby = useFrontend;
        }

        /// <summary>
        /// Returns the forced choice set by SetLobby when overridden; otherwise follows whether the
        /// game is in the frontend.
        /// </summary>
        public bool GetUseFrontendLobby()
        {
            if (m_overrideLobby)
                return m_useFrontendLobby;

            return Engine.GameStateManager.Instance().InFrontend;
        }

        public void SetPlatformId(Player.PlatformID platformId)
        {
            m_platformId = platformId;
        }

        public override void Awake()
        {
            base.Awake();
        }

        public override void _Update()
        {
            base._Update();

            Player.PersonaManager man = Player.PersonaManager.Instance();
            Player.Persona persona = null;
            if (man != null)
            {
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
                    else if (m_personaId != UnityEngine.Networking.NetworkInstanceId.Invalid.Value)
                    {
                        persona = gameLobby.GetLobbyMemberInGameSession(m_personaId);
                    }
                }
            }

            // A missing persona or PersonaManager hides the whole root.
            bool active = false;
            if (persona != null)
            {
                active = true;
                this.Set(persona);
            }

            // SetActive is called only when the state changes.
            if (m_root.activeSelf != active)
                m_root.SetActive(active);
        }

        protected virtual void Set(Player.Persona persona)
        {
            bool isMP_Victory = false;
            Player.PersonaManager man = Player.PersonaManager.Instance();
            // The local lead player on the multiplayer victory page gets the previous division
            // instead of the current one. Other players, and the local lead on other pages, use
            // Division.
            if (persona.PlatformID == man.LocalLeadPersona.PlatformID)
            {
                int currentPageId = MenuSystem.Instance().GetCurrentPageId();
                if (currentPageId == MP_Victory.c_pageId)
                {
                    isMP_Victory = true;
                }
            }

            Player.DAOPlayerSeason daoSeason = persona.GetDAO<Player.DAOPlayerSeason>();
            if (daoSeason != null)
            {
                int division = daoSeason.Division;
                if (isMP_Victory)
                    division = daoSeason.PreviousDivision;

                DivisionProperties divisionProperties = GameAssetSystem.GetAsset<DivisionProperties>();

                DivisionElement divElement = null;
                // The offset shifts the lookup, so division 7 with offset 2 looks up element 5. If
                // GetDivisionElement fails, the icon keeps its previous sprite.
                if (divisionProperties.GetDivisionElement(division - m_divisionOffset, out divElement))
                {
                    m_divisionIcon.sprite = divElement.DivisionImage;
                }
            }
        }
    }

    /// <summary>
    /// Serializable fixed-size list of division widgets for inspector setup.
    /// </summary>
    [Serializable]
    public class PlayerDivisionArray : ExtendedArray<PlayerDivision>
    {
        public PlayerDivisionArray(int size) : base(size)
        {

        }
    }
}
