/*
 * Loads translated text and chooses the audio language. When game assets finish loading, it
 * fetches a LocalisationProperties asset whose enum-indexed string tables give the platform
 * folder, the language file name and the audio bank language. It then picks a language from
 * Steamworks and stores it per localisation type. ApplyLanguage fills a static dictionary from a
 * binary .lng file for GetTranslation, and passes the audio string to the audio bank manager.
 * Console commands can change platform or language at runtime and re-apply both types.
 */
using System;
using System.Text;
using System.IO;
using System.Collections.Generic;

using UnityEngine;

using Engine;
using Engine.Audio;
using Engine.GVDB;


namespace Engine
{
	/// <summary>
	/// Three tables indexed by enum integer value. PlatformStrings gives the folder under
	/// Localisation, LanguagesStrings the language file name part, and LanguagesAudioArray the
	/// string handed to the audio bank manager.
	/// </summary>
	[GameAsset(0, FriendlyName="Localisation", LoadAtStartup=true)]
	[DebugLogOptions(5750700, typeof(LocalisationProperties), ShowLog=DebugEntryManager.ShowLogMode.ForceOff, ShowTimeStamp=false, ShowHierarchyIndicator=true, ShowPropertyLayout=true)]
	public class LocalisationProperties : GVDB.GVDBAsset
	{
		[SerializeField]
		LanguagesEnumeratedStrings		m_languagesStrings = new LanguagesEnumeratedStrings();
		[SerializeField]
		LanguagesEnumeratedStrings		m_languagesAudioArray = new LanguagesEnumeratedStrings();
		[SerializeField]
		PlatformEnumeratedStrings		m_platformStrings = new PlatformEnumeratedStrings();

		public LanguagesEnumeratedStrings LanguagesStrings		{ get { return (m_languagesStrings); } }
		public LanguagesEnumeratedStrings LanguagesAudioArray	{ get { return (m_languagesAudioArray); } }
		public PlatformEnumeratedStrings PlatformStrings		{ get { return (m_platformStrings); } }
	}

	[Serializable]
	public class LanguagesEnumeratedStrings : EnumeratedProperties<Localisation.Languages, string>
	{
	}

	[Serializable]
	public class PlatformEnumeratedStrings : EnumeratedProperties<Localisation.Platforms, string>
	{
	}

	public class Localisation : GameModule
	{
		/// <summary>
		/// Each member's integer value indexes LanguagesStrings, LanguagesAudioArray and
		/// m_languagesArray entries, so reordering members changes which stored string is used.
		/// </summary>
		public enum Languages
		{
			English,
			French,
			Italian,
			German,
			Spanish,
		};

		/// <summary>
		/// Audio is 0 and Text is 1; these index m_languagesArray, so text and audio can hold
		/// different languages.
		/// </summary>
		public enum LocalisationType
		{
			Audio,

			Text,
		}

		public enum Platforms
		{
			Debug,
			Win,
			PS4,
			Xbone,
		}

		public class LocalisationTypeEnumeratedLanguages	: EnumeratedValues<LocalisationType, Languages> {}



		private Localisation.LocalisationTypeEnumeratedLanguages m_languagesArray = new LocalisationTypeEnumeratedLanguages();

		#region Internals
		private bool					m_initialised											= false;
		private Localisation.Platforms	m_platform												= Platforms.Win;
		LocalisationProperties			m_properties											= null;

		/// <summary>
		/// Language and platform read from the last loaded file's own header, not from the property
		/// tables.
		/// </summary>
		string							m_databasePlatform										= null;
		string							m_databaseLanguage										= null;
		int								m_databaseCount											= 0;
		// Single instance
		private static Localisation		s_instance												= null;
		/// <summary>
		/// Static so GetTranslation needs no instance; each text load replaces it with a new
		/// dictionary.
		/// </summary>
		private static Dictionary<string, string> m_database;
		public Localisation()					{ s_instance = this; }

		/// <summary>
		/// Reused for the bracketed form of missing ids and emptied before each use.
		/// </summary>
		static StringBuilder			m_stringBuilder											= new StringBuilder(128);
		#endregion


		#region Accessors
		public bool							Initialised				{ get { return (m_initialised); } }
		public LocalisationTypeEnumeratedLanguages LanguagesArray		{ get { return (m_languagesArray); } }
		public LocalisationProperties		Properties				{ get { return (m_properties); } }
		#endregion

		public override void OnGameManagerDestroy()
		{
			s_instance = null;
		}
		#region Statics
		//==============================================================================
		public static Localisation Instance()
		{
			return s_instance;
		}
		//==============================================================================
		public static bool IsInitialised()
		{
			return (s_instance != null && s_instance.m_initialised == true);
		}
		//==============================================================================
		public static bool IsReady()
		{
			return (IsInitialised());
		}

		/// <summary>
		/// With a loaded, non-empty database, a found id returns its translation and a missing id
		/// is bracketed, so "menu_start" becomes "&lt;menu_start&gt;". With no database or an empty
		/// one, the id comes back unchanged.
		/// </summary>
		public static string GetTranslation(string thisId)
		{
			if(m_database != null && m_database.Count > 0)
			{
				string message = null;
				if(m_database.TryGetValue(thisId, out message))
				{
					return message;
				}

				m_stringBuilder.Length = 0;
				m_stringBuilder.AppendFormat("<{0}>", thisId);
				return (m_stringBuilder.ToString());
			}
			return thisId;
		}

		#endregion

