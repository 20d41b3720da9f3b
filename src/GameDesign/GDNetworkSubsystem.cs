using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;
using System;

using Engine;
using Player;
using Gameplay;
using Multiplayer;

namespace GameDesign
{
	/// <summary>
	/// 	Sends and receives GD object network messages between the host and the clients,
	///		either directly peer to peer or relayed through the host.
	///	</summary>
	public class GDNetworkSubsystem : GameSubsystem
	{
		// ***********************************************************************
		//	PUBLIC MEMBERS
		// ***********************************************************************

		// *************************************
		//	Singleton object
		// *************************************

		public static GDNetworkSubsystem Instance()
		{
			return s_instance;
		}

		// ***********************************************************************
		//	PRIVATE ENUMERATIONS
		// ***********************************************************************

		private enum ERecipient : byte
		{
			All = 0, 
			AllExceptSender = 1, 
			Owner = 2, 
			DirectToPeer = 3, 
		}

		// ***********************************************************************
		//	PRIVATE DATA MEMBERS
		// ***********************************************************************

		private const short GD_OBJECT_MESSAGE_TYPE = 51;

		private static GDNetworkSubsystem			s_instance;

		private NetworkUtils.Writer					m_writer;
		private NetworkUtils.Reader					m_reader;
		private GDObjectMessage						m_syncMessage;

		private Dictionary<GDEntrantObject, NetworkConnection>  m_serverToClientConnections;
		private Dictionary<GDEntrantObject, CommonNetworkConnection> m_peerToPeerConnections;

		private NetworkInstanceId[] m_relayIDs = new NetworkInstanceId[12];
		private int m_relayCount;

		public static readonly int PEER_TO_PEER_RELIABLE_CHANNEL = 2;
		public static readonly int PEER_TO_PEER_UNRELIABLE_CHANNEL = 3;

		// ***********************************************************************
		//	CONSTRUCTORS / DESTRUCTORS
		// ***********************************************************************

		public GDNetworkSubsystem()
		{
			s_instance = this;
		}

		public override void OnDestroy()
		{
			// Unregister the message handlers.
			UnregisterNetworkMessageHandlers();
			s_instance = null;
		}

		// ***********************************************************************
		//	PUBLIC FUNCTIONS
		// ***********************************************************************

		/// <summary>
		///		Initialise.
		/// </summary>
		public override void Initialise()
		{
			base.Initialise();

			// Create readers / writers.
			m_writer = new NetworkUtils.Writer();
			m_reader = new NetworkUtils.Reader();

			// Create a GD sync message wrapper.
			m_syncMessage = new GDObjectMessage();

			// Dictionaries to map entrants to connections
			m_serverToClientConnections = new Dictionary<GDEntrantObject, NetworkConnection>();
			m_peerToPeerConnections = new Dictionary<GDEntrantObject, CommonNetworkConnection>();

			RegisterNetworkMessageHandlers();
		}
 
		/// <summary>
		///     Client/Host only
		/// </summary>
		public void RegisterNetworkMessageHandlers()
		{
			if(NetworkManager.singleton.isNetworkActive)
			{
				if(NetworkServer.active)
				{
					NetworkServer.RegisterHandler(GD_OBJECT_MESSAGE_TYPE, OnServerReceivesGDObject);
				}

				NetworkManager.singleton.client.RegisterHandler(GD_OBJECT_MESSAGE_TYPE, OnClientReceivesGDObject);
			}

		}

		/// <summary>
		///     Unregister the message handlers, if network active
		/// </summary>
		public void UnregisterNetworkMessageHandlers()
		{
			if(NetworkManager.singleton.isNetworkActive)
			{
				if(NetworkServer.active)
				{
					NetworkServer.UnregisterHandler(GD_OBJECT_MESSAGE_TYPE);
				}

				NetworkManager.singleton.client.UnregisterHandler(GD_OBJECT_MESSAGE_TYPE);
			}
		}

		// ***********************
		
		/// <summary>
		///     Server receives network messages from client.
		/// </summary>
		/// <param name="netMsg"></param>
		private void OnServerReceivesGDObject(NetworkMessage netMsg)
		{
			netMsg.ReadMessage<GDObjectMessage>(m_syncMessage);

			ProcessServerReceivedMessage(netMsg.msgType, netMsg.channelId, netMsg.conn );
		}

