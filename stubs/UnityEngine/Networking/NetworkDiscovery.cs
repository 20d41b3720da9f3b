// Stand-in for the engine's UnityEngine.Networking.NetworkDiscovery: finds games on the local
// network. Broadcasts are in-process: a server broadcasts its broadcastData on its broadcastPort
// every broadcastInterval milliseconds, and every running client on the same port hears it in
// OnReceivedBroadcast, from this machine.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public class NetworkDiscovery : MonoBehaviour
    {
        private static readonly List<NetworkDiscovery> s_running = new List<NetworkDiscovery>();

        private const string c_localAddress = "localhost";
        private const int c_maxDataLength = 1024;

        private int m_BroadcastPort = 47777;
        private int m_BroadcastInterval = 1000;
        private string m_BroadcastData = "HELLO";
        private int m_HostId = -1;
        private bool m_Running;
        private bool m_IsServer;
        private bool m_IsClient;
        private float m_NextBroadcastTime;

        public int broadcastPort
        {
            get { return m_BroadcastPort; }
            set { m_BroadcastPort = value; }
        }

        public string broadcastData
        {
            get { return m_BroadcastData; }
            set { m_BroadcastData = value; }
        }

        public bool running
        {
            get { return m_Running; }
            set { m_Running = value; }
        }

        public bool isServer
        {
            get { return m_IsServer; }
            set { m_IsServer = value; }
        }

        public bool isClient
        {
            get { return m_IsClient; }
            set { m_IsClient = value; }
        }

        /// <summary>Gets ready to broadcast or listen; false when the data is too long to send.</summary>
        public bool Initialize()
        {
            if (m_BroadcastData.Length >= c_maxDataLength)
            {
                Debug.LogError("NetworkDiscovery: the broadcast data is longer than a broadcast carries");
                return false;
            }
            m_HostId = 0;
            return true;
        }

        public bool StartAsClient()
        {
            if (m_HostId == -1 || m_Running)
                return false;
            m_IsClient = true;
            Run();
            return true;
        }

        public bool StartAsServer()
        {
            if (m_HostId == -1 || m_Running)
                return false;
            m_IsServer = true;
            Run();
            m_NextBroadcastTime = Time.unscaledTime;
            return true;
        }

        private void Run()
        {
            m_Running = true;
            s_running.Add(this);
            NetworkUpdater.Ensure();
        }

        public void StopBroadcast()
        {
            if (m_HostId == -1 || !m_Running)
                return;
            s_running.Remove(this);
            m_Running = false;
            m_IsServer = false;
            m_IsClient = false;
            m_HostId = -1;
        }

        /// <summary>Called on a client for each broadcast it hears.</summary>
        public virtual void OnReceivedBroadcast(string fromAddress, string data)
        {
        }

        /// <summary>Called each frame: servers whose interval has passed broadcast to the clients on their port.</summary>
        internal static void UpdateAll()
        {
            float now = Time.unscaledTime;
            foreach (NetworkDiscovery server in s_running.ToArray())
            {
                if (server == null || !server.m_IsServer || now < server.m_NextBroadcastTime)
                    continue;
                server.m_NextBroadcastTime = now + server.m_BroadcastInterval / 1000.0f;
                foreach (NetworkDiscovery client in s_running.ToArray())
                {
                    if (client != null && client.m_Running && client.m_IsClient && client.m_BroadcastPort == server.m_BroadcastPort)
                        client.OnReceivedBroadcast(c_localAddress, server.m_BroadcastData);
                }
            }
        }

        private void OnDestroy()
        {
            s_running.Remove(this);
        }
    }
}
