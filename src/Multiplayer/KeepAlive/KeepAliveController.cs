using System;
using System.Collections.Generic;
using Engine;
using Engine.UiCommon;
using Multiplayer;
using Multiplayer.ControlSignals;
using UI;
using UnityEngine.Networking;
using UnityEngine;
using Gameplay;
using Steam;

namespace Multiplayer.KeepAlive
{
	/// <summary>
	/// A class that tracks keep alive channels to ensure they are active and functioning correctly.
	/// </summary>
	public class KeepAliveController
	{
		/// <summary>
		/// Create a new version of this class.
		/// </summary>
		/// <param name="ownerConnection">The owner of this keep alive.</param>
		public KeepAliveController(CommonNetworkConnection ownerConnection)
		{
			m_ownerConnection = ownerConnection;
			m_lobby = null;
			m_channels = new Dictionary<KeepAliveChannelType, KeepAliveChannel>();
		}
		
		/// <summary>
		/// The lobby that is involved with this keep alive.
		/// </summary>
		public Player.LobbyGroup Lobby
		{
			get
			{
				return m_lobby;
			}
			set
			{
				m_lobby = value;
			}
		}

		/// <summary>
		/// All of the keep alive channels
		/// </summary>
		private Dictionary<KeepAliveChannelType, KeepAliveChannel> m_channels;

		/// <summary>
		/// Add a new type of keep alive to this system.
		/// </summary>
		/// <param name="channelType">The channel type you want to add. If it already exists then this function will just return.</param>
		/// <param name="timeOut">Once this amount of time has expired without a message being received a disconnect will occur.</param>
		/// <param name="timeBetweenSend">How frequently messages will be sent if the connection is live.</param>
		public void AddKeepAliveChannel(KeepAliveChannelType channelType, float timeOut, float timeBetweenSend)
		{
			if (!m_channels.ContainsKey(channelType))
			{
				m_channels.Add(channelType, new KeepAliveChannel(timeOut, timeBetweenSend));
			}
		}

		/// <summary>
		/// Retrieve a keep alive channel.
		/// </summary>
		/// <param name="channelType">The channel type you want</param>
		/// <returns>The channel type you want or NULL is it doesn't exist.</returns>
		public KeepAliveChannel GetChannel(KeepAliveChannelType channelType)
		{
			if (m_channels.ContainsKey(channelType))
			{
				return m_channels[channelType];
			}
			
			return null;
		}

		/// <summary>
		/// Update all the keep alive channels and check for errors. This should be called every frame.
		/// </summary>
		public void Update()
		{
			// A change in whether checks are needed resets every channel, so a peer that just
			// became checkable is not timed out against stale timestamps.
			bool isLiveCheckNeeded = NeedsToBeKeptAlive();
			if (m_wasNeeded != isLiveCheckNeeded)
			{
				Reset();
				m_wasNeeded = isLiveCheckNeeded;
			}
			
			if (!isLiveCheckNeeded)
				return;
			
			float currentTime = (float)GameTime.LocalTime;
			Dictionary<KeepAliveChannelType, KeepAliveChannel>.Enumerator enumerator = m_channels.GetEnumerator();
			while(enumerator.MoveNext())
			{
				KeepAliveChannelType channelType = enumerator.Current.Key;
				KeepAliveChannel channel = enumerator.Current.Value;

				// Only a lobby member starts pings; other roles only answer them in Receive, so
				// each pair has one side driving the exchange.
				if (m_lobby.GroupState == GroupState.Member && currentTime > channel.TimestampSent + channel.TimeBetweenSend)
				{
					// Stamped before sending so the next ping waits a full TimeBetweenSend even if
					// this send fails.
					channel.TimestampSent = (float)GameTime.LocalTime;

					// Send a message off to the receiving client.
					long timeSent = TimeFormatter.ForceGetUTCTime().Ticks;
					Send(channelType, timeSent, false);						
				}
				
				// If we are out of time, disconnect!
				if (currentTime > channel.TimestampReceived + channel.Timeout)
				{
					if (m_ownerConnection != null)
					{
						// The flag is always set on timeout, but only connections involving the
						// lobby leader are torn down here.
						m_ownerConnection.KeepAliveFailed = true;
						
						if (m_ownerConnection.IsLeaderInvolved(m_lobby))
						{
							ForceDisconnect(channelType);
						}
					}
					// One failed channel is enough; the remaining channels are not checked this
					// frame.
					break;
				}
			}
		}
		
