/*
 * Copies the server-side account values between an AccountServerAuthoredData record and the
 * property store inherited from DataObject. Read pushes each field into the store under the hash
 * of the player progression or player season type name. Write pulls them back and skips any key
 * that is absent. The two methods must agree on the boxed type of each key, because unboxing to
 * any other type throws InvalidCastException.
 */
using UnityEngine;
using Engine.DataAccessSystem;

namespace Engine.DataAccessSystem
{
	[System.Serializable]
	public class DOServerAuthored : DataObject
	{
		public AccountServerAuthoredData ServerData
		{
			get { return m_serverData; }
			set { m_serverData = value; }
		}


		/// <summary>
		/// Plain holder for the values moved by Read and Write; the enclosing object always holds
		/// one, created at field initialisation.
		/// </summary>
		public class AccountServerAuthoredData
		{
			public int							UntrustedLevel;
			public int							UntrustedPrestige;

			public int							Rank;
			public int							Points;
			public int							Division;
			public int							PlayerSeasonID;
			public int							CurrentSeasonID;
		}


		public DOServerAuthored(DataAccessManager owner)
			:base(owner)
		{
		}

		/// <summary>
		/// Fills the property store from m_serverData; it runs in the opposite direction to Write.
		/// </summary>
		public override void		Read()
		{
			// Player Progression
			int type = HashUtils.HashString(typeof(Player.DAOPlayerProgression).FullName);
			WriteProperty(type, "Level", new ObfuscatedInt(m_serverData.UntrustedLevel));
			WriteProperty(type, "Prestige", new ObfuscatedInt(m_serverData.UntrustedPrestige));

			// Player Season Progression
			type = HashUtils.HashString(typeof(Player.DAOPlayerSeason).FullName);
			WriteProperty(type, "Rank", m_serverData.Rank);
			// Points is narrowed to short and Division to byte; in an unchecked context Points
			// 40000 is stored as -25536, and Division 300 is stored as 44.
			WriteProperty(type, "Trophies", (short)m_serverData.Points);
			WriteProperty(type, "Division", (byte)m_serverData.Division);
			WriteProperty(type, "PlayerSeasonID", m_serverData.PlayerSeasonID);
			WriteProperty(type, "CurrentSeasonID", m_serverData.CurrentSeasonID);
		}

		public override void		Write()
		{
			// Player Progression
			int type = HashUtils.HashString(typeof(Player.DAOPlayerProgression).FullName);


			// A null result means the key was never written (or was written as null), so the field
			// keeps its current value.
			object value = ReadProperty(type, "Level");
			if (value != null)
			{
				m_serverData.UntrustedLevel = (int)(ObfuscatedInt)value;
			}
			value = ReadProperty(type, "Prestige");
			if (value != null)
			{
				m_serverData.UntrustedPrestige = (int)(ObfuscatedInt)value;
			}

			// Player Season Progression
			type = HashUtils.HashString(typeof(Player.DAOPlayerSeason).FullName);

			value = ReadProperty(type, "Rank");
			if (value != null)
			{
				// Rank was boxed as int by Read, so it is unboxed straight to int here.
				m_serverData.Rank = (int)value;
			}
			value = ReadProperty(type, "Trophies");
			if (value != null)
			{
				// The value must be a boxed short, as Read stores it; a boxed int under "Trophies"
				// would make this cast throw.
				m_serverData.Points = (short)value;
			}
			value = ReadProperty(type, "Division");
			if (value != null)
			{
				m_serverData.Division = (byte)value;
			}
			value = ReadProperty(type, "PlayerSeasonID");
			if (value != null)
			{
				m_serverData.PlayerSeasonID = (int)value;
			}
			value = ReadProperty(type, "CurrentSeasonID");
			if (value != null)
			{
				m_serverData.CurrentSeasonID = (int)value;
			}
		}

		public override void		Delete()
		{
		}


		/// <summary>
		/// Always reports in sync, whatever the stored values.
		/// </summary>
		public override bool ComputeSyncStatus()
		{
			return true;
		}



		AccountServerAuthoredData	m_serverData = new AccountServerAuthoredData();
	}
}
