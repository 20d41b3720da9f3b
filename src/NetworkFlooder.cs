/*
 * A network stress tester driven by the netflood console command. It has two channels: index 0 is
 * named reliable and index 1 unreliable. On each it can keep sending payload messages of a set
 * size at a set period, filled with a byte pattern that the receiver checks to count intact and
 * corrupted arrivals. A separate path sends a sequenced control signal through the frontend lobby,
 * and its receivers also count out-of-order arrivals per connection. Initialise does not install
 * the payload handlers; RegisterNetworkMessageHandlers must be called while a session is active.
 */
using UnityEngine;
using UnityEngine.Networking;
using Multiplayer;
using Multiplayer.ControlSignals;
using System;
using System.Collections.Generic;
using NetworkManager = UnityEngine.Networking.NetworkManager;
// This class is used to flood the network with messages
// It is typically used for debugging and testing purposes
// The frequency and size of messages can be configured

public class NetworkFlooder : Engine.GameModule
{
    /// <summary>
    /// Upper bound for payload size, used both as the preallocated buffer length and as the
    /// receive-side limit.
    /// </summary>
    private const int c_maxFloodMessageSize = 64512;
    private static NetworkFlooder s_instance;


    // commands
    private enum ECommand
    {
        Payload,
        Ack
    }

    private enum ERecipient : Byte
    {
        All,
        AllExceptSender,
        Owner
    }

    // Network flood message
    private class FloodMessage : MessageBase
    {
        public ECommand Command;
        public int Size;
        public byte[] Data = new byte[c_maxFloodMessageSize];

        public FloodMessage()
        {
        }

        /// <summary>
        /// Ack messages carry only the command, so Size and Data keep whatever the previous message
        /// left.
        /// </summary>
        public override void Deserialize(NetworkReader reader)
        {
            Command = (ECommand)reader.ReadPackedUInt32();
            if (Command == ECommand.Payload)
            {
                uint size = reader.ReadPackedUInt32();
                // Sizes above the 64512-byte buffer are rejected instead of overflowing it.
                if (size > (uint)Data.Length)
                {
                    throw new FormatException("Flood message size exceeds buffer length");
                }
                Size = (int)size;
                reader.ReadBytes(Data, Size);
            }
        }

        public override void Serialize(NetworkWriter writer)
        {
            writer.WritePackedUInt32((uint)Command);
            if (Command == ECommand.Payload)
            {
                // The pattern is rewritten on every send; byte i holds i truncated to 8 bits, so
                // index 300 carries 44.
                for (int i = 0; i < Size; ++i)
                {
                    Data[i] = (byte)i;
                }
                writer.WritePackedUInt32((uint)Size);
                writer.Write(Data, Size);
            }
        }

        /// <summary>
        /// Returns the first index whose byte breaks the pattern, or -1 when all Size bytes match.
        /// </summary>
        public int GetFirstError()
        {
            for (int i = 0; i < Size; ++i)
            {
                if (Data[i] != (byte)i)
                {
                    return i;
                }
            }
            return -1;
        }

        // clear the data to reuse the message
        public void Clear()
        {
            // Zeroes the whole buffer, so a byte the incoming payload fails to overwrite cannot
            // pass the check on a pattern left by an earlier send through this same object.
            for (int i = 0; i < Data.Length; ++i)
            {
                Data[i] = 0;
            }
        }
    }

    // control signal
    public class FloodSignal : BaseControlSignal
    {
        public int Counter;
        public int Size;
        public byte[] Data = new byte[c_maxFloodMessageSize];
        /// <summary>
        /// Static, so the tallies are shared by every instance and last for the whole process; the
        /// console reset does not clear them.
        /// </summary>
        public static int NbGood;
        public static int NbBad;
        public static int NbOutOfOrder;
        public static int SendCounter = 0;

        public FloodSignal()
        {
        }

        public static Dictionary<NetworkConnection, int> ReceiveCounters = new Dictionary<NetworkConnection, int>();
        public override void Serialise(NetworkWriter writer)
        {
            writer.Write(Counter);
            for (int i = 0; i < Size; ++i)
            {
                Data[i] = (byte)i;
            }
            writer.WritePackedUInt32((uint)Size);
            writer.Write(Data, Size);
        }

