// Stand-in for the engine's UnityEngine.Networking.HostTopology: the connection config a host uses
// and how many connections it takes.
namespace UnityEngine.Networking
{
    public class HostTopology
    {
        private readonly ConnectionConfig m_DefConfig;
        private readonly int m_MaxDefConnections;

        public HostTopology(ConnectionConfig defaultConfig, int maxDefaultConnections)
        {
            m_DefConfig = defaultConfig;
            m_MaxDefConnections = maxDefaultConnections;
        }

        public ConnectionConfig DefaultConfig
        {
            get { return m_DefConfig; }
        }

        public int MaxDefaultConnections
        {
            get { return m_MaxDefConnections; }
        }
    }
}
