/*
 * Routes control signals between peers. A sender writes the lobby ID, the signal's type hash and
 * then its payload; a receiver walks a buffer of such records, resolves the lobby and the sender's
 * connection, and rebuilds each signal from a registry keyed by type hash. A type must be
 * registered through RegisterCommandType before its signals can be decoded, and a record whose
 * hash is not registered is neither decoded nor acted on. The registry is static, so every caller
 * shares it.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Networking;

namespace Multiplayer.ControlSignals
{
    internal class SignalProcessor
    {
        /// <summary>
        /// Filled by RegisterCommandType and read when decoding, to turn a received hash back into
        /// a concrete type.
        /// </summary>
        static Dictionary<int /* hash of signal type*/, Type> m_commandPrototypes = new Dictionary<int, Type>();

        /// <summary>
        /// The instance passed in serves only to read its hash and runtime type; a later
        /// registration with the same hash is ignored, so the first type registered for a hash
        /// wins.
        /// </summary>
        public static void RegisterCommandType(IControlSignalData commandType)
        {
            int hash = commandType.GetSignalType();

            if (m_commandPrototypes.ContainsKey(hash))
                return;

            m_commandPrototypes.Add(hash, commandType.GetType());
        }

        /// <summary>
        /// Each record is an 8-byte lobby ID, a 4-byte type hash, then the payload; for example, a
        /// HelloSignal with no strings takes 8 + 4 + 4 = 16 bytes, so a 32-byte buffer holding two
        /// of them is read in two passes, ending at position 32. If a lobby ID matches neither
        /// local group, the rest of the buffer is dropped.
        /// </summary>
        public static void ReceiveControlSignalData(byte[] bytes, int numBytesReceived, string senderID)
        {
            NetworkReader reader = new NetworkReader(bytes);

            ulong bytesRead = 0;

            while (bytesRead < (ulong)numBytesReceived) 
            {
                ulong sentLobbyId = reader.ReadUInt64();
                int controlSignalTypeHash = reader.ReadInt32();

                NetworkConnection networkConnection = null;

                IMultiplayerGroupInfo groupInfo = GetLobby(sentLobbyId);

                if (groupInfo != null)
                {
                    // The connection is looked up by the sender's ID within that group and is
                    // handed to the signal as found, which may be null.
                    networkConnection = groupInfo.GetConnection(senderID);
                }
                else
                {                    
                    string matchString = "unknown";
                    if (m_commandPrototypes.ContainsKey(controlSignalTypeHash))
                    {
                        matchString = m_commandPrototypes[controlSignalTypeHash].ToString();
                    }

                    return;
                }

                CommonNetworkConnection conn = networkConnection as CommonNetworkConnection;

                if(conn != null) 
                {
                    conn.NotifyReceive(numBytesReceived, CommonNetworkConnection.CommonChannel.ControlSignals);
                }

                ProcessControlChannelSignal(controlSignalTypeHash, reader, networkConnection, groupInfo);

                bytesRead = reader.Position;
            }
        }

        static void ProcessControlChannelSignal(int controlSignalTypeHash, NetworkReader reader, NetworkConnection networkConnection, IMultiplayerGroupInfo groupInfo)
        {
            if (m_commandPrototypes.ContainsKey(controlSignalTypeHash))
            {
                Type commandType = m_commandPrototypes[controlSignalTypeHash];
                
                // A new instance is made for every received signal through its parameterless
                // constructor, so no state carries over between receipts.
                object commandInstance = Activator.CreateInstance(commandType);

                IControlSignalData commandObject = (IControlSignalData)commandInstance;

                commandObject.Deserialise(reader);

                commandObject.OnReceived(networkConnection, groupInfo);
            }
            else
            {
                // no command had been registered, or we are not connected
            }
        }

        /// <summary>
        /// Writes the same lobby-ID and type-hash header that the receiver parses, then the
        /// payload, and sends it on the group control channel of the Steam connection; OnSent runs
        /// afterwards with the transport error whether or not the send succeeded.
        /// </summary>
        public static void SendControlSignal(IControlSignalData signalData, NetworkConnection connection, ulong lobbyId)
        {
            byte error = 0;
            int signalHashCode = signalData.GetSignalType();

            NetworkWriter networkWriter = new NetworkWriter();
            networkWriter.Write(lobbyId);
            networkWriter.Write(signalHashCode);


            signalData.Serialise(networkWriter);

            byte[] data = networkWriter.ToArray();

            Steam.SteamNetworkConnection steamConnection = connection as Steam.SteamNetworkConnection;
            if (!steamConnection.TransportSend(data, data.Length, Steam.SteamNetworkConnection.GroupControlChannel, out error))
            {
            }

            signalData.OnSent(connection, error);
        }

        /// <summary>
        /// Checks the frontend group before the game group; returns null when the lobby ID matches
        /// neither.
        /// </summary>
        static IMultiplayerGroupInfo GetLobby(ulong lobbyID)
        {
            Steam.SteamModule steamModule = Steam.SteamModule.Instance();

            if (steamModule.FrontEndGroupInterface.GetLobbyID() == lobbyID)
            {
                return steamModule.FrontEndGroupInterface;
            }
            else
            if (steamModule.GameGroupInterface.GetLobbyID() == lobbyID)
            {
                return steamModule.GameGroupInterface;
            }

            return null;
        }

    }
}
