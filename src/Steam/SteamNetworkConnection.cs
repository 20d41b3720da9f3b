using Multiplayer;
using Player;
using Steamworks;
using UnityEngine.Networking;

namespace Steam
{
	/// <summary>
	/// A connection to one Steam user over Steam's peer to peer packets. The game's two channels
	/// (reliable and unreliable) go out on the Steam channels of the same numbers; the lobby's
	/// control signals and the voice data have Steam channels of their own.
	/// </summary>
	public class SteamNetworkConnection : CommonNetworkConnection
	{
		public const int GameReliableChannel = 0;
		public const int GameUnreliableChannel = 1;
		public const int GroupControlChannel = 2;
		public const int VOIPChannel = 3;

		/// <summary>
		/// Slot 0 counts the reliable game channel and slot 1 the unreliable one.
		/// </summary>
		public ChannelStats[] m_gameChannelStats;

		private CSteamID m_userConnectedTo;
		private bool m_isDisconnected;
		private bool m_establishSent;
		private bool m_establishReceived;

		public SteamNetworkConnection(CSteamID userConnectedTo)
		{
			m_userConnectedTo = userConnectedTo;
			m_gameChannelStats = new ChannelStats[2];
			for (int i = 0; i < m_gameChannelStats.Length; ++i)
			{
				m_gameChannelStats[i] = new ChannelStats();
			}
			address = userConnectedTo.ToString();
		}

		public CSteamID UserConnectedTo
		{
			get { return m_userConnectedTo; }
		}

		public override bool IsLocal
		{
			get { return m_userConnectedTo == SteamUser.GetSteamID(); }
		}

		public override bool IsDisconnected
		{
			get { return m_isDisconnected; }
		}

		/// <summary>
		/// Established once the user's establish signal arrived: the host sends its own only when
		/// it has waited for its members' signals.
		/// </summary>
		public override bool IsEstablished
		{
			get { return m_establishReceived; }
		}

		public void SetEstablishSent()
		{
			m_establishSent = true;
		}

		public void SetEstablishReceived()
		{
			m_establishReceived = true;
		}

		public override PlatformID GetPlatformIDForConnection(IMultiplayerGroupInfo group)
		{
			return new PlatformID(m_userConnectedTo.m_SteamID.ToString());
		}

		/// <summary>
		/// A connection to this user itself hands the bytes straight back, each channel where a
		/// received packet of it goes; any other goes out as a Steam packet, reliable on the
		/// reliable game channel and the control channel.
		/// </summary>
		public override bool TransportSend(byte[] bytes, int numBytes, int channelId, out byte error)
		{
			if (m_isDisconnected)
			{
				error = (byte)NetworkError.WrongConnection;
				return false;
			}

			if (IsLocal)
			{
				error = (byte)NetworkError.Ok;
				byte[] copy = new byte[numBytes];
				System.Array.Copy(bytes, copy, numBytes);
				if (!Groups_Steam.ReceiveLobbyChannel(copy, numBytes, address, channelId))
				{
					TransportRecieve(copy, numBytes, channelId);
				}
				return true;
			}

			EP2PSend sendType = (channelId == GameUnreliableChannel || channelId == VOIPChannel) ? EP2PSend.k_EP2PSendUnreliable : EP2PSend.k_EP2PSendReliable;
			if (!SteamNetworking.SendP2PPacket(m_userConnectedTo, bytes, (uint)numBytes, sendType, channelId))
			{
				error = (byte)NetworkError.NoResources;
				return false;
			}

			if (channelId == GameReliableChannel || channelId == GameUnreliableChannel)
			{
				m_gameChannelStats[channelId].m_bytesSent += numBytes;
			}
			error = (byte)NetworkError.Ok;
			return true;
		}

		/// <summary>
		/// A packet of the game's channels from this user: its messages go to the handlers.
		/// </summary>
		public void TransportRecieve(byte[] bytes, int numBytes, int channelId)
		{
			if (channelId == GameReliableChannel || channelId == GameUnreliableChannel)
			{
				m_gameChannelStats[channelId].m_bytesReceived += numBytes;
			}
			TransportReceive(bytes, numBytes, channelId);
		}

		public void SendVOIPData(byte[] data, uint dataSize)
		{
			byte error;
			TransportSend(data, (int)dataSize, VOIPChannel, out error);
		}

		public override void ForceDisconnect()
		{
			if (m_isDisconnected)
			{
				return;
			}
			m_isDisconnected = true;
			if (!IsLocal)
			{
				SteamNetworking.CloseP2PSessionWithUser(m_userConnectedTo);
			}
			Disconnect();
		}
	}
}
