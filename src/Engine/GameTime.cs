/*
 * Tracks application time from a stopwatch restarted in Initialise and, when network sync is on,
 * estimates an offset from a client's clock to the server's so that Time reports host time. Update
 * caches the local time once per frame and, on clients, periodically sends a timestamped request.
 * The server handler stamps and echoes that request, and the client handler turns the round trip
 * into one offset sample. Samples go into a bounded queue, UpdateTimeOffset reduces them to one
 * robust offset, and the sync mode decides whether that offset is applied, only monitored or
 * ignored. Authority changes and resyncs all go through SetCurrentTimeAuthorityAndOffset, which
 * fires the public delegates before the offsets change. The static accessors read a single
 * instance, so one GameTime must be constructed and initialised before they are used.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.Networking;

namespace Engine
{
    // NOTE:    All entity don't solely rely on GameTime from the GameTime singleton directly, they instead need to be aware of the time authority and react to time 
    //          authority change. This not the responsibility of GameTime to handle as it only fulfill the need of tracking time.
    [DebugLogOptions(13196206, typeof(GameTime), ShowLog = DebugEntryManager.ShowLogMode.On, ShowTimeStamp = true, ShowHierarchyIndicator = false, ShowPropertyLayout = false)]
    public class GameTime : GameModule
    {
        #region Constants
        /// <summary>
        /// Seconds between sync requests in Dynamic mode; every other enabled mode waits
        /// c_syncEmergencyTickPeriod instead.
        /// </summary>
        private const float c_syncDynamicTickPeriod = 0.1f;
        /// <summary>
        /// Request period used by EmergencyUpdateOnly and Monitor.
        /// </summary>
        private const float c_syncEmergencyTickPeriod = 0.5f;
        /// <summary>
        /// Capacity of the sliding window of offset samples; once the window holds this many, the
        /// oldest sample is dropped, and the scratch array is sized to match.
        /// </summary>
        private const int c_nbSyncEntries = 20;
        /// <summary>
        /// Number of reliable samples a client needs before HaveReceivedEnoughReliableEntries is
        /// true, which gates emergency corrections.
        /// </summary>
        private const int c_minValidSamples = 8;
        /// <summary>
        /// Seconds, used twice: round trips longer than this are discarded, and in
        /// EmergencyUpdateOnly mode a new offset must differ from the applied one by at least this
        /// much to be applied.
        /// </summary>
        private const double c_emergencySyncThreshold = 1.0;
        /// <summary>
        /// Largest distance in seconds from the median at which a sample still counts as reliable.
        /// </summary>
        private const double c_validSampleThreshold = 0.1;
        /// <summary>
        /// Message type id registered on both server and client and used for sends in both
        /// directions, so both sides must agree on it.
        /// </summary>
        private const short c_timeSyncMessageId = 48;
        #endregion

        #region Members
        /// <summary>
        /// Set by the constructor, so the most recently constructed GameTime is the one that every
        /// static accessor reads.
        /// </summary>
        private static GameTime s_instance = null;
        /// <summary>
        /// Unity's frame delta, copied at the start of each Update.
        /// </summary>
        private static float s_deltaTime;
        /// <summary>
        /// Initialise overwrites this initial value with Dynamic.
        /// </summary>
        private GameTime.ENetSyncMode m_netSyncMode = ENetSyncMode.Monitor;
        private Stopwatch m_stopwatch = new Stopwatch();
        /// <summary>
        /// Baseline readings per GameTimeMethod, indexed by the enum value and taken in Initialise;
        /// the DateTime entries and the scaled realtime entry are in 100-nanosecond units, and the
        /// stopwatch entry is in Stopwatch ticks.
        /// </summary>
        private long[] m_appStartupTicks;
        /// <summary>
        /// Stopwatch-based seconds since Initialise, refreshed once per Update so that every read
        /// within a frame agrees.
        /// </summary>
        private double m_cachedLocalTime;
        private bool m_isNetSyncEnabled;
        private ECurrentTimeAuthority m_currentTimeAuthority;
        /// <summary>
        /// Offset that Time adds to local time: zero under Local authority and the applied server
        /// offset under Host. When net sync is off and the game is paused, it absorbs the paused
        /// duration.
        /// </summary>
        private double m_currentOffset;
        /// <summary>
        /// Latest estimated offset; it equals m_currentOffset except in Monitor mode, where only
        /// this field tracks new samples.
        /// </summary>
        private double m_idealOffset;
        /// <summary>
        /// Seconds left until the client's next sync request; it counts down by the frame delta.
        /// </summary>
        private float m_networkSyncTickCountdownTimer;
        private Queue<OffsetEntry> m_offsetEntries;
        /// <summary>
        /// Reused buffer that lets the sample offsets be sorted without allocating each time.
        /// </summary>
        private double[] m_offsetScratchArray;
        /// <summary>
        /// Number of samples within c_validSampleThreshold of the median in the latest evaluation.
        /// </summary>
        private int m_nbReliableEntries;
        /// <summary>
        /// Static counter stamped into each request; it increments even when the request is not
        /// sent.
        /// </summary>
        static private uint m_TimeSyncSendCounter;
        /// <summary>
        /// Highest counter accepted so far; replies with a lower counter are ignored as stale.
        /// </summary>
        static private uint m_TimeSyncReceiveCounter;
        private bool m_isPaused;
        /// <summary>
        /// Time value recorded on each unpaused frame; paused frames hold Time at this value.
        /// </summary>
        private double m_lastUnpausedLocalTime;
        /// <summary>
        /// Invoked with the new authority, the time before the switch and the time after it, before
        /// the offsets change.
        /// </summary>
        public OnTimeAuthorityChangedDelegate m_onTimeAuthorityChanged;
        /// <summary>
        /// Invoked with the old and new host time whenever the offset is reapplied under Host
        /// authority, before it changes.
        /// </summary>
        public OnTimeResyncDelegate m_onTimeResync;
        /// <summary>
        /// Single message object reused for every send and every receive.
        /// </summary>
        private TimeSyncMessage m_message;
        #endregion

        #region Sub Classes
        /// <summary>
        /// Controls how a client uses each new offset estimate; UpdateTimeAuthorityWithOffset
        /// applies the rules.
        /// </summary>
        public enum ENetSyncMode
        {
            /// <summary>
            /// Applies every estimate immediately.
            /// </summary>
            Dynamic,
            /// <summary>
            /// Applies the first estimate while authority is Local, then only large jumps once
            /// enough samples agree.
            /// </summary>
            EmergencyUpdateOnly,
            /// <summary>
            /// Records estimates in m_idealOffset without changing Time.
            /// </summary>
            Monitor,
            /// <summary>
            /// Sends no requests and ignores estimates.
            /// </summary>
            Disabled,
        }

        /// <summary>
        /// Under Local, Time equals local time; under Host, Time is local time plus the server
        /// offset.
        /// </summary>
        public enum ECurrentTimeAuthority
        {
            Local,
            Host,
        }

        /// <summary>
        /// Clock sources that GetUncachedLocalTime can read; each has its own baseline in
        /// m_appStartupTicks.
        /// </summary>
        public enum GameTimeMethod
        {
            DateTimeUTCNow,
            DateTimeNow,
            RealTimeSinceStartup,
            StopWatch,
        }

        public delegate void OnTimeAuthorityChangedDelegate(ECurrentTimeAuthority newAuthority, double previousTime, double newTime);
        public delegate void OnTimeResyncDelegate(double previousTime, double newTime);

        /// <summary>
        /// Sync request and reply: the client fills ClientSendTime and Counter, and the server adds
        /// ServerSendReplyTime and ServerFrameTime and echoes the rest unchanged.
        /// </summary>
        private class TimeSyncMessage : MessageBase
        {
            public double ClientSendTime;
            public double ServerSendReplyTime;
            public float ServerFrameTime;
            public uint Counter;

            /// <summary>
            /// Reads the fields in the same order that Serialize writes them, so the two methods
            /// must change together.
            /// </summary>
            public override void Deserialize(NetworkReader reader)
            {
                ClientSendTime = reader.ReadDouble();
                ServerSendReplyTime = reader.ReadDouble();
                ServerFrameTime = reader.ReadSingle();
                Counter = reader.ReadUInt32();
            }

            public override void Serialize(NetworkWriter writer)
            {
                writer.Write(ClientSendTime);
                writer.Write(ServerSendReplyTime);
                writer.Write(ServerFrameTime);
                writer.Write(Counter);
            }
        }

        /// <summary>
        /// One sample: half the round trip, and the derived server-minus-client offset.
        /// </summary>
        private struct OffsetEntry
        {
            public double Latency;
            public double Offset;
        }
        #endregion

        #region Initialisation
        public GameTime()
        {
            s_instance = this;
        }

        public static GameTime Instance()
        {
            return s_instance;
        }

        /// <summary>
        /// Restarts the stopwatch and records every clock's baseline together, so each method reads
        /// near zero right after this call. It must run before any time query, because
        /// GetUncachedLocalTime subtracts these baselines.
        /// </summary>
        public override void Initialise()
        {
            int timeMethodCount = EnumUtils.Count<GameTimeMethod>();

            m_stopwatch.Stop();
            m_stopwatch.Reset();
            m_stopwatch.Start();

            m_appStartupTicks = new long[timeMethodCount];
            m_appStartupTicks[(int)GameTimeMethod.DateTimeUTCNow] = Engine.UiCommon.TimeFormatter.ForceGetUTCTime().Ticks;
            m_appStartupTicks[(int)GameTimeMethod.DateTimeNow] = DateTime.Now.Ticks;
            // realtimeSinceStartup is scaled to 100-nanosecond units to share the DateTime tick
            // scale, and it is later divided by the same 1e7.
            m_appStartupTicks[(int)GameTimeMethod.RealTimeSinceStartup] = (long)(UnityEngine.Time.realtimeSinceStartup * 1e7f);
            m_appStartupTicks[(int)GameTimeMethod.StopWatch] = m_stopwatch.ElapsedTicks;

            m_message = new TimeSyncMessage();
            // These buffers are sized once here and reused by the sync path.
            m_offsetEntries = new Queue<OffsetEntry>(GameTime.c_nbSyncEntries);
            m_offsetScratchArray = new double[GameTime.c_nbSyncEntries];

            // Starts in Dynamic with the countdown at a full period; the countdown only runs on
            // frames where a client has net sync enabled, so the first request follows about one
            // period of such frames.
            m_netSyncMode = ENetSyncMode.Dynamic;
            m_networkSyncTickCountdownTimer = c_syncDynamicTickPeriod;
        }
        #endregion

        #region Properties
        public static float DeltaTime { get { return s_deltaTime; } }
        /// <summary>
        /// LocalTime and Time use the stopwatch value cached in Update, while LocalTimeUncached
        /// reads the UTC clock at call time; the sync messages use the uncached value.
        /// </summary>
        public static double LocalTime { get { return s_instance.m_cachedLocalTime; } }
        public static double LocalTimeUncached { get { return s_instance.GetUncachedLocalTime(GameTimeMethod.DateTimeUTCNow); } }
        /// <summary>
        /// Example: a cached local time of 12.0 with an offset of 150.2 gives 162.2.
        /// </summary>
        public static double Time { get { return s_instance.m_cachedLocalTime + s_instance.m_currentOffset; } }
        public static double MonitoredHostTime { get { return s_instance.m_cachedLocalTime + s_instance.m_idealOffset; } }
        public static int NbReliableEntries { get { return s_instance.m_nbReliableEntries; } }
        /// <summary>
        /// Always true under Local authority, since no samples are needed there.
        /// </summary>
        public static bool HaveReceivedEnoughReliableEntries { get { return (s_instance.m_currentTimeAuthority == ECurrentTimeAuthority.Local || s_instance.m_nbReliableEntries >= c_minValidSamples); } }
        public static ECurrentTimeAuthority CurrentTimeAuthority { get { return s_instance.m_currentTimeAuthority; } }

        /// <summary>
        /// Returns seconds since Initialise for the chosen clock by subtracting that clock's
        /// baseline and dividing by its tick rate; an unlisted method returns 0.
        /// </summary>
        public double GetUncachedLocalTime(GameTimeMethod method)
        {
            switch (method)
            {
                case GameTimeMethod.DateTimeNow:
                    // DateTime ticks are 100 ns each, so dividing by 1e7 gives seconds.
                    return (DateTime.Now.Ticks - s_instance.m_appStartupTicks[(int)GameTimeMethod.DateTimeNow]) / 1e7;
                case GameTimeMethod.DateTimeUTCNow:
                    return (Engine.UiCommon.TimeFormatter.ForceGetUTCTime().Ticks - s_instance.m_appStartupTicks[(int)GameTimeMethod.DateTimeUTCNow]) / 1e7;
                case GameTimeMethod.RealTimeSinceStartup:
                    return ((long)(UnityEngine.Time.realtimeSinceStartup * 1e7f) - m_appStartupTicks[(int)GameTimeMethod.RealTimeSinceStartup]) / 1e7;
                case GameTimeMethod.StopWatch:
                    // Stopwatch ticks run at Stopwatch.Frequency per second, which differs between
                    // platforms.
                    return (m_stopwatch.ElapsedTicks - m_appStartupTicks[(int)GameTimeMethod.StopWatch]) / (double)Stopwatch.Frequency;
            }

            return 0.0;
        }
        #endregion

        #region Public API
        /// <summary>
        /// Does nothing if sync is already enabled. Otherwise it registers the handlers, clears old
        /// samples and then picks the authority: the server keeps Local time, and a client switches
        /// to Host with offset 0, which fires m_onTimeAuthorityChanged if the client was Local,
        /// until samples arrive.
        /// </summary>
        public void StartNetworkTime()
        {
            if(!m_isNetSyncEnabled)
            {
                RegisterMessageHandlers();
                m_offsetEntries.Clear();
                m_nbReliableEntries = 0;

                m_isNetSyncEnabled = true;
                if (UnityEngine.Networking.NetworkServer.active)
                {
                    SetCurrentTimeAuthorityAndOffset(ECurrentTimeAuthority.Local);
                }
                else
                {
                    SetCurrentTimeAuthorityAndOffset(ECurrentTimeAuthority.Host);
                }
            }
        }

        /// <summary>
        /// Switching back to Local zeroes both offsets and fires the change callback before the
        /// handlers are removed.
        /// </summary>
        public void StopNetworkTime()
        {
            if(m_isNetSyncEnabled)
            {
                m_isNetSyncEnabled = false;
                SetCurrentTimeAuthorityAndOffset(ECurrentTimeAuthority.Local);
                UnregisterMessageHandlers();
            }
        }

        /// <summary>
        /// Clears the samples and offsets without changing the authority or firing callbacks, so
        /// under Host authority Time falls back to local time at once.
        /// </summary>
        public void ResetNetworkSync()
        {
            m_offsetEntries.Clear();
            m_nbReliableEntries = 0;
            m_currentOffset = 0.0;
            m_idealOffset = 0.0;
        }

        public void SetNetworkSyncMode(ENetSyncMode syncMode)
        {
            m_netSyncMode = syncMode;
        }

        public bool IsNetSyncEnabled()
        {
            return m_isNetSyncEnabled;
        }

        public ENetSyncMode GetNetworkSyncMode()
        {
            return m_netSyncMode;
        }

        /// <summary>
        /// Only read by Update when net sync is off.
        /// </summary>
        public void SetPaused(bool paused)
        {
            m_isPaused = paused;
        }

        #endregion
        #region MonoBehaviour Callbacks
        public override void Update()
        {
            // Frame values are refreshed first, so every later read this frame, including the sync
            // code, sees the same LocalTime.
            s_deltaTime = UnityEngine.Time.deltaTime;
            m_cachedLocalTime = GetUncachedLocalTime(GameTimeMethod.StopWatch);

            if (m_isNetSyncEnabled)
            {
                // only clients need to regularly send sync requests
                if (!UnityEngine.Networking.NetworkServer.active && m_netSyncMode != ENetSyncMode.Disabled)
                {
                    // The request is sent on the frame the countdown reaches zero, and the period
                    // chosen afterwards depends on the current mode.
                    if (m_networkSyncTickCountdownTimer <= 0f)
                    {
                        SendTimeSyncMessage();

                        // reset the timer
                        m_networkSyncTickCountdownTimer = (ENetSyncMode.Dynamic == m_netSyncMode) ? c_syncDynamicTickPeriod : c_syncEmergencyTickPeriod;
                    }
                    else
                    {
                        m_networkSyncTickCountdownTimer -= UnityEngine.Time.deltaTime;
                    }
                }
            }
            else
            {
                // avoid losing time while paused
                if(m_isPaused)
                {
                    // Example: Time was 10.0 at a cached time of 10.0 when pausing; five seconds
                    // later the cached time is 15.0, the offset becomes -5.0 and Time stays at
                    // 10.0. After unpausing the offset stays at -5.0, so Time continues from 10.0
                    // instead of jumping.
                    m_currentOffset = m_lastUnpausedLocalTime - m_cachedLocalTime;
                }
                else
                {
                    m_lastUnpausedLocalTime = m_cachedLocalTime + m_currentOffset;
                }
            }
        }
        #endregion

        #region Internals
        /// <summary>
        /// Three cases act. Going from Local to Host fires the change callback with the local time
        /// and the local time plus the new offset, then applies the offset. Going from Host to
        /// Local fires it with the current host time and the local time, then zeroes both offsets.
        /// Staying Host fires the resync callback with the old and new host times and applies the
        /// offset even if it is unchanged. Staying Local does nothing. Callbacks run before the
        /// fields change, so handlers that read Time still see the old value.
        /// </summary>
        private void SetCurrentTimeAuthorityAndOffset(ECurrentTimeAuthority authority, double offset = 0.0)
        {
            if (m_currentTimeAuthority != authority)
            {
                if (ECurrentTimeAuthority.Local == m_currentTimeAuthority)
                {
                    // switching from local authority to host
                    if (m_onTimeAuthorityChanged != null)
                    {
                        double localTimeAtCallbackStart = LocalTime;
                        double currentHostTime = localTimeAtCallbackStart + offset;
                        m_onTimeAuthorityChanged(authority, localTimeAtCallbackStart, currentHostTime);
                    }

                    m_currentOffset = offset;
                    m_idealOffset = offset;
                }
                else
                {
                    // switching from host authority to local 
                    if (m_onTimeAuthorityChanged != null)
                    {
                        double localTimeAtCallbackStart = LocalTime;
                        double currentHostTime = localTimeAtCallbackStart + m_currentOffset;
                        m_onTimeAuthorityChanged(authority, currentHostTime, localTimeAtCallbackStart);
                    }

                    m_currentOffset = 0.0;
                    m_idealOffset = 0.0;
                }

                m_currentTimeAuthority = authority;
            }
            else if (ECurrentTimeAuthority.Local != m_currentTimeAuthority)
            {
                double localTimeAtCallbackStart = LocalTime;
                double currentHostTime = localTimeAtCallbackStart + m_currentOffset;
                double newHostTime = localTimeAtCallbackStart + offset;

                if (m_onTimeResync != null)
                {
                    m_onTimeResync(currentHostTime, newHostTime);
                }

                m_currentOffset = offset;
                m_idealOffset = offset;
            }
        }

        /// <summary>
        /// Acts only while the NetworkManager is active. The server handler is added only on a
        /// server, and the client handler is added in every case, so a host that is also a client
        /// gets both.
        /// </summary>
        private void RegisterMessageHandlers()
        {
            if(NetworkManager.singleton.isNetworkActive)
            {
                if (NetworkServer.active)
                {
                    NetworkServer.RegisterHandler(c_timeSyncMessageId, OnServerReceiveTimeSyncMessage);
                }

                NetworkManager.singleton.client.RegisterHandler(c_timeSyncMessageId, OnClientReceiveTimeSyncMessage);
            }
        }

        private void UnregisterMessageHandlers()
        {
            if (NetworkManager.singleton.isNetworkActive)
            {
                if (NetworkServer.active)
                {
                    NetworkServer.UnregisterHandler(c_timeSyncMessageId);
                }

                NetworkManager.singleton.client.UnregisterHandler(c_timeSyncMessageId);
            }
        }

        /// <summary>
        /// Stamps the send time with the UTC-based LocalTimeUncached and clears the server reply
        /// time before an unreliable send. Nothing is sent unless the manager is active and enabled
        /// and the client is connected.
        /// </summary>
        private void SendTimeSyncMessage()
        {
            if(NetworkManager.singleton.isActiveAndEnabled)
            {
                m_message.ClientSendTime = LocalTimeUncached;
                m_message.ServerSendReplyTime = 0;
                m_message.Counter = m_TimeSyncSendCounter++;

                if (NetworkManager.singleton.client != null)
                {
                    if (NetworkManager.singleton.client.isConnected)
                    {
                        NetworkManager.singleton.client.SendUnreliable(c_timeSyncMessageId, m_message);
                    }
                }
            }
        }

        /// <summary>
        /// Fills in the server's reply time and frame delta and echoes the message to the sender,
        /// keeping the client's send time and counter.
        /// </summary>
        private void OnServerReceiveTimeSyncMessage(NetworkMessage netMsg)
        {
            netMsg.ReadMessage(m_message);

            m_message.ServerSendReplyTime = LocalTimeUncached;
            m_message.ServerFrameTime = UnityEngine.Time.deltaTime;
            netMsg.conn.SendUnreliable(c_timeSyncMessageId, m_message);
        }

        /// <summary>
        /// Turns a reply into one offset sample. Example: sent at client time 100.0, stamped by the
        /// server at 250.3 and received at client time 100.2, the round trip is 0.2, the latency is
        /// 0.1, the server time at arrival is 250.4 and the offset is 150.2.
        /// </summary>
        private void OnClientReceiveTimeSyncMessage(NetworkMessage netMsg)
        {
            netMsg.ReadMessage(m_message);

            var localTimeAfterReceive = LocalTimeUncached;
            var timeToReceive = localTimeAfterReceive - m_message.ClientSendTime;
            if (timeToReceive > c_emergencySyncThreshold)
            {
                // responses taking this long suggest some severe packet loss - avoid syncing on these messages.
                return;
            }

            // Replies older than the latest accepted one are dropped; a reply with an equal
            // counter is still accepted.
            if (m_message.Counter < m_TimeSyncReceiveCounter)
            {
                return;
            }

            m_TimeSyncReceiveCounter = m_message.Counter;

            // split the latency over both directions, then use the arrival time on the client to derive our offset.
            double latency = timeToReceive * 0.5;
            double serverTimeAtReceive = m_message.ServerSendReplyTime + latency;
            double offset = serverTimeAtReceive - localTimeAfterReceive;

            // remove old entry if at max capacity
            while (m_offsetEntries.Count >= c_nbSyncEntries)
            {
                m_offsetEntries.Dequeue();
            }

            OffsetEntry newEntry;
            newEntry.Latency = latency;
            newEntry.Offset = offset;
            m_offsetEntries.Enqueue(newEntry);

            // The whole window is re-evaluated after every accepted sample.
            UpdateTimeOffset();
        }

        /// <summary>
        /// Reduces the window to one offset. With several samples it sorts a copy, takes the median
        /// and averages only the samples within 0.1 s of it. Example: 1.00, 1.02, 1.05 and 3.0 give
        /// a median of 1.035, so 3.0 is rejected and the result is about 1.0233 with three reliable
        /// entries. An empty window leaves everything unchanged.
        /// </summary>
        private void UpdateTimeOffset()
        {
            // the final offset to sync with is the average of n entries where n is limited to c_nbSyncEntries
            int offsetCount = m_offsetEntries.Count;
            if (offsetCount > 0)
            {
                double finalOffset = 0.0;

                // if only one entry it is used as the offset
                if (offsetCount > 1)
                {
                    int index = 0;
                    foreach (OffsetEntry entry in m_offsetEntries)
                    {
                        m_offsetScratchArray[index] = entry.Offset;
                        ++index;
                    }
                    // Only the first offsetCount slots are sorted, so values left over from a
                    // larger window before a Clear are ignored.
                    Array.Sort(m_offsetScratchArray, 0, offsetCount);

                    // calculate median (average of the two middle values if the count is even)
                    double median;
                    if ((offsetCount & 0x1) == 0)   
                    {
                        // even
                        median = 0.5 * (m_offsetScratchArray[offsetCount / 2] + m_offsetScratchArray[offsetCount / 2 - 1]);
                    }
                    else
                    {
                        // odd
                        median = m_offsetScratchArray[offsetCount / 2];
                    }

                    // calculate average based on any values close enough to the median
                    m_nbReliableEntries = 0;
                    double offsetSum = 0.0;
                    double allSamplesOffsetSum = 0.0;
                    for (int i = 0; i < offsetCount; ++i)
                    {
                        double tmpOffset = m_offsetScratchArray[i];
                        if (Math.Abs(tmpOffset - median) <= c_validSampleThreshold)
                        {
                            offsetSum += tmpOffset;
                            m_nbReliableEntries += 1;
                        }
                        allSamplesOffsetSum += tmpOffset;
                    }
                    // With an odd count the median is itself a sample, so the fallback below only
                    // happens with an even count whose two middle values are more than twice the
                    // threshold apart.
                    if(m_nbReliableEntries > 0)
                    {
                        // arithmetic mean of valid samples
                        finalOffset = offsetSum / m_nbReliableEntries;
                    }
                    else
                    {
                        // arithmetic mean of all samples
                        finalOffset = allSamplesOffsetSum / offsetCount;
                    }
                }
                else
                {
                    // set the final offset to whatever the single entry was
                    finalOffset = m_offsetEntries.Peek().Offset;
                    m_nbReliableEntries = 1;
                }

                UpdateTimeAuthorityWithOffset(finalOffset);
            }
        }

        /// <summary>
        /// Applies the estimate according to the mode. Dynamic applies every estimate, firing a
        /// resync each time. EmergencyUpdateOnly applies one while authority is Local; after that,
        /// it applies one only if it differs by at least 1 s and 8 reliable samples exist. Monitor
        /// only updates m_idealOffset for MonitoredHostTime. Disabled ignores the estimate.
        /// </summary>
        private void UpdateTimeAuthorityWithOffset(double finalOffset)
        {
            switch (m_netSyncMode)
            {
                case ENetSyncMode.Dynamic:
                    SetCurrentTimeAuthorityAndOffset(ECurrentTimeAuthority.Host, finalOffset);
                    break;
                case ENetSyncMode.EmergencyUpdateOnly:
                    if (m_currentTimeAuthority == ECurrentTimeAuthority.Local)
                    {
                        SetCurrentTimeAuthorityAndOffset(ECurrentTimeAuthority.Host, finalOffset);
                    }
                    else
                    {
                        bool emergencyFixRequired = (Math.Abs(finalOffset - m_currentOffset) >= c_emergencySyncThreshold);

                        if(HaveReceivedEnoughReliableEntries && emergencyFixRequired)
                        {
                            SetCurrentTimeAuthorityAndOffset(ECurrentTimeAuthority.Host, finalOffset);
                        }
                    }
                    break;
                case ENetSyncMode.Monitor:
                    m_idealOffset = finalOffset;
                    break;
                case ENetSyncMode.Disabled:
                    break;

            }
        }
        #endregion
    }
}
