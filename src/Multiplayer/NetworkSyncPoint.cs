/*
 * Lets peers step through a shared sequence of numbered stages, where each persona's stage is read
 * and written through the getter and setter delegates passed in. RefreshNetworkState must be
 * called before the checks, because it decides whether this is a network game and whether the
 * local side is host. The host polls member stages to see when everyone has reached a target, and
 * HostHasSet lets any side check the host persona's stage.
 */
using Engine;
using Player;
using UnityEngine;
using UnityEngine.Networking;

namespace Multiplayer
{
    public class NetworkSyncPoint
    {
        public delegate void SyncPointSetStage(Persona persona, int value);
        public delegate int SyncPointGetStage(Persona persona);

        PersonaManager m_personaManager;

        SyncPointGetStage m_getStage;
        SyncPointSetStage m_setStage;

        bool m_isNetworkGame;
        bool m_isHost;

        public NetworkSyncPoint(SyncPointSetStage setter, SyncPointGetStage getter)
        {
            m_personaManager = GameManager.Instance().GetGameModule<PersonaManager>();

            m_getStage = getter;
            m_setStage = setter;
        }

        public void RefreshNetworkState()
        {
            m_isNetworkGame = NetworkManager.singleton.isNetworkActive;
            // Without an active network the local side counts as host, so single-player code runs
            // the host path.
            m_isHost = !m_isNetworkGame || NetworkServer.active;
        }

        public int GetLocalStage()
        {
            Persona persona = m_personaManager.LocalLeadPersona;

            return m_getStage(persona);
        }

        /// <summary>
        /// Calls the setter only when the value changes, so setting the same stage again writes
        /// nothing.
        /// </summary>
        public void SetLocalStage(int intValue)
        {
            Persona persona = m_personaManager.LocalLeadPersona;

            int origValue = m_getStage(persona);

            if (origValue != intValue)
            {
                m_setStage(persona, intValue);
            }
        }

        /// <summary>
        /// In a network game only the host evaluates this, and every other peer gets false. The
        /// host, NPCs and members without a network proxy are skipped, and the first mismatch ends
        /// the scan.
        /// </summary>
        public bool AllPeersButHostAcknowledge(int syncPointStage)
        {
            // local sync point, so just go to this sync point straight away
            if (!m_isNetworkGame)
            {
                return (syncPointStage == GetLocalStage());
            }

            if (!m_isHost)
                return false;

            bool success = true;

            Player.GameLobbyGroup lobbyGroup = m_personaManager.GameLobby;
            int numMembers = lobbyGroup.MemberCount;

            for (int counter = 0; counter < numMembers; counter++)
            {
                Persona persona = lobbyGroup.GetMemberByArrayIndex(counter);

                // the host and AI personas are excluded from the checks
                if (!persona.IsNetworkHost && !persona.IsNPC && persona.NetworkProxy != null)
                {
                    int stageValue = m_getStage(persona);

                    if (stageValue != syncPointStage)
                    {
                        success = false;
                        break;
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// Same as AllPeersButHostAcknowledge but includes the host persona; NPCs and members
        /// without a network proxy are still skipped, so with no members left to check the result
        /// is true.
        /// </summary>
        public bool AllPeersAcknowledge(int syncPointStage)
        {
            // local sync point, so just go to this sync point straight away
            if (!m_isNetworkGame)
            {
                return (syncPointStage == GetLocalStage());
            }

            if (!m_isHost)
                return false;

            bool success = true;

            Player.GameLobbyGroup lobbyGroup = m_personaManager.GameLobby;
            int numMembers = lobbyGroup.MemberCount;

            for (int counter = 0; counter < numMembers; counter++)
            {
                Persona persona = lobbyGroup.GetMemberByArrayIndex(counter);

                // test to see if our proxy is null, experiencing null refs trying to access the stage when a new person joins
                if (!persona.IsNPC && persona.NetworkProxy != null)
                {
                    int stageValue = m_getStage(persona);

                    if (stageValue != syncPointStage)
                    {
                        success = false;
                        break;
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// Outside a network game the local lead persona stands in for the host; a missing persona
        /// gives false.
        /// </summary>
        public bool HostHasSet(int targetStage)
        {
            Persona persona = m_personaManager.NetworkHostPersona;

            if (!m_isNetworkGame)
            {
                persona = m_personaManager.LocalLeadPersona;
            }

            if (persona != null)
            {
                int networkStage = m_getStage(persona);

                if (networkStage == targetStage)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
