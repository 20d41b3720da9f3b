/*
 * Holds designer-tuned, serialized settings for each game mode and hands out the set that matches
 * the current level. BattleModeProperties and GameModeRaceProperties expose their serialized
 * fields through read-only getters. GameModeSpecificProperties is a startup-loaded asset that owns
 * one settings object per mode. GetCurrentGameModeProperties loads and caches that asset on first
 * use, reads the current mode from LevelLoadingContext and routes it through GetProperties.
 * OnEnable passes the asset's enable on to each mode's settings object.
 */
using System;
using UnityEngine;
using Engine;
using GameDesign;

namespace Gameplay {
    /// <summary>
    /// Shared score and time settings for battle-style modes; the team deathmatch and territory
    /// settings inherit both fields and getters unchanged.
    /// </summary>
    [Serializable]
    public class BattleModeProperties : GameModeProperties
    {
        [TooltipAttribute("The score required for victory")]
        [SerializeField]
        protected int m_targetScore = 10;

        /// <summary>
        /// Stored as a whole number with a default of 60; its unit is whatever the reading code
        /// treats it as.
        /// </summary>
        [TooltipAttribute("The score required for victory")]
        [SerializeField]
        protected int m_timeLimit = 60;

        /// <summary>
        /// Getters return the serialized values as they are, with no range checks, so zero or
        /// negative values set in the asset reach callers unchanged.
        /// </summary>
        public int TargetScore
        {
            get
            {
                return m_targetScore;
            }
        }

        public int TimeLimit
        {
            get
            {
                return m_timeLimit;
            }
        }
    }

    /// <summary>
    /// Race-mode settings cover default lap count and time limit, the wait for players, the two
    /// wrong-way progress thresholds, the action lists run on lap events, and an indicator colour.
    /// </summary>
    [Serializable]
    public class GameModeRaceProperties : GameModeProperties
    {
        /// <summary>
        /// The two action lists are whatever the asset assigns, and the getters below return those
        /// same references.
        /// </summary>
        [SerializeField]
        GDActionArray m_onNewLapActions = null;
        [SerializeField]
        GDActionArray m_onFinalLapActions = null;
        [SerializeField]
        int m_defaultLapCount = 4;
        [SerializeField]
        int m_defaultTimeLimit = 60;
        [SerializeField]
        float m_waitForPlayersDuration = 30.0f;
        /// <summary>
        /// The defaults are 30 for the warning and 100 for the reset. These are two independent
        /// fields, so their relative order depends only on the asset's data.
        /// </summary>
        [SerializeField]
        float m_wrongWayWarningProgressThreshold = 30.0f;
        [SerializeField]
        float m_wrongWayResetProgressThreshold = 100.0f;

        [SerializeField]
        Color m_playerIndicatorColor = new Color();

        public int DefaultLapCount
        {
            get
            {
                return m_defaultLapCount;
            }
        }

        public int DefaultTimeLimit
        {
            get
            {
                return m_defaultTimeLimit;
            }
        }

        public float WaitForPlayersDuration
        {
            get
            {
                return m_waitForPlayersDuration;
            }
        }

        public float WrongWayWarningProgressThreshold
        {
            get
            {
                return m_wrongWayWarningProgressThreshold;
            }
        }

        public float WrongWayResetProgressThreshold
        {
            get
            {
                return m_wrongWayResetProgressThreshold;
            }
        }

        public GDActionArray OnNewLapActions
        {
            get
            {
                return m_onNewLapActions;
            }
        }

        public GDActionArray OnFinalLapActions
        {
            get
            {
                return m_onFinalLapActions;
            }
        }

        public Color PlayerIndicatorColor
        {
            get
            {
                return m_playerIndicatorColor;
            }
        }
    }


    /// <summary>
    /// One startup-loaded asset, with one field per game mode. Each field is built in place, so a
    /// freshly created asset already has a non-null settings object for every mode listed.
    /// </summary>
    [GameAsset(0, LoadAtStartup = true, FriendlyName="Game-Mode-Specific Properties")]
    public class GameModeSpecificProperties : ScriptableObject 
    {
        [SerializeField]
        GameModeRaceProperties m_raceProperties = new GameModeRaceProperties();
        [SerializeField]
        GameModeEliminationProperties m_eliminationProperties = new GameModeEliminationProperties();
        [SerializeField]
        GameModeTeamDeathmatchProperties m_teamDeathmatchProperties = new GameModeTeamDeathmatchProperties();
        [SerializeField]
        GameModeKingOfTheHillProperties m_kingOfTheHillProperties = new GameModeKingOfTheHillProperties();
        [SerializeField]
        GameModeCaptureTheFlagProperties m_captureTheFlagProperties = new GameModeCaptureTheFlagProperties();
        [SerializeField]
        GameModeBountyProperties m_bountyProperties = new GameModeBountyProperties();
        [SerializeField]
        GameModeBombDeliveryProperties m_bombDeliveryProperties = new GameModeBombDeliveryProperties();
        [SerializeField]
        GameModeTerritoryProperties m_territoryProperties = new GameModeTerritoryProperties();
        [SerializeField]
        GameModeLocalDeathmatchProperties m_localDeathmatchProperties = new GameModeLocalDeathmatchProperties();
        [SerializeField]
        GameModeDebugProperties m_debugProperties = new GameModeDebugProperties();
        [SerializeField]
        GameModeTutorialRaceProperties m_tutorialRaceProperties = new GameModeTutorialRaceProperties();
        [SerializeField]
        GameModeTutorialBattleProperties m_tutorialBattleProperties = new GameModeTutorialBattleProperties();

