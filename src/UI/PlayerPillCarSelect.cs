/*
 * Fills a car-select pill for one persona and keeps that persona for later calls. Set writes the
 * name, binds the avatar and puts a placeholder in the car name. By lobby type it then shows the
 * division (Ranked), the local P-number indicator (Local) or the level indicator (others), and
 * passes the rank to the optional shield group. SetVehicleName replaces the placeholder, and
 * SetReady passes the stored persona and the ready flag to the background.
 */
using System;
using Player;
using UnityEngine;
using UnityEngine.UI;
using Engine;
using Engine.UI;
using Gameplay;

namespace UI
{
    /// <summary>
    /// Serializable concrete form of FixedArray for car-select pills; the constructor only passes
    /// the size on.
    /// </summary>
    [System.Serializable]
    public class PlayerPillFixedArray : FixedArray<PlayerPillCarSelect>
    {
        public PlayerPillFixedArray(Int32 size) : base(size)
        {

        }
    }

    public class PlayerPillCarSelect : UiControl
    {
        [ShowInUiEditor] public PlayerPillBackground m_background = null;
        [ShowInUiEditor] public UiText m_playerName = null;
        [ShowInUiEditor] public UiText m_carName = null;
        [ShowInUiEditor] public PlayerAvatar m_avatar = null;
        [ShowInUiEditor] public LevelIndicator m_level = null;
        [ShowInUiEditor] public PlayerDivision m_division = null;
        [ShowInUiEditor] public PlayerLocalIndicator m_localIndicator = null;
        [ShowInUiEditor] public UiRankShieldGroup m_shieldGroup = null;

        /// <summary>
        /// Written by Set and read by SetReady and the Persona property; it is null when Set
        /// received null.
        /// </summary>
        private Persona m_persona = null;

        public Persona Persona
        {
            get
            {
                return m_persona;
            }
        }

        /// <summary>
        /// A null persona clears the stored one and leaves every child as it was. rank defaults to
        /// -1 and is handed to the shield group unchanged.
        /// </summary>
        public void Set(Persona persona, int rank = -1)
        {
            m_persona = persona;
            if (m_persona != null)
            {
                m_playerName.text = m_persona.GetName();

                // do this first, as it toggles off/on again .. makes only one i18n retranslation when open
                m_avatar._SetActive(true);
                m_avatar.SetPlatformId(m_persona.PlatformID);

                // Placeholder shown until SetVehicleName supplies the translated name.
                m_carName.text = "???";


                var lobbyType = LevelLoadingContext.Instance().LobbyType;
                switch(lobbyType)
                {
                    case ELobbyType.Ranked:
                    {
                        m_level._SetActive(false);
                        m_localIndicator._SetActive(false);
                        
                        m_division._SetActive(true);
                        m_division.SetPlatformId(m_persona.PlatformID);
                        break;
                    }
                    case ELobbyType.Local:
                    {
                        m_level._SetActive(false);
                        m_division._SetActive(false);

                        m_localIndicator._SetActive(true);
                        m_localIndicator.Set(m_persona);

                        break;
                    }
                    default:
                    {
                        m_division._SetActive(false);
                        m_localIndicator._SetActive(false);

                        m_level._SetActive(true);
                        m_level.SetPlatformId(m_persona.PlatformID);
                        break;
                    }
                }

                if(m_shieldGroup != null)
                {
                    m_shieldGroup.Set(rank);
                }
            }
        }

        public void SetVehicleName(string translatedName)
        {
            m_carName.text = translatedName;
        }

        /// <summary>
        /// With no stored persona, the background's Set changes nothing, though the background is
        /// still shown.
        /// </summary>
        public void SetReady(bool ready)
        {
            if(m_background != null)
            {
                m_background.Set(m_persona, ready);
                m_background._SetActive(true);
            }
        }
    }
}
