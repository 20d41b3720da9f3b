using Multiplayer.ControlSignals;
using Steamworks;

namespace Steam
{
	/// <summary>
	/// The two Steam lobbies a player is in: the front end group (the party of friends, which
	/// friends can see and be invited to) and the game group (the lobby of a matched game). It
	/// hands Steam's lobby reports to the group they concern, accepts peer to peer sessions from
	/// the members, and each frame takes in the packets that arrived, by channel: the game's
	/// messages go to the sender's connection, the control signals to the signal processor and
	/// the voice data to the voice chat.
	/// </summary>
	public class Groups_Steam
	{
		private const int c_frontEndGroupMaxMembers = (int)Gameplay.EConstants.MaxEliminationGroupSize;
		private const int c_channelCount = 4;

		private SteamGroupInstance m_frontEndGroup = new SteamGroupInstance(c_frontEndGroupMaxMembers, false);
		private SteamGroupInstance m_gameGroup = new SteamGroupInstance(Player.GameLobbyGroup.MaxGameLobbyGroupSize, true);

		private Callback<LobbyCreated_t> m_lobbyCreated;
		private Callback<LobbyEnter_t> m_lobbyEntered;
		private Callback<LobbyChatUpdate_t> m_lobbyChatUpdate;
		private Callback<LobbyDataUpdate_t> m_lobbyDataUpdate;
		private Callback<LobbyKicked_t> m_lobbyKicked;
		private Callback<P2PSessionRequest_t> m_sessionRequest;

		private byte[] m_packetBuffer = new byte[1024 * 64];

		public SteamGroupInstance SteamFrontEndGroup
		{
			get { return m_frontEndGroup; }
		}

		public SteamGroupInstance SteamGameGroup
		{
			get { return m_gameGroup; }
		}

		public void Initialise()
		{
			m_lobbyCreated = Callback<LobbyCreated_t>.Create((LobbyCreated_t details) =>
			{
				if (!m_frontEndGroup.HandleLobbyCreated(details)) m_gameGroup.HandleLobbyCreated(details);
			});
			m_lobbyEntered = Callback<LobbyEnter_t>.Create((LobbyEnter_t details) =>
			{
				if (!m_frontEndGroup.HandleLobbyEntered(details)) m_gameGroup.HandleLobbyEntered(details);
			});
			m_lobbyChatUpdate = Callback<LobbyChatUpdate_t>.Create((LobbyChatUpdate_t details) =>
			{
				if (!m_frontEndGroup.HandleLobbyChatUpdate(details)) m_gameGroup.HandleLobbyChatUpdate(details);
			});
			m_lobbyDataUpdate = Callback<LobbyDataUpdate_t>.Create((LobbyDataUpdate_t details) =>
			{
				if (!m_frontEndGroup.HandleLobbyDataUpdate(details)) m_gameGroup.HandleLobbyDataUpdate(details);
			});
			m_lobbyKicked = Callback<LobbyKicked_t>.Create((LobbyKicked_t details) =>
			{
				if (!m_frontEndGroup.HandleKicked(details)) m_gameGroup.HandleKicked(details);
			});
			m_sessionRequest = Callback<P2PSessionRequest_t>.Create((P2PSessionRequest_t details) =>
			{
				if (m_frontEndGroup.HandleSessionRequest(details) || m_gameGroup.HandleSessionRequest(details))
				{
					SteamNetworking.AcceptP2PSessionWithUser(details.m_steamIDRemote);
				}
			});
		}

		public void Update()
		{
			m_frontEndGroup.Update();
			m_gameGroup.Update();

			for (int channel = 0; channel < c_channelCount; ++channel)
			{
				uint packetSize;
				while (SteamNetworking.IsP2PPacketAvailable(out packetSize, channel))
				{
					if (packetSize > m_packetBuffer.Length)
					{
						m_packetBuffer = new byte[packetSize];
					}

					uint bytesRead;
					CSteamID sender;
					if (!SteamNetworking.ReadP2PPacket(m_packetBuffer, (uint)m_packetBuffer.Length, out bytesRead, out sender, channel))
					{
						break;
					}

					if (!ReceiveLobbyChannel(m_packetBuffer, (int)bytesRead, sender.ToString(), channel))
					{
						byte[] packet = new byte[bytesRead];
						System.Buffer.BlockCopy(m_packetBuffer, 0, packet, 0, (int)bytesRead);
						if (!m_frontEndGroup.HandleDataRead(packet, bytesRead, sender, channel))
						{
							m_gameGroup.HandleDataRead(packet, bytesRead, sender, channel);
						}
					}
				}
			}
		}

		/// <summary>
		/// Hands a packet of the lobby's own channels on: the control signals to the signal
		/// processor and the voice data to the voice chat. False for the game's channels.
		/// </summary>
		public static bool ReceiveLobbyChannel(byte[] packet, int numBytes, string sender, int channel)
		{
			switch (channel)
			{
			case SteamNetworkConnection.GroupControlChannel:
				SignalProcessor.ReceiveControlSignalData(packet, numBytes, sender);
				return true;
			case SteamNetworkConnection.VOIPChannel:
				if (VOIP.VOIPGameModule.Instance() != null)
				{
					VOIP.VOIPGameModule.Instance().OnReceivedVoiceData(packet, (uint)numBytes);
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// True when this user is among the members of the lobby.
		/// </summary>
		public static bool CheckIsSelfInLobby(ulong lobbyId)
		{
			CSteamID lobby = new CSteamID(lobbyId);
			CSteamID self = SteamUser.GetSteamID();
			int memberCount = SteamMatchmaking.GetNumLobbyMembers(lobby);
			for (int i = 0; i < memberCount; ++i)
			{
				if (SteamMatchmaking.GetLobbyMemberByIndex(lobby, i) == self)
				{
					return true;
				}
			}
			return false;
		}
	}
}
