/*
 * Collects network traffic samples and appends them to log files. Each update reads the lobby's
 * current network stats and records one sample per second into a client list, and also into a
 * server list when a network server was active at Initialise. When the subsystem is destroyed or
 * the application quits, the collected samples are appended as text tables and the lists are
 * emptied. The constructor publishes the instance for the static Instance accessor.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using Player;

public class NetStatsLogger : GameSubsystem
{
	public NetStatsLogger()
	{
		// The static instance is set on construction and cleared in OnDestroy, so Instance returns
		// null outside that span.
		s_instance = this;
	}

	public override void Initialise()
	{
		base.Initialise();
		m_clientStats = new List<Sample>(500);
		
		if (NetworkServer.active)
		{
			// m_serverStats stays null unless a server was active when Initialise ran; later null
			// checks rely on this.
			m_serverStats = new List<Sample>(500);
		}
		m_tickTimer = 0.0f;
	}

	public override void Update()
	{
		base.Update();
		// m_tickTimer starts at 0, so the first Update already records a sample, and then one
		// roughly every second.
		m_tickTimer -= Time.deltaTime;

		// Update net stats every second
		NetStatsLogger.Sample clientStat = PersonaManager.Instance().GameLobby.GetNetworkStats();
		if (m_tickTimer <= 0.0f)
		{		
			m_tickTimer = 1.0f;
			m_clientStats.Add(clientStat);
			
			if (m_serverStats != null)
			{
				// The server list receives the same sample as the client list.
				m_serverStats.Add(clientStat);
			}
			++m_sampleCount;
		}
	}

	public override GameDesign.GDUpdateType GetRequiredUpdates()
	{
		return GameDesign.GDUpdateType.Update;
	}

	public override void OnDestroy()
	{
		base.OnDestroy();
		// Writing here and in OnApplicationQuit cannot duplicate data, because WriteStats clears
		// the lists and resets the count after writing.
		WriteStats();
		s_instance = null;
	}

	public override void OnApplicationQuit()
	{
		base.OnApplicationQuit();
		WriteStats();
	}

	public static NetStatsLogger Instance()
	{
		return s_instance;
	}

	private void WriteStats()
	{
		// Nothing is written when no sample was taken since the last write.
		if (m_sampleCount > 0)
		{
			WriteStatsArray(m_clientStats, "NetStatsClient.log");
			if (m_serverStats != null)
			{
				WriteStatsArray(m_serverStats, "NetStatsServer.log");
			}

			m_clientStats.Clear();
			if (m_serverStats != null)
			{
				m_serverStats.Clear();
			}
			m_sampleCount = 0;
		}
	}
	private void WriteStatsArray(List<NetStatsLogger.Sample> statsArray, string filename)
	{
		// File.AppendText creates the file if needed and appends to it. The relative name resolves
		// against the process's current directory.
		using (StreamWriter logFile = File.AppendText(filename))
		{
			logFile.WriteLine(string.Empty);
			logFile.WriteLine ("------------------------------------------------------------------------------------------");
			logFile.Write("Net Stats ");
			logFile.WriteLine("{0} {1}", Engine.UiCommon.TimeFormatter.ForceGetUTCTime().ToLongTimeString(), Engine.UiCommon.TimeFormatter.ForceGetUTCTime().ToLongDateString());
			logFile.WriteLine ("------------------------------------------------------------------------------------------");
			logFile.WriteLine ("nbMessagesOut;nbBufferedMessagesOut;nbBytesOut;nbMessagesIn;nbBytesIn");
			logFile.WriteLine ("------------------------------------------------------------------------------------------");
			
			int count = statsArray.Count;
			for (int iStat = 0; iStat < count; ++iStat)
			{
				NetStatsLogger.Sample stats = statsArray[iStat];
				// Each row holds reliable in, reliable out, unreliable in and unreliable out, each
				// followed by a semicolon.
				logFile.WriteLine ("{0};{1};{2};{3};",
				                   stats.nbReliableBytesIn,stats.nbReliableBytesOut, stats.nbUnreliableBytesIn,stats.nbUnreliableBytesOut);
			}
		}
	}

	/// <summary>
	/// One per-second snapshot of byte counters, as returned by the lobby's GetNetworkStats.
	/// </summary>
	public struct Sample
	{
		public int nbReliableBytesOut;		// Total numbers of cumulated bytes sent per seconds
		public int nbUnreliableBytesOut;
		public int nbReliableBytesIn;
		public int nbUnreliableBytesIn;
	}


	public List<Sample> m_clientStats;
	public List<Sample> m_serverStats;
	public float m_tickTimer;
	public int m_sampleCount;
	
	private static NetStatsLogger s_instance = null;
}