        public override void Deserialise(NetworkReader reader)
        {
            Counter = reader.ReadInt32();
            uint size = reader.ReadPackedUInt32();
            if (size > (uint)Data.Length)
            {
                throw new FormatException("Flood signal size exceeds buffer length");
            }
            Size = (int)size;
            reader.ReadBytes(Data, Size);
        }

        /// <summary>
        /// Signals with no connection are ignored entirely. The first signal from a connection only
        /// seeds its sequence; after that, a counter other than last plus one counts as out of
        /// order and still becomes the new last, so after 5 a 7 counts once and a following 8 is in
        /// order.
        /// </summary>
        public override void OnReceived(NetworkConnection networkConnection, IMultiplayerGroupInfo groupOwner)
        {
            if (networkConnection != null)
            {
                int firstError = -1;
                for (int i = 0; i < Size; ++i)
                {
                    if (Data[i] != (byte)i)
                    {
                        firstError = i;
                        break;
                    }
                }
                if (firstError != -1)
                {
                    NbBad++;
                }
                else
                {
                    NbGood++;
                }

                int lastCounter;
                if (ReceiveCounters.TryGetValue(networkConnection, out lastCounter))
                {
                    if (Counter != lastCounter + 1)
                    {
                        NbOutOfOrder++;
                    }
                    ReceiveCounters[networkConnection] = Counter;

                }
                else
                {
                    ReceiveCounters.Add(networkConnection, Counter);
                }
            }
        }

    }
    private bool[] m_isEnabled;
    private bool m_isSignalEnabled;
    private FloodMessage m_cachedMessage;
    private float[] m_sendMessageCountdownTimer;
    private float m_sendSignalCountdownTimer;
    /// <summary>
    /// Seconds between sends, shared by both channels and the signal path; the default gives one
    /// send per second.
    /// </summary>
    private float m_sendMessagePeriod = 1.0f;
    private int m_floodMessageSize = 1024;
    private int m_nbFloodMessagesReceived;
    private int m_nbFloodMessageErrors;
    private FloodSignal m_floodSignal;

    /// interface

    public float SendMessageFrequency {
        get { 
            // Frequency and period are reciprocals: setting 50 stores a period of 0.02 seconds.
            return 1.0f / m_sendMessagePeriod; 
        }
        set {
            m_sendMessagePeriod = 1.0f / value;
        }
    }

    public int FloodMessageSize {
        get {
            return m_floodMessageSize;
        }
        set {
            m_floodMessageSize = value;
        }
    }

    public int FloodMessagesReceived
    {
        get
        {
            return m_nbFloodMessagesReceived;
        }
    }

    public int FloodMessageErrors
    {
        get
        {
            return m_nbFloodMessageErrors;
        }
    }

    public int FloodSignalReceived
    {
        get
        {
            return FloodSignal.NbGood;
        }
    }

    public int FloodSignalErrors
    {
        get
        {
            return FloodSignal.NbBad;
        }
    }

    public int FloodSignalOutOfOrder
    {
        get
        {
            return FloodSignal.NbOutOfOrder;
        }
    }

    public NetworkFlooder()
    {
        s_instance = this;
    }

    public static NetworkFlooder Instance()
    {
        return s_instance;
    }

    public override void Initialise()
    {
        base.Initialise();
        m_cachedMessage = new FloodMessage();
        // Two entries, one per channel index, for the enable flags and their countdown timers.
        m_sendMessageCountdownTimer = new float [2];
        m_isEnabled = new bool [2];
        Engine.Console.RegisterConsoleCommandHandler("netflood", ConsoleCommand_NetworkFlooder);

        m_floodSignal = new FloodSignal();
        SignalProcessor.RegisterCommandType(m_floodSignal);
    }

