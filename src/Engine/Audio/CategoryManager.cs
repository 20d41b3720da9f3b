/*
 * Keeps one CategoryDescription per CategoryType, holding a level and the last volume sent. Volume
 * changes go to AkSoundEngine as RTPC values named by each category's ParameterId in
 * AudioProperties. Initialise builds the table and registers three console commands. Each command
 * stores a volume in the local lead persona's player options and then applies it through
 * SetVolume.
 */
using System;

namespace Engine.Audio
{
    public class CategoryDescription
    {
        public CategoryLevel                                        m_level = CategoryLevel.Optional;
        /// <summary>
        /// -1 means no volume has been sent yet, so the first SetVolume with any other value is
        /// forwarded.
        /// </summary>
        public float                                                m_volume = -1.0f;

        /// <summary>
        /// Compares enum order: the category is allowed when its level is at or above the requested
        /// one.
        /// </summary>
        public bool isAllowed( CategoryLevel requiredCategoryLevel )
        {
            return m_level >= requiredCategoryLevel;
        }
    }

	[DebugLogOptions( 13196206, typeof(CategoryManager), ShowLog = DebugEntryManager.ShowLogMode.On, ShowTimeStamp = false, ShowHierarchyIndicator = false, ShowPropertyLayout = false)]
    public class CategoryManager
    {
        /// <summary>
        /// Indexed by (int)CategoryType and sized by EnumUtils.Count&lt;CategoryType&gt;(), so
        /// CategoryType values are expected to run from 0 without gaps.
        /// </summary>
        CategoryDescription[]                                           m_categories;
        BankCategoryPropertiesArray                                     m_propertiesArray;

        public bool isAllowed( CategoryType categoryType, CategoryLevel requireCategoryLevel )
        {
            // Null until Initialise, so every query returns false before then.
            if ( m_categories == null )
            {
                return false;
            }

            return m_categories[(int)categoryType].isAllowed( requireCategoryLevel );
        }

        public void Initialise()
        {
            m_propertiesArray = GameAssetSystem.GetAsset<AudioProperties>().BankCategoryProperties;

			int count = EnumUtils.Count<CategoryType>();
			m_categories = new CategoryDescription[count];

			for ( int iter = 0; iter < count; ++iter )
			{
				m_categories[iter] = new CategoryDescription();
			}

			// register console commands
			Console.RegisterConsoleCommandHandler("audio_setvolumesfx", cmdSetVolumeSfx );
			Console.RegisterConsoleCommandHandler("audio_setvolumemusic", cmdSetVolumeMusic );
			Console.RegisterConsoleCommandHandler("audio_setvolumevox", cmdSetVolumeVox );
		}

		public void SetVolume( CategoryType categoryType, float volume )
		{
			// Makes no engine call when the category has no parameter or the volume is unchanged.
			// For example, calling SetVolume(Music, 70f) twice sends 70 only once.
			var category = m_categories[(int)categoryType];

            if (!string.IsNullOrEmpty(m_propertiesArray[(int)categoryType].ParameterId) && (category.m_volume != volume))
            {
				category.m_volume = volume;
                AkSoundEngine.SetRTPCValue( m_propertiesArray[(int)categoryType].ParameterId, volume );			
			}
		}

		/*
		 * Work Functions
		 */
		
		public void Update()
        {

        }
		
		/*
		 * Console
		 */
		public string cmdSetVolumeSfx( string[] args )
		{
			// The SFX command drives the Core category.
			return SetVolume( CategoryType.Core, args );
		}
		
		public string cmdSetVolumeMusic( string[] args )
		{
			return SetVolume( CategoryType.Music, args );
		}
		
		public string cmdSetVolumeVox( string[] args )
		{
			return SetVolume( CategoryType.Vocalisation, args );
		}
		
		public string SetVolume( CategoryType categoryType, string[] args )
		{
			// Expects exactly one argument. An argument that TryParse cannot read gives a volume
			// of 0. For instance, "audio_setvolumemusic 70" stores MusicVolumeID 70, sends 70 to
			// the Music parameter, and returns "Volume Music set : 70".
			if( args.Length != 1 )
			{
				return "Invalid parameters";
			}
			
			int newVolume = 0;
			int.TryParse( args[0], out newVolume );
			
			Player.Persona persona = Player.PersonaManager.Instance().LocalLeadPersona;
			Player.DAOPlayerOptions options = persona.GetDAO<Player.DAOPlayerOptions>();
			switch( categoryType )
			{
				case CategoryType.Core:
					options.SfxVolumeID = newVolume;
					break;
				case CategoryType.Music:
					options.MusicVolumeID = newVolume;
					break;
				case CategoryType.Vocalisation:
					options.CharacterVoiceVolumeID = newVolume;
					break;
			}
			
			SetVolume( categoryType, (float)newVolume );
			
			return String.Format( "Volume {0} set : {1}" , categoryType, newVolume );
		}
	}
}
