/*
 * Defines the control-signal messages that peers exchange over the lobby control channel, each a
 * subclass of BaseControlSignal that pairs a type hash with its own payload. On send, a signal
 * writes its fields with Serialise and is then told the transport error through OnSent. On
 * receipt, a fresh instance is built from its type hash, Deserialise reads the fields in the order
 * they were written, and OnReceived applies the effect. Receivers find the local lobby or UI
 * singleton to act on through PersonaManager, UiMatchmaking or UiServer, and several handlers act
 * only when the connection is a Steam connection.
 */
using System.Collections.Generic;
using UnityEngine.Networking;

namespace Multiplayer.ControlSignals
{
    public class BaseControlSignal : IControlSignalData
    {
        /// <summary>
        /// The ID is derived from the namespace-qualified class name, so each subclass gets its own
        /// value without a hand-picked number, and renaming or moving a signal class changes the
        /// value the receiver looks up.
        /// </summary>
        public int GetSignalType()
        {
            System.Type type = GetType();
            int hash = Engine.HashUtils.HashString(type.FullName);

            return hash;
        }

        /// <summary>
        /// Empty by default, so a signal with no payload writes nothing after the lobby ID and type
        /// hash that the sender puts in front.
        /// </summary>
        public virtual void Serialise(NetworkWriter writer)
        {
        }

        /// <summary>
        /// Overrides must read exactly what Serialise wrote, in the same order, because signals are
        /// packed back to back and the reader's position after this call decides where the next
        /// signal starts.
        /// </summary>
        public virtual void Deserialise(NetworkReader reader)
        {
        }

        public virtual void OnReceived(NetworkConnection networkConnection, IMultiplayerGroupInfo groupOwner)
        {
        }

        /// <summary>
        /// error carries the transport result of the send; overrides compare it against
        /// NetworkError.Ok.
        /// </summary>
        public virtual void OnSent(NetworkConnection networkConnection, int error)
        {
        }

        /// <summary>
        /// Matches the group the signal arrived on to a local lobby by comparing lobby IDs,
        /// checking the frontend lobby first; returns null when the ID matches neither, so callers
        /// must check the result.
        /// </summary>
        public Player.LobbyGroup GetLobbyFromGroupInfo(IMultiplayerGroupInfo groupOwner)
        {
            Player.PersonaManager personaManager = Player.PersonaManager.Instance();

            if (groupOwner.GetLobbyID() == personaManager.FrontendLobby.LobbyID)
            {
                return personaManager.FrontendLobby;
            }
            else
            if (groupOwner.GetLobbyID() == personaManager.GameLobby.LobbyID)
            {
                return personaManager.GameLobby;
            }

            return null;
        }
    }

    public class HelloSignal : BaseControlSignal
    {
        /// <summary>
        /// Both Deserialise and SetupFromList clear this list before filling it, so a reused
        /// instance never keeps entries from an earlier message.
        /// </summary>
        List<string> m_hellos = new List<string>();

        public override void Serialise(NetworkWriter writer)
        {
            // Wire layout is a 32-bit count followed by that many strings; for example, two hellos
            // write 2 and then each string in list order.
            int numHellos = m_hellos.Count;

            writer.Write(numHellos);

            for (int count = 0; count < numHellos; count++)
            {
                writer.Write(m_hellos[count]);
            }
        }

        public override void Deserialise(NetworkReader reader)
        {
            m_hellos.Clear();

            // The count read here drives the loop, so a count of zero leaves the list empty.
            int numHellos = reader.ReadInt32();

            for (int count = 0; count < numHellos; count++)
            {
                m_hellos.Add(reader.ReadString());
            }
         }

        /// <summary>
        /// Nothing happens when the arrival group matches neither local lobby.
        /// </summary>
        public override void OnReceived(NetworkConnection networkConnection, IMultiplayerGroupInfo groupOwner)
        {
            Player.LobbyGroup lobby = GetLobbyFromGroupInfo(groupOwner);

            if (lobby != null)
            {
                lobby.OnReceiveHellos(m_hellos);
            }
        }

        /// <summary>
        /// Copies entries one by one instead of keeping the caller's list, so later changes to that
        /// list do not alter what is sent.
        /// </summary>
        public void SetupFromList(List<string> hellos)
        {
            m_hellos.Clear();

            int numHellos = hellos.Count;

            for (int count = 0; count < numHellos; count++)
            {
                m_hellos.Add(hellos[count]);
            }
        }
    }

    public class EstablishSignal : BaseControlSignal
    {
        /// <summary>
        /// Marks the Steam connection as having sent its establish handshake, but only when the
        /// transport reported NetworkError.Ok.
        /// </summary>
        public override void OnSent(NetworkConnection networkConnection, int error)
        {
            if (error != (int)NetworkError.Ok)
                return;

            Steam.SteamNetworkConnection steamConnection = networkConnection as Steam.SteamNetworkConnection;
            steamConnection.SetEstablishSent();
        }