		/// <summary>
		///     Server: Processes messages the server has received from a client.
		/// </summary>
		/// <param name="connection">The NetworkConnection that received the message. Will be null for messages sent from the server.</param>
		private void ProcessServerReceivedMessage( short messageType, int channelId, NetworkConnection connection)
		{
			// A non-zero relay count means the sender already delivered peer to peer where it
			// could, so only the listed recipients are served here and the Recipient switch is
			// skipped.
			if( m_syncMessage.RelayCount > 0 )
			{
				ProcessServerRelayMessage( messageType, channelId, connection );
				return;
			}

			// Every branch below sends or reads the shared m_syncMessage, so it must not be
			// refilled until this method returns.
			switch (m_syncMessage.Recipient)
			{
				case ERecipient.All:
				{
					// Send message to all NetworkConnections in the List<NetworkConnection> connections.
					NetworkServer.SendByChannelToAll(messageType, m_syncMessage, channelId );
				}
				break;

				case ERecipient.AllExceptSender:
				{
					// Iterate through the server's NetworkConnections and send to all that are not equal to connection.
					var connections = NetworkServer.connections;
					int count = connections.Count;
					for (int i = 0; i < count; ++i)
					{
						NetworkConnection c = connections[i];
						if (c != null)
						{
							if (c != connection)
							{
								c.SendByChannel(messageType, m_syncMessage, channelId);
							}
						}
					}
				}
				break;

				case ERecipient.Owner:
				{
					// The reader is pointed at the payload before the owner check so the local
					// delivery below reads from the start of Data.
					m_reader.Replace(m_syncMessage.Data);
					GDObject obj = GDObjectRegistry.GetObject(m_syncMessage.ObjectUID);
					if( obj != null && obj.Networking != null)
					{
						GDEntrantObject ownerEntrant = obj.Networking.OwnerEntrant;

						// A remote owner gets the message forwarded; an owner controlled on this
						// machine, or an object with no owner, has it handled here.
						if( ownerEntrant != null && !ownerEntrant.IsLocallyControlled)
						{
							NetworkConnection c = GetServerToClientConnectionForEntrant(ownerEntrant);
							if (c != null)
							{
								c.SendByChannel(messageType, m_syncMessage, channelId);
							}
						}
						else
						{
							m_reader.Replace(m_syncMessage.Data);
							if( obj != null && obj.Networking != null)
							{
								obj.Networking.OnReceiveMessage( m_syncMessage.Command, m_reader );
							}
						}
					}
				}
				break;
				
				case ERecipient.DirectToPeer:
				{
					// Direct to P2P only happens on the Host.  It nevers needs to be relayed
					DeliverMessageLocally();
				}
				break;
			}
		}


		/// <summary>
		/// Server: forwards a message to each network id in its relay list. Ids with no persona or
		/// entrant are skipped, and a recipient whose connection is not found is dropped rather
		/// than retried.
		/// </summary>
		private void ProcessServerRelayMessage( short messageType, int channelId, NetworkConnection senderConnection )
		{
			PersonaManager personaManager = PersonaManager.Instance();			
			if( personaManager == null)
			{
				return;
			}

			// Get the Entrant System.
			EntrantSystem entrantSystem = EntrantSystem.Instance();
			if (entrantSystem == null)
			{
				return;
			}

			// Iterate through all the relay ids in the message
			for( int idx = 0; idx < m_syncMessage.RelayCount; ++idx )
			{
				uint networkID = m_syncMessage.RelayRecipientNetId[ idx ];

				// Get the persona from the network id
				Persona persona = personaManager.GetPersonaForNetworkID( networkID );
				if( persona == null)
				{
					continue;
				}

				// Get the entrant for the persona
				GDEntrantObject entrant = entrantSystem.GetEntrantForPersona( persona );

				if( entrant == null )
				{
					continue;
				}

				NetworkConnection recipientConnection = null;

				if( entrant.IsLocallyControlled )
				{
					// It's locally controlled, so just deliver to self.
					DeliverMessageLocally();
				}
				else
				{
					// Get server to client connection
					recipientConnection = GetServerToClientConnectionForEntrant( entrant );			
					if (recipientConnection != null)
					{
						// The relay list can include the sender's own entrant, so AllExceptSender
						// is enforced again here.
						if( ( m_syncMessage.Recipient == ERecipient.AllExceptSender ) &&
						    ( senderConnection == recipientConnection ) )
						{
							// Skip the sender
							continue;
						}
						recipientConnection.SendByChannel(messageType, m_syncMessage, channelId);
					}
				}
			}
		}


