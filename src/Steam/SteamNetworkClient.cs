/*
 * Adapts Unity's UNET NetworkClient to a Steam P2P connection. Update flushes the connection's
 * channels each frame while the client is connected. Disconnect detaches and disposes the
 * connection after notifying ClientScene. The HandleExternal methods pass error codes on to the
 * base class's Generate error methods.
 */
using UnityEngine.Networking;
using Player;

namespace Steam
{
	public class SteamNetworkClient : NetworkClient
	{
		public SteamNetworkClient(NetworkConnection connection) : base(connection)
		{
		}

		public override void Update()
		{
			if (UnityEngine.Networking.NetworkClient.active == false)
			{
				return;
			}
			
			SteamNetworkConnection connection = m_Connection as SteamNetworkConnection;
			if (connection != null && m_AsyncConnect == ConnectState.Connected)
			{
				connection.FlushChannels();
			}
		}

		public override void Disconnect()
		{
			SteamNetworkConnection connection = m_Connection as SteamNetworkConnection;
			if (connection == null)
			{
				return;
			}

			// The field is cleared before ClientScene is notified and the connection is disposed,
			// so a second call finds no connection and returns.
			m_Connection = null;
			m_AsyncConnect = ConnectState.Disconnected;
			ClientScene.HandleClientDisconnect(connection);
			if (!connection.IsDisconnected)
			{
				connection.Disconnect();
			}
			connection.Dispose();
		}

		private void HandleExternalReceivedData(NetworkConnection connection)
		{
			if (connection != m_Connection)
			{
				return;
			}
		}

		public void HandleExternalConnectError(byte error)
		{
			GenerateConnectError(error);
		}


		public void HandleExternalDataError(byte error)
		{
			GenerateDataError(error);
		}

		public void HandleExternalDisconnect(byte error)
		{
			GenerateDisconnectError(error);
		}
	}
}