        public GameModeRaceProperties RaceProperties
        {
            get { return m_raceProperties; }
        }

        public GameModeEliminationProperties EliminationProperties
        {
            get { return m_eliminationProperties; }
        }

        public GameModeTeamDeathmatchProperties TeamDeathmatchProperties
        {
            get { return m_teamDeathmatchProperties; }
        }

        public GameModeKingOfTheHillProperties KingOfTheHillProperties
        {
            get { return m_kingOfTheHillProperties; }
        }

        public GameModeCaptureTheFlagProperties CaptureTheFlagProperties
        {
            get { return m_captureTheFlagProperties; }
        }

        public GameModeBountyProperties BountyProperties
        {
            get { return m_bountyProperties; }
        }

        public GameModeDebugProperties DebugProperties
        {
            get { return m_debugProperties; }
        }

        public GameModeBombDeliveryProperties BombDeliveryProperties
        {
            get { return m_bombDeliveryProperties; }
        }

        public GameModeTerritoryProperties TerritoryProperties
        {
            get { return m_territoryProperties; }
        }

        public GameModeLocalDeathmatchProperties LocalDeathmatchProperties
        {
            get { return m_localDeathmatchProperties; }
        }

        public GameModeTutorialRaceProperties TutorialRaceProperties
        {
            get { return m_tutorialRaceProperties; }
        }

        public GameModeTutorialBattleProperties TutorialBattleProperties
        {
            get { return m_tutorialBattleProperties; }
        }


        /// <summary>
        /// Filled lazily by GetCurrentGameModeProperties. Because it is public and static, other
        /// code can set or clear it, and a cleared value is fetched again on the next call.
        /// </summary>
        public static GameModeSpecificProperties s_assetReference = null;

        /// <summary>
        /// Returns the asset's own instance for the mode, not a copy, so changes made through the
        /// result affect every later caller. Any mode without a case, such as an integer cast
        /// outside the listed values, returns null. Callers must cast the result to the mode's own
        /// type to reach its specific getters.
        /// </summary>
        public GameModeProperties GetProperties(EGameMode mode)
        {
            switch (mode)
            {
                case EGameMode.Race:
                    return m_raceProperties;

                case EGameMode.Elimination:
                    return m_eliminationProperties;

                case EGameMode.TeamDeathmatch:
                    return m_teamDeathmatchProperties;

                case EGameMode.KingOfTheHill:
                    return m_kingOfTheHillProperties;

                case EGameMode.CaptureTheFlag:
                    return m_captureTheFlagProperties;

                case EGameMode.Bounty:
                    return m_bountyProperties;

                case EGameMode.BombDelivery:
                    return m_bombDeliveryProperties;

                case EGameMode.Territory:
                    return m_territoryProperties;

                case EGameMode.LocalDeathmatch:
                    return m_localDeathmatchProperties;

                case EGameMode.TutorialRace:
                    return m_tutorialRaceProperties;

                case EGameMode.TutorialBattle:
                    return m_tutorialBattleProperties;

                case EGameMode.Debug:
                    return m_debugProperties;

                default:
                    return null;
            }
        }

        /// <summary>
        /// Resolves the settings for whatever mode LevelLoadingContext currently holds. The first
        /// call fetches the asset from GameAssetSystem, and later calls reuse the cached reference.
        /// It returns null when the current mode has no case in GetProperties.
        /// </summary>
        public static GameModeProperties GetCurrentGameModeProperties()
        {
            if (s_assetReference == null)
            {
                s_assetReference = GameAssetSystem.GetAsset<GameModeSpecificProperties>();
            }

            var mode = LevelLoadingContext.Instance().GameMode;
            GameModeProperties properties = s_assetReference.GetProperties(mode);
            return properties;
        }

        /// <summary>
        /// Walks the integers from 0 to Count-1 and casts each one to EGameMode. Only modes whose
        /// numeric value falls in that range are reached, and an integer with no case gives null,
        /// which the check below skips.
        /// </summary>
        void OnEnable()
        {
            int count = Engine.EnumUtils.Count<EGameMode>();
            for (int i=0; i<count; ++i)
            {
                EGameMode mode = (EGameMode)i;
                GameModeProperties props = GetProperties(mode);
                if (props != null)
                {
                    // Unity sends OnEnable to the asset itself but not to plain serializable
                    // objects nested inside it, so each mode's settings are forwarded the call
                    // here.
                    props.OnEnable();
                }
            }
        }
    }
}