		/// <summary>
		///		Client: Gets the cached P2P connection between this client and the entrant, finding it if not yet cached.
		///		The original Connections are retrieved from the Persona Manager.
		/// </summary>
		private CommonNetworkConnection GetPeerToPeerConnectionForEntrant(GDEntrantObject entrant)
		{
			GameLobbyGroup gameLobby = PersonaManager.Instance().GameLobby;
			// We can only use P2P if the game is active, i.e. in a level
			if( !gameLobby.IsActive )
			{
				return null;
			}

			// No P2P during outro
			if( gameLobby.InOutro )
			{
				return null;
			}

			CommonNetworkConnection peerToPeerConnectionForEntrant;
			if (m_peerToPeerConnections.TryGetValue(entrant, out peerToPeerConnectionForEntrant))
			{
				// Is it still up?
				if (peerToPeerConnectionForEntrant.KeepAliveFailed)
				{
					peerToPeerConnectionForEntrant = null;
				}
			}
			else
			{
				// Search all the connections
				peerToPeerConnectionForEntrant = ForceGetPeerToPeerConnectionForEntrant(entrant);
				if( peerToPeerConnectionForEntrant != null )
				{
					m_peerToPeerConnections.Add(entrant, peerToPeerConnectionForEntrant);
				}
			}

			return peerToPeerConnectionForEntrant;
		}

		/// <summary>
		///		Client: Searches all the P2P connections to this client
		/// </summary>
		private CommonNetworkConnection ForceGetPeerToPeerConnectionForEntrant(GDEntrantObject entrant)
		{
			GameLobbyGroup group = PersonaManager.Instance().GameLobby;

			List<GroupMember> members = group.InternalMembers;
			int membersCount = members.Count;

			for (int i = 0; i < membersCount; ++i)
			{
				var connection = members[i].NetworkConnection() as CommonNetworkConnection;
				if (connection != null)
				{
					Player.PlatformID platformIDFromConnectionID = connection.GetPlatformIDForConnection(group.GetPlatformGroup());
					if (entrant.Persona.PlatformID.Value == platformIDFromConnectionID.Value)
					{
						if (!connection.IsInitialisedForPeerToPeer)
						{
							connection.InitialisePeerToPeerConnection(group);
						}
						if(connection.KeepAliveFailed )
						{
							return null;
						}
						if( !connection.IsInitialisedForPeerToPeer )
						{
							return null;
						}
						return connection;
					}
				}
			}

			return null;
		}


		/// <summary>
		///		Server: Gets the cached normal connection between this Host and the entrant's client, finding it if not yet cached.
		/// </summary>
		private NetworkConnection GetServerToClientConnectionForEntrant(GDEntrantObject entrant)
		{
			// We can only use this if the game is active, i.e. in a level
			GameLobbyGroup gameLobby = PersonaManager.Instance().GameLobby;
			if( !gameLobby.IsActive )
			{
				return null;
			}

			// No network updates during outro
			if( gameLobby.InOutro )
			{
				return null;
			}

			NetworkConnection serverToClientConnectionForEntrant;
			if (!m_serverToClientConnections.TryGetValue(entrant, out serverToClientConnectionForEntrant))
			{
				// Search all the connections
				serverToClientConnectionForEntrant = ForceGetServerToClientConnectionForEntrant(entrant);
				if( serverToClientConnectionForEntrant != null )
				{
					m_serverToClientConnections.Add(entrant, serverToClientConnectionForEntrant);
				}
			}

			return serverToClientConnectionForEntrant;
		}