        /// <summary>
        /// Records on the Steam connection that the peer's establish signal has arrived.
        /// </summary>
        public override void OnReceived(NetworkConnection networkConnection, IMultiplayerGroupInfo groupOwner)
        {
            Steam.SteamNetworkConnection steamConnection = networkConnection as Steam.SteamNetworkConnection;

            if(networkConnection == null)
            {
                return;
            }

            steamConnection.SetEstablishReceived();
        }
    }

    public class DisconnectSignal : BaseControlSignal
    {
        public enum Reason
        {
            Kicked,
            GameOver,
        }

        /// <summary>
        /// Sent as a single byte after the user ID, so Reason values must fit in a byte.
        /// </summary>
        public Reason m_reason;
        public ulong m_steamUserID;

        public override void Serialise(NetworkWriter writer)
        {
            writer.Write(m_steamUserID);
            writer.Write((byte)m_reason);
        }

        public override void Deserialise(NetworkReader reader)
        {
            m_steamUserID = reader.ReadUInt64();
            // Reads the user ID before the reason, matching the order Serialise writes them.
            m_reason = (Reason)reader.ReadByte();
        }

        /// <summary>
        /// Only Kicked leads to any action; other reasons, such as GameOver, are read and then
        /// ignored here.
        /// </summary>
        public override void OnReceived(NetworkConnection senderConnection, Multiplayer.IMultiplayerGroupInfo groupOwner)
        {
            switch (m_reason)
            {
                case Reason.Kicked:
                    HandleKick(senderConnection);
                    break;
            }
        }

        /// <summary>
        /// Passes this signal, with its user ID and reason, to both the frontend and the game
        /// lobby.
        /// </summary>
        void HandleKick(NetworkConnection senderConnection)
        {
            // need to kick ourselves out of the network, 
            Steam.SteamNetworkConnection steamNetworkConnection = senderConnection as Steam.SteamNetworkConnection;

            // The kick is acted on only when the signal arrived over a Steam connection.
            if (steamNetworkConnection != null )
            {
                // if we have left the group, the informthere will do nothing - we are already dunzo
                // also disconnect if we are in the frontend, incase there's ever a voting menu between the game/frontend
                Player.PersonaManager personaManager = Player.PersonaManager.Instance();
                personaManager.FrontendLobby.HandleDisconnectSignal(this);
                personaManager.GameLobby.HandleDisconnectSignal(this);
            }
        }
    }

    public class BeginMatchMakingSignal : BaseControlSignal
    {
        /// <summary>
        /// Carries no payload; on receipt the local matchmaking UI starts its BeginMatchMakingSlave
        /// flow.
        /// </summary>
        public override void OnReceived(NetworkConnection networkConnection, IMultiplayerGroupInfo groupOwner)
        {
            UI.UiMatchmaking uiMatchmaking = UI.UiMatchmaking.Instance();
            uiMatchmaking.BeginMatchMakingSlave();
        }
    }

    public class JoinGameSignal : BaseControlSignal
    {
        /// <summary>
        /// Session to join and the number of players to expect, both passed unchanged to
        /// JoinGameAsSlave on receipt.
        /// </summary>
        public ulong    m_sessionId;
        public int m_expectedNumPlayers;

        /// <summary>
        /// Layout is the 64-bit session ID followed by a 32-bit player count; Deserialise reads
        /// them back in that order.
        /// </summary>
        public override void Serialise(NetworkWriter writer)
        {
            writer.Write(m_sessionId);
            writer.Write(m_expectedNumPlayers);
        }

        public override void Deserialise(NetworkReader reader)
        {
            m_sessionId = reader.ReadUInt64();
            m_expectedNumPlayers = reader.ReadInt32();
        }

        public override void OnReceived(NetworkConnection networkConnection, IMultiplayerGroupInfo groupOwner)
        {
            UI.UiMatchmaking uiMatchmaking = UI.UiMatchmaking.Instance();

            //The host has triggered the client to try and join this new game
            uiMatchmaking.JoinGameAsSlave(m_sessionId, m_expectedNumPlayers);
        }
    }

    public class QuitGameSignal : BaseControlSignal
    {
        public ulong m_gameLobbyId;
        /// <summary>
        /// When true, the sender is never checked for frontend leadership and the reported reason
        /// stays eGameHostHasQuit.
        /// </summary>
        public bool  m_ignoreFrontEndGroup;

        /// <summary>
        /// A parameterless constructor is required because the receiver builds signals with
        /// Activator.CreateInstance before Deserialise fills the fields.
        /// </summary>
        public QuitGameSignal()
        {
            m_gameLobbyId = 0;
            m_ignoreFrontEndGroup = false;
        }

        public QuitGameSignal(ulong gameLobbyID, bool ignoreFrontEndGroup)
        {
            m_gameLobbyId = gameLobbyID;
            m_ignoreFrontEndGroup = ignoreFrontEndGroup;
        }

        public override void Serialise(NetworkWriter writer)
        {
            // Layout is the 64-bit game lobby ID followed by a boolean.
            writer.Write(m_gameLobbyId);
            writer.Write(m_ignoreFrontEndGroup);
        }

        public override void Deserialise(NetworkReader reader)
        {
            m_gameLobbyId = reader.ReadUInt64();
            m_ignoreFrontEndGroup = reader.ReadBoolean();
        }

