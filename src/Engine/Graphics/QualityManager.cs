/*
 * Builds the set of named quality profiles at startup, picks the one matching Unity's current
 * quality level, and applies it with a throttle mode that later calls can change. Profiles live in
 * a dictionary keyed by name, and GetQualityProfilePC maps a PC tier enum to one of those names.
 * SetQualityProfile and SetThrottleMode re-apply the current profile. Initialise has to run before
 * any other member, because it sets the static instance and the current profile.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Engine.Graphics
{
    public class QualityManager : GameModule
    {
        /// <summary>
        /// The mode is passed to every Apply call; changing it through SetThrottleMode refreshes
        /// only the vsync and render scale settings.
        /// </summary>
        public enum EThrottleMode
        {
            FE,
            VehicleSelection,
            Playing
        }

        public QualityProfile CurrentQualityProfile
        {
            get { return m_currentQualityProfile; }
        }

        /// <summary>
        /// Returns null until Initialise has run; a later Initialise on another manager replaces
        /// it.
        /// </summary>
        public static QualityManager Instance()
        {
            return s_instance;
        }

        public override void Initialise()
        {
            s_instance = this;

            QualityProfile fastestProfile = new QualityProfile( "PC Low" );
            fastestProfile.FillInFromPreset( QualityPresets.eLow );
            // "Fastest" and "PC Low" are two keys for the same profile object. Dictionary.Add
            // throws on an existing key, so calling Initialise twice on one manager fails here.
            m_profiles.Add( "Fastest", fastestProfile );
            m_profiles.Add( fastestProfile.Name, fastestProfile );

            QualityProfile mediumProfile = new QualityProfile( "PC Med" );
            mediumProfile.FillInFromPreset( QualityPresets.eMedium );
            m_profiles.Add( mediumProfile.Name, mediumProfile );

            QualityProfile highProfile = new QualityProfile( "PC High" );
            highProfile.FillInFromPreset( QualityPresets.eHigh );
            m_profiles.Add( highProfile.Name, highProfile );

            QualityProfile ultraProfile = new QualityProfile( "PC Ultra" );
            ultraProfile.FillInFromPreset( QualityPresets.eUltra );
            m_profiles.Add( ultraProfile.Name, ultraProfile );

            QualityProfile xboxOneProfile = new QualityProfile( "Xbox One" );
            xboxOneProfile.FillInFromPreset( QualityPresets.eXBoxOne );
            m_profiles.Add( xboxOneProfile.Name, xboxOneProfile );

            QualityProfile ps4Profile = new QualityProfile( "PS4" );
            ps4Profile.FillInFromPreset( QualityPresets.ePS4 );
            m_profiles.Add( ps4Profile.Name, ps4Profile );

            QualityProfile customProfile = new QualityProfile( "PC Custom" );
            // The custom profile starts from the medium preset values, so choosing Custom before
            // editing it behaves like Medium.
            customProfile.FillInFromPreset( QualityPresets.eMedium );
            m_profiles.Add( customProfile.Name, customProfile );

            int currentQualityLevel = QualitySettings.GetQualityLevel();
            // The name of Unity's active quality level has to equal one of the keys above.
            // Otherwise the lookup returns null and Apply on the next line throws.
            string name = QualitySettings.names[ currentQualityLevel ];
            m_currentQualityProfile = GetQualityProfileByName( name );
            m_currentQualityProfile.Apply( m_throttleMode );

        }

        public QualityProfile GetQualityProfilePC( QualityPresetsPC qualityPreset )
        {
            // Any enum value that the switch does not list keeps this default and gets the low
            // profile.
            string profileName = "PC Low";

            switch ( qualityPreset )
            {
                case QualityPresetsPC.Low:
                    profileName = "PC Low";
                    break;
                case QualityPresetsPC.Medium:
                    profileName = "PC Med";
                    break;
                case QualityPresetsPC.High:
                    profileName = "PC High";
                    break;
                case QualityPresetsPC.Ultra:
                    profileName = "PC Ultra";
                    break;
                case QualityPresetsPC.Custom:
                    profileName = "PC Custom";
                    break;
            }
            return GetQualityProfileByName( profileName );
        }

        public void SetQualityProfile( QualityProfile qualityProfile )
        {
            m_currentQualityProfile = qualityProfile;
            // There is no null check here: passing null throws at Apply, leaving
            // m_currentQualityProfile null.
            m_currentQualityProfile.Apply( m_throttleMode );
        }

        public void SetThrottleMode( EThrottleMode mode )
        {
            m_throttleMode = mode;
            // Only these two settings are re-applied, not the whole profile, and this needs
            // Initialise to have set a current profile first.
            m_currentQualityProfile.ApplyVSyncSettings( m_throttleMode );
            m_currentQualityProfile.ApplyRenderScaleSettings( m_throttleMode );
        }

        public QualityProfile GetQualityProfileByName( string name )
        {
            QualityProfile result = null;
            if ( m_profiles.TryGetValue( name, out result ) )
            {
                return result;
            }

            return null;
        }

        private Dictionary<string, QualityProfile> m_profiles = new Dictionary<string, QualityProfile>();
        private QualityProfile m_currentQualityProfile;
        private EThrottleMode m_throttleMode = EThrottleMode.FE;

        static private QualityManager s_instance;
    }
}