    public override void Update()
    {
        if (NetworkManager.singleton.isNetworkActive)
        {
            int numChannels = m_isEnabled.Length;
            for (int i = 0; i < numChannels; ++i)
            {
                if (m_isEnabled[i])
                {
                    // Send messages at regular intervals
                    while (m_sendMessageCountdownTimer[i] <= 0)
                    {
                        SendFloodMessage(i);
                        m_sendMessageCountdownTimer[i] += m_sendMessagePeriod;
                    }
                    // The timer only counts down while the channel is enabled and a session is
                    // active, so a disabled channel resumes from where it stopped.
                    m_sendMessageCountdownTimer[i] -= Engine.GameTime.DeltaTime;
                }
            }
        }
        // The signal path is not gated on an active network session.
        if (m_isSignalEnabled)
        {
            while (m_sendSignalCountdownTimer <= 0)
            {
                SendFloodSignal();
                m_sendSignalCountdownTimer += m_sendMessagePeriod;
            }
            m_sendSignalCountdownTimer -= Engine.GameTime.DeltaTime;
        }
    }

    public void SetEnabled(bool enabled, int channel)
    {
        m_isEnabled[channel] = enabled;
    }

    public void SetSignalEnabled(bool enabled)
    {
        m_isSignalEnabled = enabled;

    }

    public bool IsEnabled(int channel)
    {
        return m_isEnabled[channel];
    }

    public void EnableReliable()
    {
        SetEnabled(true, 0);
    }
    public void DisableReliable()
    {
        SetEnabled(false, 0);
    }
    public bool IsReliableEnabled()
    {
        return m_isEnabled[0];
    }

    public void EnableUnreliable()
    {
        SetEnabled(true, 1);
    }
    public void DisableUnreliable()
    {
        SetEnabled(false, 1);
    }
    public bool IsUnreliableEnabled()
    {
        return m_isEnabled[1];
    }
    public bool IsSignalEnabled()
    {
        return m_isSignalEnabled;
    }
    public void IncreaseSendSize()
    {
        // Doubling is capped at the buffer size: 1024 becomes 2048, while 40000 becomes 64512.
        m_floodMessageSize = Math.Min(m_floodMessageSize*2, c_maxFloodMessageSize);
    }

    public void DecreaseSendSize()
    {
        // Halving uses integer division and stops at one byte, so 3 becomes 1 and 1 stays 1.
        m_floodMessageSize = Math.Max(m_floodMessageSize/2, 1);
    }

    public void IncreaseSendFrequency()
    {
        // Halving the period doubles the rate; the clamp keeps the period between 0.0002 and 10
        // seconds, that is 5000 to 0.1 sends per second.
        m_sendMessagePeriod = Mathf.Clamp(m_sendMessagePeriod/2.0f, 0.0002f, 10.0f);
    }

    public void DecreaseSendFrequency()
    {
        m_sendMessagePeriod = Mathf.Clamp(m_sendMessagePeriod*2.0f, 0.0002f, 10.0f);
    }

    // network messages

    public void RegisterNetworkMessageHandlers()
    {
        if (NetworkManager.singleton.isNetworkActive)
        {
            if (NetworkServer.active)
            {
                // On a host the same handler is installed on both the server and the local client.
                NetworkServer.RegisterHandler((short)Multiplayer.MessageType.NetworkFlooder, OnReceiveFloodMessage);
            }
            NetworkManager.singleton.client.RegisterHandler((short)Multiplayer.MessageType.NetworkFlooder, OnReceiveFloodMessage);
        }
    }
    public void UnregisterNetworkMessageHandlers()
    {
        if (NetworkManager.singleton.isNetworkActive)
        {
            if (NetworkServer.active)
            {
                NetworkServer.UnregisterHandler((short)Multiplayer.MessageType.NetworkFlooder);
            }
            NetworkManager.singleton.client.UnregisterHandler((short)Multiplayer.MessageType.NetworkFlooder);
        }
    }

    private void OnReceiveFloodMessage(NetworkMessage netMsg)
    {
        // The cached message is shared with sending, so it is cleared before each read.
        m_cachedMessage.Clear();
        netMsg.ReadMessage(m_cachedMessage);
        switch (m_cachedMessage.Command)
        {
            case ECommand.Payload:
                int err = m_cachedMessage.GetFirstError();
                if (err != -1)
                {
                    ++m_nbFloodMessageErrors;
                }
                else
                {
                    ++m_nbFloodMessagesReceived;
                }
                break;
            case ECommand.Ack:
                // An ack zeroes the countdown for the channel it arrived on, so that channel sends
                // again on the next Update if it is still enabled.
                m_sendMessageCountdownTimer[netMsg.channelId] = 0;
                break;
            default:
                break;
        }        
    }