		//==============================================================================
		public void SetSystemLanguageAndPlatform()
		{
			// Kept if the Steamworks call throws or returns a name not matched below; the platform
			// here is always Win.
			Localisation.Languages sysLanguage	= Localisation.Languages.English;
			Localisation.Platforms platform		= Localisation.Platforms.Win;
			try
			{
				// Matched exactly against the lowercase names listed; anything else, "english"
				// included, leaves English.
				string language = Steamworks.SteamApps.GetCurrentGameLanguage();
				switch(language)
				{
					case "italian":	sysLanguage	= Localisation.Languages.Italian;	break;
					case "french":	sysLanguage	= Localisation.Languages.French;	break;
					case "spanish": sysLanguage	= Localisation.Languages.Spanish;	break;
					case "german":	sysLanguage	= Localisation.Languages.German;	break;
				}
			}
			catch(Exception e) {}

			// Only stores the choices; nothing loads until ApplyLanguage runs for each type.
			SetPlatform(platform);
			SetLanguage(LocalisationType.Text, sysLanguage);
			SetLanguage(LocalisationType.Audio, sysLanguage);
		}
		public void SetPlatform(Localisation.Platforms platform)
		{
			m_platform = platform;
		}
		public void SetLanguage(Localisation.LocalisationType type, Localisation.Languages language)
		{
			m_languagesArray[(int)type] = language;
		}

		/// <summary>
		/// m_properties must already be set, which OnGameAssetsLoaded does before its first call.
		/// </summary>
		public void ApplyLanguage(LocalisationType type)
		{
			switch(type)
			{
				case LocalisationType.Audio:
					{
						// The stored audio language's integer value picks its string from
						// LanguagesAudioArray.
						string language = m_properties.LanguagesAudioArray[(int)m_languagesArray[(int)LocalisationType.Audio]];;
						Engine.Audio.AudioSystem.Instance().m_bankManager.SetLanguage(language);
					}
					break;
				case LocalisationType.Text:
					{
						string platform = m_properties.PlatformStrings[(int)m_platform];;
						string language = m_properties.LanguagesStrings[(int)m_languagesArray[(int)LocalisationType.Text]];
						// Because the cached pair comes from the previous file's header, the
						// reload is skipped only when that header equals the configured strings.
						if(m_databaseLanguage == language && m_databasePlatform == platform)
						{
							return;
						}

						string filepath = Application.streamingAssetsPath + "/Localisation/" + platform + "/language_" + language + ".lng";
						// Replaced before the file is opened, so if opening throws, GetTranslation
						// sees an empty database and returns ids unchanged.
						m_database = new Dictionary<string, string>();

						FileStream filestream = File.Open(filepath, FileMode.Open, FileAccess.Read);
						BinaryReader reader = new BinaryReader(filestream);

						// Layout: two length-prefixed strings, a 32-bit count, then source and
						// translation string pairs read until the stream ends.
						m_databaseLanguage = reader.ReadString();
						m_databasePlatform = reader.ReadString();
						m_databaseCount = reader.ReadInt32();
						while(reader.BaseStream.Position != reader.BaseStream.Length)
						{
							string src = reader.ReadString();
							string dst = reader.ReadString();

							// Add throws on a repeated source id, so each id may appear only once
							// per file.
							m_database.Add(src, dst);
						}

						reader.Close();
						filestream.Close();
					}
					break;
			}
		}

		//==============================================================================
		public override void Initialise()
		{
			GameAssetSystem.OnGameAssetsLoaded += OnGameAssetsLoaded;
			Console.RegisterConsoleCommandHandler("loc_setplatform", cmdSetPlatform);
			Console.RegisterConsoleCommandHandler("loc_setlanguage", cmdSetLanguage);
		}

		//==============================================================================
		private void OnGameAssetsLoaded()
		{
			// The asset must be fetched before ApplyLanguage indexes its tables, and the language
			// chosen before either apply.
			m_properties = GameAssetSystem.GetAsset<LocalisationProperties>();
			SetSystemLanguageAndPlatform();
			ApplyLanguage(LocalisationType.Text);
			ApplyLanguage(LocalisationType.Audio);
		}

		//==============================================================================
		public override void Update()
		{
		}

		//Run setting a localisation console command
		public string cmdSetPlatform(string[] args)
		{
			if( args.Length != 1 )
				return "Invalid parameters";

			try
			{
			Localisation.Platforms platform = (Localisation.Platforms)System.Enum.Parse(typeof(Localisation.Platforms), args[0]);
			SetPlatform(platform);
			// The platform is stored before loading, so it stays changed even when loading throws
			// and the failure message is returned.
			ApplyLanguage(LocalisationType.Text);
			ApplyLanguage(LocalisationType.Audio);

			return string.Format("Changed localisation platform to {0}", platform);
			}
			catch(Exception e)
			{
				return string.Format("Failed to change localisation platform");
			}
		}

		//==============================================================================
		public string cmdSetLanguage(string[] args)
		{
			if( args.Length != 1 )
				return "Invalid parameters";

			try
			{
			// Enum.Parse is case-sensitive here, so "French" works and "french" fails; the same
			// language is then set for text and audio before both are applied.
			Localisation.Languages language = (Localisation.Languages)System.Enum.Parse(typeof(Localisation.Languages), args[0]);
			SetLanguage(LocalisationType.Text, language);
			SetLanguage(LocalisationType.Audio, language);
			ApplyLanguage(LocalisationType.Text);
			ApplyLanguage(LocalisationType.Audio);

			return string.Format("Changed localisation language to {0}", language);
			}
			catch(Exception e)
			{
				return string.Format("Failed to change localisation language");
			}
		}
	};
}
