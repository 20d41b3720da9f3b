/*
 * Carries all subsystem network traffic over a single UNet message type. Outgoing payloads are
 * copied into one reusable message tagged with the sender's type hash and a command. Incoming
 * messages are routed through the manager to the live subsystem with that hash. Handlers are
 * registered in the constructor and removed by OnDestroy, only while a session is active: on the
 * server when one is running, and on the client.
 */
using UnityEngine;
using UnityEngine.Networking;
using Multiplayer;
using System;
using NetworkManager = UnityEngine.Networking.NetworkManager;
public class GameSubsystemsNetworking
{
    // messages

    private class GameSubsystemMessage : MessageBase
    {
        /// <summary>
        /// Wire layout: UID as a fixed 32-bit int, then Command and DataSize as packed unsigned
        /// ints, then exactly DataSize bytes.
        /// </summary>
        public int SubsystemUID;
        public uint Command;
        public uint DataSize;
        /// <summary>
        /// Starts at 4096 bytes and only ever grows to fit a larger payload; it is reused for every
        /// send and receive.
        /// </summary>
        public byte[] Data = new byte[4096];

        public GameSubsystemMessage()
        {
        }

        public override void Deserialize(NetworkReader reader)
        {
            SubsystemUID = reader.ReadInt32();
            Command = reader.ReadPackedUInt32();
            DataSize = reader.ReadPackedUInt32();
            // A size claiming more bytes than remain in the packet is rejected before any
            // allocation, so a malformed header cannot force a huge buffer.
            if (DataSize > (uint)reader.Length - reader.Position)
            {
                throw new FormatException("Game subsystem message data size exceeds message length");
            }
            if (Data.Length < DataSize)
            {
                Data = new byte[DataSize];
            }
            reader.ReadBytes(Data, (int)DataSize);
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.Write(SubsystemUID);
            writer.WritePackedUInt32(Command);
            writer.WritePackedUInt32(DataSize);
            writer.Write(Data, (int)DataSize);
        }
    }

    //------

	public GameSubsystemsNetworking(GameSubsystemManager manager)
	{
		m_gameSubsystemManager = manager;
        m_writer = new NetworkUtils.Writer();
        m_reader = new NetworkUtils.Reader();
        m_message = new GameSubsystemMessage();
        RegisterNetworkMessageHandlers();
	}

    public void OnDestroy()
    {
        UnregisterNetworkMessageHandlers();
    }


	// network messages

	public void RegisterNetworkMessageHandlers()
	{
        if (NetworkManager.singleton.isNetworkActive)
        {
            if (NetworkServer.active)
            {
                NetworkServer.RegisterHandler((short)Multiplayer.MessageType.GameSubsystemMessage, OnReceiveGameSubsystemMessage);
            }
            NetworkManager.singleton.client.RegisterHandler((short)Multiplayer.MessageType.GameSubsystemMessage, OnReceiveGameSubsystemMessage);
        }
    }
    
	public void UnregisterNetworkMessageHandlers()
    {
		if(NetworkManager.singleton.isNetworkActive)
		{
			if (NetworkServer.active)
			{
				NetworkServer.UnregisterHandler((short)Multiplayer.MessageType.GameSubsystemMessage);
			}
			NetworkManager.singleton.client.UnregisterHandler((short)Multiplayer.MessageType.GameSubsystemMessage);
		}
	}

	private void OnReceiveGameSubsystemMessage(NetworkMessage netMsg)
	{
		// The same message object serves incoming and outgoing traffic, so its contents are only
		// valid until the next send or receive.
		netMsg.ReadMessage(m_message);
        GameSubsystem subsystem = m_gameSubsystemManager.GetActiveSubsystem(m_message.SubsystemUID);
        // Messages whose UID has no live subsystem, for example because its group is not active,
        // are dropped.
        if (subsystem == null)
        {
        } else
        {
            // The reader wraps the whole buffer rather than just DataSize bytes, so a handler must
            // read only what the matching sender wrote.
            m_reader.Replace(m_message.Data);
            subsystem.OnReceiveNetworkMessage(m_message.Command, m_reader);
        }
	}

    public NetworkUtils.Writer StartGameSubsystemMessage()
    {
        m_writer.Clear();
        return m_writer;
    }

    public void SendGameSubsystemMessageToHost(GameSubsystem subsystem, uint command, NetworkUtils.Writer writer, int channel)
    {
        FinishMessage(subsystem, command, writer);
        NetworkManager.singleton.client.SendByChannel((short)Multiplayer.MessageType.GameSubsystemMessage, m_message, channel);
    }

    public void SendGameSubsystemMessageToClients(GameSubsystem subsystem, uint command, NetworkUtils.Writer writer, int channel)
    {
        FinishMessage(subsystem, command, writer);
        // The host's local connection, taken from index zero, is skipped along with null slots, so
        // only remote clients receive the message; a local connection must exist.
        NetworkConnection localConnection = NetworkServer.localConnections[0];
        int numConnections = NetworkServer.connections.Count;
        for (int i = 0; i < numConnections; ++i)
        {
            NetworkConnection conn = NetworkServer.connections[i];
            if (conn != null && conn != localConnection)
            {
                conn.SendByChannel((short)Multiplayer.MessageType.GameSubsystemMessage, m_message, channel);
            }
        }
    }

    private void FinishMessage(GameSubsystem subsystem, uint command, NetworkUtils.Writer writer)
    {
        m_message.SubsystemUID = GameSubsystem.GetUID(subsystem);
        m_message.Command = command;
        // A null or empty writer sends the command with no payload; otherwise the writer's bytes
        // are copied, so the writer may be reused right after.
        if (writer == null || writer.Size == 0)
        {
            m_message.DataSize = 0;
        }
        else
        {
            byte[] data = writer.AsArray();
            uint dataSize = writer.Size;
            if (m_message.Data.Length < dataSize)
            {
                m_message.Data = new byte[dataSize];
            }
            Buffer.BlockCopy(data, 0, m_message.Data, 0, (int)dataSize);
             
            m_message.DataSize = dataSize;
        }
    }
    private GameSubsystemManager m_gameSubsystemManager;

    private NetworkUtils.Writer m_writer;
    private NetworkUtils.Reader m_reader;
    private GameSubsystemMessage m_message;

}