    private void SendFloodMessage(int channel)
    {
        m_cachedMessage.Command = ECommand.Payload;
        m_cachedMessage.Size = m_floodMessageSize;
        // A server broadcasts to all its connections; a client sends only once connected, and
        // otherwise the send is skipped while the timer still advances.
        if (NetworkServer.active)
        {
            NetworkServer.SendByChannelToAll((short)Multiplayer.MessageType.NetworkFlooder, m_cachedMessage, channel);
        }
        else if (NetworkManager.singleton.client.AsyncConnectionState == NetworkClient.ConnectState.Connected)
        {
            NetworkManager.singleton.client.SendByChannel((short)Multiplayer.MessageType.NetworkFlooder, m_cachedMessage, channel);
        }
    }

    private void SendAckMessage(NetworkConnection conn, int channel)
    {
        m_cachedMessage.Command = ECommand.Ack;

        if (conn.isConnected)
        {
            conn.SendByChannel((short)Multiplayer.MessageType.NetworkFlooder, m_cachedMessage, channel);
        }
    }
    private void SendFloodSignal()
    {
        m_floodSignal.Size = m_floodMessageSize;
        // The counter is assigned before it is incremented, so signals carry 0, 1, 2 and so on
        // across the whole process.
        m_floodSignal.Counter = FloodSignal.SendCounter;
        ++FloodSignal.SendCounter;
        Player.PersonaManager.Instance().FrontendLobby.SendControlSignalToAll(m_floodSignal);
    }
    public string ConsoleCommand_NetworkFlooder(string[] args)
    {
        // The two-argument forms are enable or disable plus reliable or unreliable, frequency, and
        // size; anything unmatched, including unparsable numbers, falls through to the usage text.
        if (args.Length == 2)
        {
            bool setEnabled = false;
            bool enabled = false;
            if (args[0] == "enable")
            {
                enabled = true;
                setEnabled = true;
            }
            else if (args[0] == "disable")
            {
                enabled = false;
                setEnabled = true;
            }
            if (setEnabled)
            {
                bool setChannel = false;
                int channel = 0;
                if (args[1] == "reliable")
                {
                    setChannel = true;
                    channel = 0;
                }
                else if (args[1] == "unreliable")
                {
                    setChannel = true;
                    channel = 1;
                }
                if (setChannel)
                {
                    SetEnabled(enabled, channel);
                    return String.Format("NetFlood: {0} for {1} channel", enabled ? "ENABLED" : "DISABLED", channel == 0 ? "RELIABLE" : "UNRELIABLE");
                }
            }
            else if (args[0] == "frequency")
            {
                // Accepted range is 1 to 5000 per second; non-numeric and out-of-range values fall
                // through to the usage text.
                float frequency;
                if (float.TryParse(args[1], out frequency) && frequency >=1.0f && frequency <= 5000.0f)
                {
                    m_sendMessagePeriod = 1.0f / frequency;
                    return String.Format("NetFlood: Frequency set to {0}", frequency);
                }
            }
            else if (args[0] == "size")
            {
                int size;
                // Size 0 is accepted and sends payloads with no data bytes.
                if (int.TryParse(args[1], out size) && size >= 0 && size <= c_maxFloodMessageSize)
                {
                    m_floodMessageSize = size;
                    return String.Format("NetFlood: Size set to {0}", size);
                }
            }
        }
        else if (args.Length == 1)
        {
            if (args[0] == "reset")
            {
                // Only the payload counters are cleared; the signal tallies and per-connection
                // sequences are left as they are.
                m_nbFloodMessagesReceived = 0;
                m_nbFloodMessageErrors = 0;
                return "NetFlood: Reset.";
            }
        }
                
        return "usage: netflood [enable|disable] [reliable|unreliable]\n       netflood frequency [1-500]\n       netflood size [0-" + c_maxFloodMessageSize.ToString() + "]\n       netflood reset";
    }
}
