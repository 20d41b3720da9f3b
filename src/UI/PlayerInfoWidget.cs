/*
 * Drives a small player badge that, on each update, looks up one lobby member by platform ID, or
 * in the game lobby also by persona ID. It shows that member's name and title, and lights an
 * optional voice icon while voice data has arrived within m_disappearDuration seconds (1 by
 * default). SetPlatformId and SetLobby configure which member and which lobby the next _Update
 * uses. GetUseFrontendLobby picks either the front-end lobby or the game-session lobby, from the
 * override or from the current game state. The root object is shown only while a member is found,
 * and the results subclass repeats the lookup after the base update to mark the local player with
 * two triangles.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Engine;
using Engine.UI;
using Engine.UiCommon;
using Player;
using GameDesign;
using PlatformID = Player.PlatformID;

namespace UI
{
    /// <summary>
    /// Serializable concrete form of ExtendedArray for these widgets; the constructor only passes
    /// the size to the base.
    /// </summary>
    [System.Serializable]
    public class PlayerInfoWidgetArray : ExtendedArray<PlayerInfoWidget>
    {
        public PlayerInfoWidgetArray(Int32 size) : base(size)
        {
        }
    }

    public class PlayerInfoWidget : UiControl
    {
        [ShowInUiEditor]        public GameObject m_root = null;
        [ShowInUiEditor]        public UiText m_nameText = null;
        [ShowInUiEditor]        public UiText m_titleText = null;
        [ShowInUiEditor]        public GameObject m_voipIcon = null;

        /// <summary>
        /// Starts as the invalid network instance value, which _Update treats as no persona ID. It
        /// is read only in the game-lobby path, and only when no platform ID is set.
        /// </summary>
        protected UInt32 m_personaId = NetworkInstanceId.Invalid.Value;
        protected PlatformID m_platformId = null;
        /// <summary>
        /// When true, the value stored by SetLobby replaces the game-state check in
        /// GetUseFrontendLobby.
        /// </summary>
        protected bool m_overrideLobby = false;
        protected bool m_useFrontendLobby = false;
        /// <summary>
        /// Seconds after the last received voice data during which the VoIP icon stays visible.
        /// </summary>
        protected float m_disappearDuration = 1;

        public void SetDebug(Boolean d)
        {
        }

        public PlatformID GetPlatformID()
        {
            return m_platformId;
        }

        public void SetPlatformId(PlatformID platformId)
        {
            m_platformId = platformId;
        }

        public UInt32 GetPersonaId()
        {
            return m_personaId;
        }

        
        public void SetLobby(Boolean active = false, Boolean useFrontend = false)
        {
            m_overrideLobby = active;
            m_useFrontendLobby = useFrontend;
        }

        
        /// <summary>
        /// Returns the stored choice only while the override is on. For example, SetLobby(true,
        /// false) forces the game lobby even in the front end, while SetLobby() with its defaults
        /// falls back to GameStateManager.
        /// </summary>
        public Boolean GetUseFrontendLobby()
        {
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

            // Resolution order is the front-end lobby by platform ID, otherwise the game-session
            // lobby by platform ID, then by persona ID. The front-end path has no persona-ID
            // fallback, so without a platform ID nothing is found there.
            var persona = PersonaManager.Instance();
            Persona localPersona = null;
            if (persona != null)
            {
                if (GetUseFrontendLobby())
                {
                    var lobby = persona.FrontendLobby;
                    if (m_platformId != null)
                    {
                        localPersona = lobby.GetLobbyMemberInFE(m_platformId);
                    }
                }
                else
                {

                    var lobby = persona.GameLobby;
                    if (m_platformId != null)
                    {
                        localPersona = lobby.GetLobbyMemberInGameSession(m_platformId, GameLobbyGroup.GameSessionMemberList.AutoSelectList);
                    }
                    else if (m_personaId != NetworkInstanceId.Invalid.Value)
                    {
                        localPersona = lobby.GetLobbyMemberInGameSession(m_personaId);
                    }
                }
            }

            bool enable = false;
            if (localPersona != null)
            {
                enable = true;
                // Name and title are written only when a member is found; otherwise the old text
                // stays but the root is hidden below. The title also keeps its old text when the
                // member has no customisation data.
                m_nameText.text = localPersona.GetName();

                var customisation = localPersona.GetDAO<DAOPlayerCustomisation>();
                if (customisation != null)
                {
                    m_titleText.text = customisation.GetTitleLoctag();
                }

                // check if this guy is in voip as we can only see this while in the frontend lobby
                if (m_voipIcon != null)
                {
                    // Always scans the front-end lobby over MemberCount entries, matching by
                    // platform ID, whichever lobby resolved the member.
                    var lobby = persona.FrontendLobby;
                    int maxLobbySize = lobby.MemberCount;
                    bool foundInLobby = false;
                    for (int i = 0; i < maxLobbySize; ++i)
                    {
                        var p = lobby.GetMemberByArrayIndex(i);
                        if (p.PlatformID == localPersona.PlatformID)
                        {
                            foundInLobby = true;
                            var curTime = TimeFormatter.ForceGetUTCTime();
                            var diff = (curTime - p.LastVoiceDataReceivedTime);
                            // Example: voice data received 0.4 s ago gives 0.4 < 1, so the icon
                            // shows; 1.5 s ago hides it.
                            var show = (diff.TotalSeconds < m_disappearDuration);
                            if (m_voipIcon.activeSelf != show)
                            {
                                m_voipIcon.SetActive(show);
                            }
                        }
                    }
                    // A member absent from the front-end lobby never shows the icon.
                    if (foundInLobby == false && m_voipIcon.activeSelf)
                    {
                        m_voipIcon.SetActive(false);
                    }
                }
            }
            // SetActive is called only when the state actually changes, as with the other toggles
            // here and below.
            if (m_root.activeSelf != enable)
            {
                m_root.SetActive(enable);
            }
        }
    }

    


    // -----------------------------------------------------------------
    // Results 
    // -----------------------------------------------------------------

    public class PlayerInfoWidgetResults : PlayerInfoWidget
    {
        [ShowInUiEditor] public GameObject m_triangleLeft = null;
        [ShowInUiEditor] public GameObject m_triangleRight = null;


        public override void _Update()
        {
            // The base update runs first, so root visibility and texts are settled before the
            // triangles are decided.
            base._Update();

            var persona = PersonaManager.Instance();

            Persona localPersona = null;
            if (persona != null)
            {
                if (GetUseFrontendLobby())
                {
                    var lobby = persona.FrontendLobby;
                    if (m_platformId != null)
                    {
                        localPersona = lobby.GetLobbyMemberInFE(m_platformId);
                    }
                }
                else
                {

                    var lobby = persona.GameLobby;
                    if (m_platformId != null)
                    {
                        localPersona = lobby.GetLobbyMemberInGameSession(m_platformId, GameLobbyGroup.GameSessionMemberList.AutoSelectList);
                    }
                    else if (m_personaId != NetworkInstanceId.Invalid.Value)
                    {
                        localPersona = lobby.GetLobbyMemberInGameSession(m_personaId);
                    }
                }
            }

            if (localPersona != null)
            {
                // Both triangles mark the local player's own entry. persona is non-null here,
                // because localPersona can only be found through it.
                if (localPersona.PlatformID == persona.GetLocalPersona().PlatformID)
                {
                    if (m_triangleLeft.activeSelf == false)
                    {
                        m_triangleLeft.SetActive(true);
                    }

                    if (m_triangleRight.activeSelf == false)
                    {
                        m_triangleRight.SetActive(true);
                    }
                }
                else
                {
                    if (m_triangleLeft.activeSelf == true)
                    {
                        m_triangleLeft.SetActive(false);
                    }

                    if (m_triangleRight.activeSelf == true)
                    {
                        m_triangleRight.SetActive(false);
                    }
                }
            }
            else
            {
                if (m_triangleLeft.activeSelf == true)
                {
                    m_triangleLeft.SetActive(false);
                }

                if (m_triangleRight.activeSelf == true)
                {
                    m_triangleRight.SetActive(false);
                }
            }
        }
    }
}