		/// <summary>
		/// Reset all of the keep alive channels timers.
		/// </summary>
		public void Reset()
		{
			Dictionary<KeepAliveChannelType, KeepAliveChannel>.Enumerator enumerator = m_channels.GetEnumerator();
			while(enumerator.MoveNext())
			{
				KeepAliveChannelType channelType = enumerator.Current.Key;
				KeepAliveChannel channel = enumerator.Current.Value;
				channel.Reset();
			}
		}

		/// <summary>
		/// Receive a message from the other side.
		/// </summary>
		/// <param name="channelType">The reason we have received this message.</param>
		/// <param name="timeSent">The time this message was sent.</param>
		/// <param name="pingReply">this message was a reply to our previous ping.</param>
		public void Receive(KeepAliveChannelType channelType, long timeSent, bool pingReply)
		{
			// Messages arriving before the controller is tied to a lobby are ignored, since a
			// reply would need the lobby ID.
			if (m_lobby == null)
				return;
			
			KeepAliveChannel channel = GetChannel(channelType);
			if (channel == null)
				return;
			
			// A ping that is not a reply leaves the ping at -1 but still refreshes the receive
			// time, so either side's traffic keeps the channel alive.
			long ping = -1;
			if (pingReply)
			{
				long timeReceived = TimeFormatter.ForceGetUTCTime().Ticks;
				// Ticks are 100 ns, so a difference of 450000 ticks gives 45 ms.
				ping = (timeReceived - timeSent) / TimeSpan.TicksPerMillisecond;
			}
			
			channel.Set(ping);
			if (!pingReply)
			{
				// The sender's original timestamp is echoed back so the sender can measure the
				// round trip.
				Send(channelType, timeSent, true);
			}
		}
		
		/// <summary>
		/// Shared static instances are refilled before each send, so sends must not overlap across
		/// threads.
		/// </summary>
		protected static readonly KeepAliveSignal s_keepAliveSignal = new KeepAliveSignal();
		protected static readonly KeepAliveMessage s_keepAliveMessage = new KeepAliveMessage();
		
		private void Send(KeepAliveChannelType channelType, long timeSent, bool pingReply)
		{
			switch (channelType)
			{
				case KeepAliveChannelType.GameReliable:
					s_keepAliveMessage.m_timeSent = timeSent;
					s_keepAliveMessage.m_pingReply = pingReply;
					// The game reliable channel is sent under the KeepAlive message type.
					m_ownerConnection.Send((short)MessageType.KeepAlive, s_keepAliveMessage);
					break;
				case KeepAliveChannelType.SignalReliable:
					s_keepAliveSignal.m_timeSent = timeSent;
					s_keepAliveSignal.m_pingReply = pingReply;
					SignalProcessor.SendControlSignal(s_keepAliveSignal, m_ownerConnection, m_lobby.LobbyID);
					break;
				default:
					break;
			}
		}
		
