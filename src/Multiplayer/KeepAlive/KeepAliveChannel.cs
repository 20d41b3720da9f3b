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
	/// A data structure for channeling keep alive messages.
	/// </summary>
	public class KeepAliveChannel
	{
		/// <summary>
		/// Create a new version of this class.
		/// </summary>
		/// <param name="timeOut">Once this amount of time has expired without a message being received a disconnect will occur.</param>
		/// <param name="timeBetweenSend">How frequently messages will be sent if the connection is live.</param>
		public KeepAliveChannel(float timeOut, float timeBetweenSend)
		{
			m_timeout = timeOut;
			m_timeBetweenSend = timeBetweenSend;
			Reset();
		}

		/// <summary>
		/// The last time a message was received from this connection.
		/// </summary>
		public float TimestampReceived
		{
			get
			{
				return m_timestampReceived;
			}
		}

		/// <summary>
		/// The last time a message was sent to this connection.
		/// </summary>
		public float TimestampSent
		{
			get
			{
				return m_timestampSent;
			}
			set
			{
				m_timestampSent = value;
			}
		}
		
		/// <summary>
		/// Once this amount of time has expired without a message being received a disconnect will occur.
		/// </summary>
		public float Timeout
		{
			get
			{
				return m_timeout;
			}
		}
		
		/// <summary>
		/// How frequently messages will be sent if the connection is live.
		/// </summary>
		public float TimeBetweenSend
		{
			get
			{
				return m_timeBetweenSend;
			}
		}

		/// <summary>
		/// What was the last ping time that was received?
		/// </summary>
		public long Ping
		{
			get
			{
				return m_ping;
			}
		}
		
		/// <summary>
		/// Reset all of the timers for this channel.
		/// </summary>
		public void Reset()
		{
			m_timestampSent = 0.0f;
			// Resetting also stamps the received time with now, so the timeout window restarts
			// from this moment rather than expiring at once against a zero timestamp.
			Set(-1);
		}

		/// <summary>
		/// Update the timers related to this connection. This should only be called when you receive a message.
		/// </summary>
		/// <param name="pingTime">The measured ping in milliseconds, or -1 when it is unknown.</param>
		public void Set(long pingTime)
		{
			// The receive stamp uses local game time, the same clock the controller compares
			// against, so the timeout test is in seconds of that clock.
			m_timestampReceived = (float)Engine.GameTime.LocalTime;
			// -1 marks an unknown ping; only replies to our own pings carry a measured value.
			m_ping = pingTime;
		}

		private float m_timestampReceived;
		private float m_timestampSent;
		private float m_timeout;
		private float m_timeBetweenSend;
		private long m_ping;
	}
}
