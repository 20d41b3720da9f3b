/*
 * Moves a small fixed set of properties between peers as a control signal rather than as a byte
 * blob. The nested Signal subclasses copy values out of the owner's property store (WriteInternal)
 * and back into it (ReadInternal). write() routes the signal to the lobby leader or to every peer
 * according to its propagation behaviour. On receipt the signal finds the sender's persona by
 * platform id, points that persona's DONetworkSignal at the received instance and asks the manager
 * to read it. For PeerToHostToAll signals the leader then relays the signal to the other peers.
 */
using UnityEngine;
using UnityEngine.Networking;
using System;

using Multiplayer.ControlSignals;

namespace Engine.DataAccessSystem
{
    [System.Serializable]
    public class DONetworkSignal : DataObject
    {
        /// <summary>
        /// Base for each concrete signal: subclasses choose which properties move, how they are
        /// serialised and how they propagate; this class handles the routing and finds the owner on
        /// receipt.
        /// </summary>
        public abstract class Signal : BaseControlSignal
        {
            /// <summary>
            /// Object whose property store this signal reads and writes; Init sets it locally, and
            /// Deserialise replaces it with the sender's object, or with null if that object can't
            /// be found.
            /// </summary>
            public DONetworkSignal m_owner;
            /// <summary>
            /// Total selects the game lobby in write() and in OnReceived, because only
            /// FrontendLobby picks the frontend group in those ternaries.
            /// </summary>
            public Player.LobbyGroup.ELobbyType m_lobbyGroupType = Player.LobbyGroup.ELobbyType.Total;

            public Signal() : base() { }

            /// <summary>
            /// Called by the DONetworkSignal constructor, so a signal is bound to its owner before
            /// it is registered.
            /// </summary>
            public void Init(DONetworkSignal owner, Player.LobbyGroup.ELobbyType lobbyGroupType)
            {
                m_owner = owner;
                m_lobbyGroupType = lobbyGroupType;
            }

            public abstract PropagationBehaviour GetPropagationBehaviour();
            public abstract DataObjectTypes GetDataObjectType();
            public abstract DataAccessPropertyFlags GetDataAccessPropertyFlag();
            public abstract void WriteInternal();
            public abstract void ReadInternal();

            public abstract void SerialiseInternal(NetworkWriter writer);
            public abstract void DeserialiseInternal(NetworkReader reader);

            /// <summary>
            /// The platform id goes first so the receiver can find the sending persona; Deserialise
            /// reads it back in the same position, before the subclass fields.
            /// </summary>
            public override void Serialise(NetworkWriter writer)
            {
                writer.Write(m_owner.m_manager.PlatformId);
                SerialiseInternal(writer);
            }

            public override void Deserialise(NetworkReader reader)
            {
                // Cleared first so a failed lookup leaves null rather than a previous owner; the
                // subclass fields are still read below, and OnReceived then drops the message.
                m_owner = null;

                string controllerId = reader.ReadString();
                Player.Persona persona = Player.PersonaManager.Instance().GetPersonaFromPlatformId(controllerId);
                if (persona != null)
                {
                    // The persona's DataObjectArray is indexed by this signal's DataObjectTypes
                    // value; the `as` cast gives null if that slot holds another kind of data
                    // object.
                    DONetworkSignal dataObject = persona.DataManager.DataObjectArray[(uint)GetDataObjectType()] as DONetworkSignal;
                    if (dataObject != null)
                    {
                        m_owner = dataObject;
                    }
                }

                DeserialiseInternal(reader);
            }

            /// <summary>
            /// Acts only on messages that arrived over a connection, that found an owner and that
            /// came from the frontend or the game lobby; the lobby type is set from whichever lobby
            /// id matches the group owner.
            /// </summary>
            public override void OnReceived(NetworkConnection networkConnection, Multiplayer.IMultiplayerGroupInfo groupOwner)
            {
                if (networkConnection != null)
                {
                    if (m_owner == null)
                    {
                        return;
                    }

                    Player.PersonaManager personaManager = Player.PersonaManager.Instance();
                    if (groupOwner.GetLobbyID() == personaManager.FrontendLobby.LobbyID)
                    {
                        m_lobbyGroupType = Player.LobbyGroup.ELobbyType.FrontendLobby;
                    }
                    else if (groupOwner.GetLobbyID() == personaManager.GameLobby.LobbyID)
                    {
                        m_lobbyGroupType = Player.LobbyGroup.ELobbyType.GameLobby;
                    }
                    else
                    {
                        // invalid source lobby
                        return;
                    }

                    // ensure that the correct instance is used
                    m_owner.m_signal = this;

                    // local loopback check
                    bool isLocal = false;
                    Steam.SteamNetworkConnection steamNetworkConnection = networkConnection as Steam.SteamNetworkConnection;
                    isLocal = steamNetworkConnection.IsLocal;

                    // for certain types of data, some value only exist on the local peer
                    if (RequiresLocalLoopBackRead() || isLocal == false || m_owner.m_manager.GetAuthority() == false)
                    {
                        // Because the owner's m_signal now points at this received instance, reads
                        // of the owner take their values from these deserialised fields. The read
                        // is skipped only when the signal doesn't ask for loopback reads, arrived
                        // over local loopback and this manager has authority, since write() built
                        // those values from this same store.
                        m_owner.m_manager.Read(GetDataAccessPropertyFlag(), true, true, true);
                    }

                    // additional propagation rules
                    switch (GetPropagationBehaviour())
                    {
                        case PropagationBehaviour.PeerToHost:
                            {

                                // do nothing

                            }
                            break;
                        // WriteInternal reloads the fields from the receiver's store before the
                        // leader relays them; the relay goes to everyone but the leader itself.
                        case PropagationBehaviour.PeerToHostToAll:
                            {
                                // write this back in case the upstream writer did not do it
                                WriteInternal();

                                // Total and GameLobby both resolve to the game lobby here, as in
                                // write().
                                Player.LobbyGroup lobbyGroup = ((m_lobbyGroupType == Player.LobbyGroup.ELobbyType.FrontendLobby) ? personaManager.FrontendLobby : personaManager.GameLobby);
                                if (lobbyGroup != null)
                                {
                                    // only the host can propagate
                                    if (lobbyGroup.GroupState == Multiplayer.GroupState.Leader)
                                    {
                                        // we are the host, propagate
                                        // @NOTE: The propagating host needs to handle the local loopback, with the propagation on the Host there is a danger that some peers will recv before the host and some after.
                                        // by using the local loopback everyone can have a common assumption that the return from the host is the authoritative datapoint to become
                                        // value.
                                        lobbyGroup.SendControlSignalToAllButLeader(this);
                                    }
                                }
                            }
                            break;
                        // No relay: in this mode write() on the leader already sends straight to
                        // every peer.
                        case PropagationBehaviour.PeerToHostOrHostToAll:
                            {
                                // do nothing
                            }
                            break;
                    }
                }

            }