		/// <summary>
		/// Outputs the last ping and time stamp received for UI stats.
		/// </summary>
		public string OutputChannel(KeepAliveChannelType channelType, bool pingReply, bool includeConnectionName)
		{
			string connectionName = string.Empty;
			if (includeConnectionName)
			{
				string otherConnectionName = "Unknown";
				SteamNetworkConnection steamConnection = m_ownerConnection as SteamNetworkConnection;
				otherConnectionName = Steamworks.SteamFriends.GetFriendPersonaName(steamConnection.UserConnectedTo); 
				connectionName = string.Format(" Connection: {0}", otherConnectionName);
			}
			
			// Check the control link.
			KeepAliveChannel channel = GetChannel(channelType);
			if (channel == null)			
				return string.Format("[{0}{1} Null]", channelType, connectionName);
			
			// Channels that are not being checked report Off rather than showing stale ping and
			// age values.
			if (!NeedsToBeKeptAlive())
				return string.Format("[{0}{1} Off]", channelType, connectionName);

			float currentTime = (float)GameTime.LocalTime;
			
			float deltaTimeReceived = currentTime - channel.TimestampReceived;
			string timestampReceived = deltaTimeReceived.ToString("0.00");
			string ping = channel.Ping.ToString();
			string pingString = pingReply ? "R" : string.Empty;
			return string.Format("[{0}{1}{2} Ping:{3:0.00}ms Diff:{4:0.00}s]", (int)channelType, pingString, connectionName, ping, timestampReceived);
		}

		/// <summary>
		/// Does this connection need to be kept alive.
		/// </summary> 
		public bool NeedsToBeKeptAlive()
		{
			// No checks happen unless the lobby is active with keep alives and error checks both
			// on.
			if (m_lobby == null || !m_lobby.KeepAlivesEnabled)
				return false;
			
			// Local and already disconnected connections never need pinging.
			bool connectionNeedsChecking = m_ownerConnection != null && !m_ownerConnection.IsDisconnected && !m_ownerConnection.IsLocal;
			if (!connectionNeedsChecking)
				return false;
			
			if(m_ownerConnection.IsLeaderInvolved(m_lobby) || m_ownerConnection.IsInitialisedForPeerToPeer)
				return true;
			
			return false;
		}

		/// <summary>
		/// Forcibly disconnect connection and remove leader if needbe.
		/// </summary> 
		public void ForceDisconnect(KeepAliveChannelType channelType)
		{
			SteamNetworkConnection steamConnection = m_ownerConnection as SteamNetworkConnection;
			// The owner connection is cast to a Steam connection and disconnected directly.
			steamConnection.ForceDisconnect();
		}
		
		/// <summary>
		/// The owner of this keep alive.
		/// </summary>
		private CommonNetworkConnection m_ownerConnection;
		
		/// <summary>
		/// The lobby that this is active in.
		/// </summary>
		private Player.LobbyGroup m_lobby;
		/// <summary>
		/// Store disconnected state to detect changes and reset keep alive timer.
		/// </summary>
		private bool m_wasNeeded;
	}
	
	
	/// <summary>
	/// How to deal with keep alive messages.
	/// </summary>
	public class KeepAliveMessage : MessageBase
	{
		/// <summary>
		/// The time that this messages was sent.
		/// </summary>
		public long m_timeSent;

		/// <summary>
		/// Is this a ping reply.
		/// </summary>
		public bool m_pingReply;
		
		/// <summary>
		/// Serialize the signal.
		/// </summary>
		public override void Serialize(NetworkWriter writer)
		{
			writer.Write(m_timeSent);
			writer.Write(m_pingReply);
		}

		/// <summary>
		/// Deserialize the signal.
		/// </summary>
		public override void Deserialize(NetworkReader reader)
		{
			// Read order must match Serialize: a 64 bit time followed by a bool.
			m_timeSent = reader.ReadInt64();
			m_pingReply = reader.ReadBoolean();
		}
		
		/// <summary>
		/// The callback method for receiving the signal.
		/// </summary>
		public static void OnReceived(NetworkMessage netMsg)
		{
			KeepAliveMessage message = netMsg.ReadMessage<KeepAliveMessage>();

			// The reply is routed to the keep alive controller owned by the connection it arrived
			// on.
			CommonNetworkConnection connection = netMsg.conn as CommonNetworkConnection;
			connection.KeepAlive.Receive(KeepAliveChannelType.GameReliable, message.m_timeSent, message.m_pingReply);
		}
	}
}
