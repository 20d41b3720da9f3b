using System.Collections.Generic;
using Steamworks;
using UnityEngine.Networking;

namespace Steam
{
	/// <summary>
	/// The connections of a lobby, one a Steam user, in the order they were made.
	/// </summary>
	public class SteamNetworkConnectionPool
	{
		public delegate void SteamConnectionCallback(NetworkConnection connection);

		private List<SteamNetworkConnection> m_connections = new List<SteamNetworkConnection>();

		public SteamNetworkConnection GetConnection(CSteamID user)
		{
			int count = m_connections.Count;
			for (int i = 0; i < count; ++i)
			{
				if (m_connections[i].UserConnectedTo == user)
				{
					return m_connections[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Makes the connection to the user unless there is one.
		/// </summary>
		public SteamNetworkConnection CreateConnection(CSteamID user)
		{
			SteamNetworkConnection connection = GetConnection(user);
			if (connection == null)
			{
				connection = new SteamNetworkConnection(user);
				m_connections.Add(connection);
			}
			return connection;
		}

		/// <summary>
		/// Drops the connection to the user, closing the link.
		/// </summary>
		public void RemoveConnection(CSteamID user)
		{
			SteamNetworkConnection connection = GetConnection(user);
			if (connection != null)
			{
				m_connections.Remove(connection);
				connection.ForceDisconnect();
				connection.Dispose();
			}
		}

		public void ClearConnections()
		{
			for (int i = m_connections.Count - 1; i >= 0; --i)
			{
				RemoveConnection(m_connections[i].UserConnectedTo);
			}
		}

		public int GetNumConnections()
		{
			return m_connections.Count;
		}

		/// <summary>
		/// Calls back with each connection; a copy of the list is walked, so the callback may
		/// change the pool.
		/// </summary>
		public void ForAllConnections(SteamConnectionCallback callback)
		{
			SteamNetworkConnection[] connections = m_connections.ToArray();
			for (int i = 0; i < connections.Length; ++i)
			{
				callback(connections[i]);
			}
		}
	}
}