		/// <summary>
		///		Server: Searches all the normal connections between this Host and the client(s).
		/// </summary> 
		private NetworkConnection ForceGetServerToClientConnectionForEntrant(GDEntrantObject entrant)
		{
			// We can't use network ID because the client that owns the entrant module does not know that
			// value, so use the player controller instead...
			GameObject localRepresentation = NetworkServer.FindLocalObject(entrant.Persona.NetworkInstanceId);

			if( localRepresentation != null)
			{
				int connectionsCount = NetworkServer.connections.Count;
				for (int i = 0; i < connectionsCount; ++i)
				{
					NetworkConnection conn = NetworkServer.connections[i];
					if( conn != null )
					{
						for( int j=0; j<conn.playerControllers.Count; ++j)
						{
							if( conn.playerControllers[j].IsValid && conn.playerControllers[j].gameObject == localRepresentation )
							{
								return conn;
							}
						}
					}
				}
			}			

			return null;
		}

		/// <summary>
		/// Hands the payload in m_syncMessage to the target object's networking handler; an unknown
		/// object id is ignored.
		/// </summary>
		private void DeliverMessageLocally()
		{
			m_reader.Replace(m_syncMessage.Data);
			GDObject obj = GDObjectRegistry.GetObject(m_syncMessage.ObjectUID);
			if( obj != null && obj.Networking != null)
			{
				obj.Networking.OnReceiveMessage( m_syncMessage.Command, m_reader );
			}
		}

		/// <summary>
		///     Client: Receives messages from the server.
		/// </summary>
		/// <param name="netMsg"></param>
		public void OnClientReceivesGDObject( NetworkMessage netMsg)
		{
			netMsg.ReadMessage<GDObjectMessage>(m_syncMessage);

			// Find the object
			m_reader.Replace(m_syncMessage.Data);
			GDObject obj = GDObjectRegistry.GetObject(m_syncMessage.ObjectUID);
			if( obj != null && obj.Networking != null)
			{
				obj.Networking.OnReceiveMessage( m_syncMessage.Command, m_reader );
			}
		}

		/// <summary>
		///		Convenience
		/// </summary>
		public NetworkUtils.Writer StartGDObjectMessage()
		{
			m_writer.Clear();
			return m_writer;			
		}

		/// <summary>
		///		Convenience
		/// </summary>
		public void SendGDObjectMessageToAll(GDObject obj, NetworkUtils.Writer writer, uint command, int channel)
		{
			SendGDObjectMessage( obj, ERecipient.All, writer, command, channel);
		}

		/// <summary>
		///		Convenience
		/// </summary>
		public void SendGDObjectMessageToAllOthers(GDObject obj, NetworkUtils.Writer writer, uint command, int channel)
		{
			SendGDObjectMessage( obj, ERecipient.AllExceptSender, writer, command, channel);
		}

		/// <summary>
		///		Convenience
		/// </summary>
		public void SendGDObjectMessageToOwner(GDObject obj, NetworkUtils.Writer writer, uint command, int channel)
		{
			SendGDObjectMessage( obj, ERecipient.Owner, writer, command, channel);
		}