        public override void OnReceived(NetworkConnection networkConnection, IMultiplayerGroupInfo groupOwner)
        {
            //networking connection is null for quit signals that client can send to themselves
            if (networkConnection != null)
            {
                Player.PersonaManager personaManager = Player.PersonaManager.Instance();
                // Defaults to blaming the game host; it changes to eFEGroupLeadHasQuit only when
                // the sender leads the frontend lobby.
                UI.UiServer.AutoQuitReason autoQuitReason = UI.UiServer.AutoQuitReason.eGameHostHasQuit;

                //if the host of the frontend lobby quites, we return that as the culprit the the UI
                if (m_ignoreFrontEndGroup == false)
                {
                    // Needs a CommonNetworkConnection to resolve the sender's platform ID within
                    // the group the signal arrived on.
                    CommonNetworkConnection connection = networkConnection as CommonNetworkConnection;
                    Player.PlatformID platformID = connection.GetPlatformIDForConnection(groupOwner);
                    
                    if (personaManager.FrontendLobby.IsLobbyLeader(platformID))
                    {
                        autoQuitReason = UI.UiServer.AutoQuitReason.eFEGroupLeadHasQuit;
                    }
                }

                //not the front end lobby
                if (m_gameLobbyId == (personaManager.GameLobby.LobbyID))
                {
                    // The quit fires only when the signal names the game lobby the local player is
                    // currently in, so a quit for any other lobby ID does nothing.
                    UI.UiServer uiServer = UI.UiServer.Instance();
                    uiServer.TriggerNetworkAutoQuitGame(autoQuitReason);
                }
            }
        }
    }

    public class ChangeLeaderSignal : BaseControlSignal
    {
        public Player.PlatformID m_newLeaderID;

        /// <summary>
        /// Also needed for Activator.CreateInstance; starting with an empty ID gives Deserialise an
        /// object whose Value it can overwrite.
        /// </summary>
        public ChangeLeaderSignal()
        {
            m_newLeaderID = new Player.PlatformID (string.Empty);
        }

        public ChangeLeaderSignal(Player.PlatformID platformID)
        {
            m_newLeaderID = platformID;
        }

        public override void Serialise(NetworkWriter writer)
        {
            // Only the ID string goes on the wire.
            writer.Write(m_newLeaderID.Value);
        }

        public override void Deserialise(NetworkReader reader)
        {
            m_newLeaderID.Value = reader.ReadString();
        }

        public override void OnReceived(NetworkConnection networkConnection, IMultiplayerGroupInfo groupOwner)
        {
            // Leadership changes in whichever group the signal arrived on, not in a fixed lobby.
            groupOwner.MakeLeader(m_newLeaderID);
        }
    }

    public class SetLobbyStatus : BaseControlSignal
    {
        public Player.FrontendLobbyGroup.LobbyStatus    m_status;
        /// <summary>
        /// Both times are written as 32-bit floats and passed unchanged to SetStatus.
        /// </summary>
        public float    m_totalTime;
        public float    m_estimatedTime;

        public override void Serialise(NetworkWriter writer)
        {
            // Status goes as a 32-bit int followed by the two floats; the enum cast on read
            // accepts any int, so both sides must share the same LobbyStatus values.
            writer.Write((int)m_status);
            writer.Write(m_totalTime);
            writer.Write(m_estimatedTime);
        }

        public override void Deserialise(NetworkReader reader)
        {
            m_status = (Player.FrontendLobbyGroup.LobbyStatus)reader.ReadInt32();
            m_totalTime = reader.ReadSingle();
            m_estimatedTime = reader.ReadSingle();
        }

        public override void OnReceived(NetworkConnection networkConnection, IMultiplayerGroupInfo groupOwner)
        {
            // Signals looped back over a local connection are skipped, and the status is applied
            // only when the signal arrived on the frontend lobby group.
            Steam.SteamNetworkConnection steamConnection = networkConnection as Steam.SteamNetworkConnection;

            //check we sent this signal to ourselves and don't process it
            if (steamConnection != null && !steamConnection.IsLocal)
            {
                Player.PersonaManager personaManager = Player.PersonaManager.Instance();
                Player.FrontendLobbyGroup frontendLobbyGroup = personaManager.FrontendLobby;
                
                if (groupOwner.GetLobbyID() == frontendLobbyGroup.LobbyID)
                {
                    frontendLobbyGroup.SetStatus(m_status, m_totalTime, m_estimatedTime);
                }
            }   
        }
    }

    public class KickSignal : BaseControlSignal
    {
        public override void OnReceived(NetworkConnection networkConnection, IMultiplayerGroupInfo groupOwner)
        {
            // A kick that arrives over a Steam connection removes the local player from the
            // frontend lobby, whichever group carried it.
            Steam.SteamNetworkConnection steamConnection = networkConnection as Steam.SteamNetworkConnection;

            if (steamConnection != null)
            {
                Player.PersonaManager personaManager = Player.PersonaManager.Instance();

                personaManager.FrontendLobby.KickedFromFrontendLobbyGroup();
            }
        }
    }

}
