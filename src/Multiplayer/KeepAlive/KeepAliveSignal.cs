using Engine;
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
	/// Use the signal system to send the keep alive signal.
	/// </summary>
	public class KeepAliveSignal : BaseControlSignal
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
		public override void Serialise(NetworkWriter writer)
		{
			// Field order here must match Deserialise on the receiving side.
			writer.Write(m_timeSent);
			writer.Write(m_pingReply);
		}

		/// <summary>
		/// Deserialize the signal.
		/// </summary>
		public override void Deserialise(NetworkReader reader)
		{
			m_timeSent = reader.ReadInt64();
			m_pingReply = reader.ReadBoolean();
		}
		
		/// <summary>
		/// The callback method for receiving the signal.
		/// </summary>
		public override void OnReceived(NetworkConnection networkConnection, IMultiplayerGroupInfo groupOwner)
		{
			// Non common connections carry no keep alive controller and are skipped.
			CommonNetworkConnection connection = networkConnection as CommonNetworkConnection;
			if (connection != null)
			{
				connection.KeepAlive.Receive(KeepAliveChannelType.SignalReliable, m_timeSent, m_pingReply);
			}
		}
	}
}