		/// <summary>
		///     Send a message containing GD network data (GDSyncMessage) from the server to clients or from a client to the server.
		/// </summary>
		/// <param name="obj">GD Network update initiator.</param>
		/// <param name="recipient">Defines who the message is for and whether it should also be sent to the sender.</param>
		/// <param name="writer">Writer containing the contents of the message being sent.</param>
		private void SendGDObjectMessage(GDObject obj, ERecipient recipient, NetworkUtils.Writer writer, uint command, int channel)
		{
			// Copy the bytes into m_syncMessage
			byte[] data = writer.AsArray();
			uint size = writer.Size;
			m_syncMessage.ObjectUID = GDObjectRegistry.GetUniqueID(obj);
			m_syncMessage.Command = command;

			// The buffer only grows and is reused between sends; only the first DataSize bytes are
			// serialized.
			if( m_syncMessage.Data.Length < size )
			{
				// Resize message buffer - should only happen once...
				m_syncMessage.Data = new byte[ size ];
			}

			System.Buffer.BlockCopy(data, 0, m_syncMessage.Data, 0, (int)size);

			m_syncMessage.DataSize = size;

			m_syncMessage.Recipient = recipient;

			// Cleared so a local ProcessServerReceivedMessage does not take the relay path for a
			// non peer-to-peer send.
			m_syncMessage.RelayCount = 0;

			// Check for Peer to Peer sends
			bool sentPeerToPeer = false;
			m_relayCount = 0;
			if(channel == PEER_TO_PEER_RELIABLE_CHANNEL )
			{
				channel = Channels.DefaultReliable;
				sentPeerToPeer = true;
			}
			else if(channel == PEER_TO_PEER_UNRELIABLE_CHANNEL )
			{
				channel = Channels.DefaultUnreliable;
				sentPeerToPeer = true;
			}

			// Send Peer to Peer messages - note some entrants might have joined after this routine is called,
			// so P2P may not be properly initialised
			if( sentPeerToPeer )
			{
				SendSyncMessagePeerToPeer(obj, channel );
			}

			// Handle relays
			if( m_relayCount > 0 || !sentPeerToPeer )
			{
				m_syncMessage.RelayCount = (byte)m_relayCount;
				for( int idx=0; idx<m_relayCount; ++idx)
				{
					m_syncMessage.RelayRecipientNetId[ idx ] = m_relayIDs[ idx ].Value;
				}

				// While the client is not connected the message is silently dropped.
				if( NetworkManager.singleton.client.AsyncConnectionState == NetworkClient.ConnectState.Connected )
				{
					if( IsHost )
					{
						if( obj != null && obj.Networking != null )
						{
							GDEntrantObject ownerEntrant = obj.Networking.OwnerEntrant;
							if( ownerEntrant != null )
							{
								// Directly
								NetworkConnection recipientConnection = GetServerToClientConnectionForEntrant( ownerEntrant );
								// On the host, the server routing is run directly instead of
								// sending to itself; recipientConnection becomes the "sender" that
								// AllExceptSender will skip.
								ProcessServerReceivedMessage( GD_OBJECT_MESSAGE_TYPE, channel, recipientConnection );
							}
							else
							{
								// Local host connection only
								NetworkConnection recipientConnection = NetworkServer.localConnections[0];
								ProcessServerReceivedMessage( GD_OBJECT_MESSAGE_TYPE, channel, recipientConnection );
							}
						}
					}
					else
					{
						// Client to Host
						NetworkManager.singleton.client.SendByChannel(GD_OBJECT_MESSAGE_TYPE, m_syncMessage, channel );
					}
				}
			}
		}


		/// <summary>
		/// Sends to each reachable peer with Recipient temporarily set to DirectToPeer, and
		/// collects unreachable ones in m_relayIDs. The original Recipient is restored at the end,
		/// except on the early return when there is no entrant system.
		/// </summary>
		private void SendSyncMessagePeerToPeer( GDObject obj, int channel )
		{
			ERecipient original = m_syncMessage.Recipient;
			m_syncMessage.Recipient = ERecipient.DirectToPeer;

			EntrantSystem entrantSystem = EntrantSystem.Instance();
			if (entrantSystem == null )
			{
				return;
			}

			bool sendToOwner = original == ERecipient.Owner;

			if( sendToOwner )
			{
				// Send just to owner
				GDEntrantObject entrant = obj.Networking.OwnerEntrant;
				CommonNetworkConnection ownerConnection = entrant != null ? GetPeerToPeerConnectionForEntrant(entrant) : null;
				if( ownerConnection != null)
				{
					// Check on what's in the message
					if( ownerConnection.IsLocal )
					{
						DeliverMessageLocally();
					}
					else
					{
						// Send to the owner, straight away
						ownerConnection.SendByChannel(GD_OBJECT_MESSAGE_TYPE, m_syncMessage, channel );
					}
				}
				else if( entrant != null && entrant.Persona != null )
				{
					// Add as a relay
					m_relayIDs[ m_relayCount ] = entrant.Persona.NetworkInstanceId;
					m_relayCount++;
				}
			}
			else
			{
				// Get the Host Connection
				int entrantCount = entrantSystem.GetEntrantCount();

				Persona hostPersona = PersonaManager.Instance().NetworkHostPersona;
				GDEntrantObject hostEntrant = entrantSystem.GetEntrantForPersona(hostPersona);
				CommonNetworkConnection hostConnection = hostEntrant != null ? GetPeerToPeerConnectionForEntrant(hostEntrant) : null;

				// Send to all other clients
				for (int i = 0; i < entrantCount; ++i)
				{
					GDEntrantObject recipientEntrant = entrantSystem.GetEntrant(i);

					// Never send to Host
					if (recipientEntrant.Persona.IsNetworkHost)
					{
						continue;
					}

					// Never send to NPCs
					if (recipientEntrant.Persona.IsNPC)
					{
						continue;
					}

					// The local client is included only for All, so AllExceptSender skips it.
					bool send = !recipientEntrant.Persona.IsLocal;
					send |= recipientEntrant.Persona.IsLocal && (original == ERecipient.All);
					if (send)
					{
						// We can send straight to them, i.e. P2P is well established, or it's fine to send back to the local client
						CommonNetworkConnection connection = GetPeerToPeerConnectionForEntrant(recipientEntrant);
						if (connection != null )
						{
							connection.SendByChannel(GD_OBJECT_MESSAGE_TYPE, m_syncMessage, channel );
						}
						else
						{
							// Add as a relay (Host clients might not be setup properly yet, brand new ones)
							m_relayIDs[ m_relayCount ] = recipientEntrant.Persona.NetworkInstanceId;
							m_relayCount++;
						}
					}
				}

				// Send to the host - but only up to them, otherwise they will pass it back down again
				if( m_relayCount == 0 && hostConnection != null )
				{
					if( !hostConnection.IsLocal || ( hostConnection.IsLocal && original == ERecipient.All ) )
					{
						// Send to the Host straight away
						hostConnection.SendByChannel(GD_OBJECT_MESSAGE_TYPE, m_syncMessage, channel );
					}
				}
				else if( hostEntrant != null && hostEntrant.Persona != null && ( !hostEntrant.Persona.IsLocal || original == ERecipient.All ) )
				{
					// Add as a relay
					m_relayIDs[ m_relayCount ] = hostEntrant.Persona.NetworkInstanceId;
					m_relayCount++;
				}
			}

			//restore the original params
			m_syncMessage.Recipient = original;
		}