            /// <summary>
            /// Fills the fields from the store, then sends them. When offline or outside any group
            /// nothing is sent, and the values return to the store only if the signal asks for a
            /// loopback read.
            /// </summary>
            public void write()
            {
                WriteInternal();

                Player.PersonaManager personaManager = Player.PersonaManager.Instance();
                Player.LobbyGroup lobbyGroup = ((m_lobbyGroupType == Player.LobbyGroup.ELobbyType.FrontendLobby) ? personaManager.FrontendLobby : personaManager.GameLobby);
                if (lobbyGroup != null)
                {
                    if (lobbyGroup.OfflineMode || lobbyGroup.GroupState == Multiplayer.GroupState.NotInGroup)
                    {
                        // loop back to self
                        if (RequiresLocalLoopBackRead())
                        {
                            m_owner.m_manager.Read(GetDataAccessPropertyFlag(), true, true, true);
                        }
                    }
                    else
                    {
                        switch (GetPropagationBehaviour())
                        {
                            case PropagationBehaviour.PeerToHost:
                            case PropagationBehaviour.PeerToHostToAll:
                                {
                                    lobbyGroup.SendControlSignalToLeader(this);
                                }
                                break;
                            // The leader broadcasts directly, while other peers send to the
                            // leader. OnReceived doesn't relay this mode, so a non-leader's values
                            // reach only the leader.
                            case PropagationBehaviour.PeerToHostOrHostToAll:
                                {
                                    if (lobbyGroup.GroupState == Multiplayer.GroupState.Leader)
                                    {
                                        lobbyGroup.SendControlSignalToAllButLeader(this);
                                    }
                                    else
                                    {
                                        lobbyGroup.SendControlSignalToLeader(this);
                                    }
                                }
                                break;
                        }
                    }

                }
            }

            public void read()
            {
                ReadInternal();
            }

            /// <summary>
            /// Subclasses return true when their values must be read back into the store even when
            /// they were sent locally or sent offline.
            /// </summary>
            public virtual bool RequiresLocalLoopBackRead()
            {
                return false;
            }
        }

        /// <summary>
        /// Instance that Read and Write act on; OnReceived swaps in each received signal.
        /// </summary>
        public DONetworkSignal.Signal m_signal;

        /// <summary>
        /// Init binds the signal to this object and to the lobby type before the signal is
        /// registered with SignalProcessor.
        /// </summary>
        public DONetworkSignal(DataAccessManager manager, DONetworkSignal.Signal signal, Player.LobbyGroup.ELobbyType lobbyGroupType)
            : base(manager)
        {
            m_signal = signal;
            m_signal.Init(this, lobbyGroupType);

            // we register each signal to both receive remote messages, and also handle the loopback for local receipt
            Multiplayer.ControlSignals.SignalProcessor.RegisterCommandType(m_signal);
        }

        /// <summary>
        /// ReadStart and ReadFinish bracket the signal's ReadInternal, which writes the signal's
        /// fields into this object's properties.
        /// </summary>
        public override void Read()
        {
            OnEventInternal(DataObject.DataObjectEvent.ReadStart, true);

            m_signal.read();

            OnEventInternal(DataObject.DataObjectEvent.ReadFinish, true);
        }
        public override void Write()
        {

            OnEventInternal(DataObject.DataObjectEvent.WriteStart, true);

            m_signal.write();

            OnEventInternal(DataObject.DataObjectEvent.WriteFinish, true);
        }
        /// <summary>
        /// Signals carry no version to compare against, so they always count as in sync.
        /// </summary>
        public override bool ComputeSyncStatus()
        {
            return true;
        }
        public override void Delete()
        {

        }
    }
}