		// ***********************************************************************
		//	PRIVATE FUNCTIONS
		// ***********************************************************************

		private class GDObjectMessage : MessageBase
		{
			public int			ObjectUID;

			public ERecipient	Recipient;

			public uint			Command;

			public uint			DataSize;

			public byte			RelayCount;

			/// <summary>
			/// Preallocated so that received messages of up to 4096 bytes reuse this buffer.
			/// </summary>
			public byte[]		Data = new byte[ 4096 ];

			public uint[]		RelayRecipientNetId = new uint[ 12 ];

			public GDObjectMessage(){}

			public override void Deserialize(NetworkReader reader)
			{
				ObjectUID = reader.ReadInt32();
				Recipient = (ERecipient)reader.ReadByte();

				Command = reader.ReadPackedUInt32();

				DataSize = reader.ReadPackedUInt32();
				// Rejects a declared size larger than the bytes left, before any allocation or
				// read.
				if( DataSize > (long)reader.Length - reader.Position )
				{
					throw new IndexOutOfRangeException("GDObjectMessage data size " + DataSize + " exceeds the remaining message length");
				}
				if( Data.Length < DataSize )
				{
					// Expand message buffer - shouldn't happen often
					Data = new byte[ DataSize ];
				}
				reader.ReadBytes(Data, (int)DataSize);

				RelayCount = reader.ReadByte();
				// Must match RelayRecipientNetId's capacity of 12, which also bounds m_relayIDs on
				// the sending side.
				if( RelayCount > RelayRecipientNetId.Length )
				{
					throw new IndexOutOfRangeException("GDObjectMessage relay count " + RelayCount + " exceeds " + RelayRecipientNetId.Length);
				}
				for( int i=0; i<RelayCount; ++i)
				{
					RelayRecipientNetId[i] = reader.ReadUInt32();
				}
			}

			public override void Serialize(NetworkWriter writer)
			{
				// The field order here must mirror Deserialize exactly.
				writer.Write(ObjectUID);
				writer.Write((byte)Recipient);
				writer.WritePackedUInt32(Command);
				writer.WritePackedUInt32(DataSize);
				writer.Write(Data, (int)DataSize);
				
				writer.Write(RelayCount);
				for( int i=0; i< RelayCount; ++i )
				{
					writer.Write(RelayRecipientNetId[i]);
				}
			}
		};

	}
}
