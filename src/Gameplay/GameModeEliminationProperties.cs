/*
 * Holds the elimination mode's tuning, grouped into nested serializable classes for air strike
 * targeting, network strength, event action hooks, score indicator actions and camera zoom timing.
 * Top-level fields cover camera weighting, elimination margins, round timing and points. Every
 * value is read through a property, and lists, arrays and nested objects are returned as the
 * instances held here, so a caller that edits them changes the settings. OnEnable is the only
 * behaviour: after the base step it fills the cached hash that ZoomUiAudioParameter returns, so
 * that value is meaningful only after OnEnable has run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Gameplay
{
    /// -------------------------------------------------------------------------------------------------
    [Serializable] 
    public class GameModeEliminationProperties : GameModeProperties
    {
        /// <summary>
        /// None of these action arrays has an initializer, so each one comes only from serialized
        /// data.
        /// </summary>
        [Serializable]
        public class EventTriggers
        {
            [SerializeField]
            private GameDesign.GDActionArray    m_playerEliminatedActions;
            [SerializeField]
            private GameDesign.GDActionArray    m_aiEliminatedActions;
            [SerializeField]
            private GameDesign.GDActionArray    m_onDrawActions;
            [SerializeField]
            private GameDesign.GDActionArray    m_onRoundWonActions;
            [SerializeField]
            private GameDesign.GDActionArray    m_onGameWonActions;
            [SerializeField]
            private GameDesign.GDActionArray    m_airStrikeTargetingStarted;
            [SerializeField]
            private GameDesign.GDActionArray    m_airStrikeTargetingStopped;
            [SerializeField]
            private GameDesign.GDActionArray    m_airStrikeTargetAcquired;
            [SerializeField]
            private GameDesign.GDActionArray    m_airStrikeTargetLost;
            [SerializeField]
            private GameDesign.GDActionArray    m_cameraZoomTriggered;
            [SerializeField]
            private GameDesign.GDActionArray    m_cameraZoomStopped;
            /// <summary>
            /// Only the parameter name is serialized; UpdateHashCache derives the hash below from
            /// it.
            /// </summary>
            [SerializeField]
            private string                      m_zoomUiAudioParameter;
            /// <summary>
            /// Private and without SerializeField, so Unity does not save it. It starts at -1 on
            /// each load, only UpdateHashCache sets it, and -1 also marks a missing or empty name.
            /// </summary>
            private int                         m_zoomUiAudioParameterHash = -1;

            public GameDesign.GDActionArray PlayerEliminatedActions { get { return m_playerEliminatedActions; } }
            public GameDesign.GDActionArray AiEliminatedActions { get { return m_aiEliminatedActions; } }
            public GameDesign.GDActionArray OnDrawActions { get { return m_onDrawActions; } }
            public GameDesign.GDActionArray OnRoundWonActions { get { return m_onRoundWonActions; } }
            public GameDesign.GDActionArray OnGameWonActions { get { return m_onGameWonActions; } }
            public GameDesign.GDActionArray AirStrikeTargetingStarted { get { return m_airStrikeTargetingStarted; } }
            public GameDesign.GDActionArray AirStrikeTargetingStopped { get { return m_airStrikeTargetingStopped; } }
            public GameDesign.GDActionArray AirStrikeTargetAcquired { get { return m_airStrikeTargetAcquired; } }
            public GameDesign.GDActionArray AirStrikeTargetLost { get { return m_airStrikeTargetLost; } }
            public GameDesign.GDActionArray CameraZoomTriggered { get { return m_cameraZoomTriggered; } }
            public GameDesign.GDActionArray CameraZoomStopped { get { return m_cameraZoomStopped; } }
            /// <summary>
            /// Returns the cached hash rather than the string, so it stays -1 until UpdateHashCache
            /// has run.
            /// </summary>
            public int ZoomUiAudioParameter { get { return m_zoomUiAudioParameterHash; } }

            /// <summary>
            /// Recomputes the cached hash from the serialized name. The enclosing class's OnEnable
            /// calls it.
            /// </summary>
            public void UpdateHashCache()
            {
                // Resets the hash first so that clearing the name on the asset drops the old hash
                // instead of keeping it.
                m_zoomUiAudioParameterHash = -1;

                // A null or empty name keeps the -1 marker; any other name is hashed through
                // Engine.HashUtils.
                if( m_zoomUiAudioParameter != null && m_zoomUiAudioParameter.Length > 0 )
                    m_zoomUiAudioParameterHash = Engine.HashUtils.HashString( m_zoomUiAudioParameter );
            }
        }
        
        [Serializable]
        public class GameModeIndicatorEvents
        {
            /// <summary>
            /// The enum starts at two entrants, so the index is the entrant count minus two: four
            /// players map to FourPlayer at index 2, and six players map to index 4.
            /// </summary>
            public enum EEntrantCount
            {
                TwoPlayer = 0,
                ThreePlayer,
                FourPlayer,
                FivePlayer,
                SixPlayer,
            }
            /// <summary>
            /// Centred on NoChange at index 3, so the index is the point change plus three: -2 maps
            /// to index 1 and +3 to index 6. Changes beyond plus or minus three have no entry.
            /// </summary>
            public enum EPointsIncrements
            {
                NegativeThree = 0,
                NegativeTwo,
                NegativeOne,
                NoChange,
                PlusOne,
                PlusTwo,
                PlusThree,
            }

            /// <summary>
            /// Closing the generic EnumeratedProperties over EEntrantCount gives the field a
            /// concrete serializable type keyed by entrant count.
            /// </summary>
            [Serializable]
            public class PlayerPillsAppearActions : Engine.EnumeratedProperties<EEntrantCount, GameDesign.GDActionArray> { }

            /// <summary>
            /// Uses the same pattern keyed by point change, so each increment from -3 to +3 can
            /// have its own actions.
            /// </summary>
            [Serializable]
            public class PointsIncrementActions : Engine.EnumeratedProperties<EPointsIncrements, GameDesign.GDActionArray> { }

            [SerializeField]
            private GameDesign.GDActionArray m_indicatorAppearsActions;

            /// <summary>
            /// Both keyed containers are created inline, but the plain indicator array above has no
            /// initializer.
            /// </summary>
            [SerializeField]
            private PlayerPillsAppearActions m_playerPillsAppearActions = new PlayerPillsAppearActions();

            [SerializeField]
            private PointsIncrementActions m_pointsIncrementActions = new PointsIncrementActions();

            public GameDesign.GDActionArray IndicatorAppearsActions   { get { return m_indicatorAppearsActions; } }

            public PlayerPillsAppearActions PlayerPillsAppear         { get { return m_playerPillsAppearActions; } }

            public PointsIncrementActions   PointIncrementActions     { get { return m_pointsIncrementActions; } }
        }

        /// <summary>
        /// Sets the camera zoom's start delay and duration, 20 and 30 by default.
        /// CameraZoomProperties exposes them.
        /// </summary>
        [Serializable]
        public class CameraZoom
        {
            [SerializeField]
            private float m_startDelay = 20.0f;
            [SerializeField]
            private float m_duration = 30.0f;

            public float StartDelay { get { return m_startDelay; } }
            public float Duration { get { return m_duration; } }
        }

        /// <summary>
        /// Three tiers starting at zero that serve as keys for the float tables in NetworkValues.
        /// </summary>
        public enum ENetworkStrength
        {
            Weak = 0,
            Average,
            Strong
        }

        [Serializable]
        public class NetworkStrengthValues : Engine.EnumeratedValues<ENetworkStrength, float> { }

        /// <summary>
        /// Both tables are keyed by ENetworkStrength. Neither field has an initializer, so both
        /// come from serialized data.
        /// </summary>
        [Serializable]
        public class NetworkValues
        {
            [SerializeField]
            private NetworkStrengthValues m_strengthRange;
            [SerializeField]
            private NetworkStrengthValues m_strengthScalars;

            public NetworkStrengthValues StrengthRange { get { return m_strengthRange; } }
            public NetworkStrengthValues StrengthScalars { get { return m_strengthScalars; } }
        }

        /// ---------------------------------------------------------------------------------------------
        [Serializable]
        public class AirStrikeProperties
        {
            [Tooltip("The sprite that will appear on the ability indicator")]
            [SerializeField]    protected   Sprite                      m_weaponIcon;

            public float                          ShpereCastRadius           { get { return m_sphereCastRadius; } }
            [Tooltip("The bigger this number the easier it is to keep vehicles targeted for the player")]
            [SerializeField]    protected   float                         m_sphereCastRadius            = 2.0f;
            public float                          MaxCameraDistance { get { return m_maxCameraDistance; } }
            [Tooltip("The max distance from the camera an object can be before they can no longer be targeted")]
            [SerializeField]    private   float                         m_maxCameraDistance             = 100.0f;
            /// <summary>
            /// Lock-on and lock-off both default to 2.0, so winding a full lock back to the start
            /// takes as long as building it did.
            /// </summary>
            [Tooltip("The length (in seconds) of time it takes to lock on to a target")]
            [SerializeField]    protected float                         m_lockonDuration            = 2.0f;
            public float            LockonDuration          { get { return m_lockonDuration; } }
            [Tooltip("The length (in seconds) of time it takes to return to the start of the lockon sequence")]
            [SerializeField]    protected float                         m_lockoffDuration            = 2.0f;
            public float            LockoffDuration          { get { return m_lockoffDuration; } }
            /// <summary>
            /// Two separate cooldowns: the initial one applies before any missile has been
            /// launched, and the standard one applies after a missile hits. Both default to 5.0, so
            /// they differ only once edited.
            /// </summary>
            [Tooltip("The length (in seconds) of the airstrike cooldown when player cannot fire (before they have launched any missile)")]
            [SerializeField]    protected float                         m_initialCooldownDuration   = 5.0f;
            public float            InitialCooldownDuration { get { return m_initialCooldownDuration; } }
            [Tooltip("The length (in seconds) of the airstrike cooldown when player cannot fire (after missile has hit)")]
            [SerializeField]    protected float                         m_cooldownDuration   = 5.0f;
            public float            StandardCooldownDuration { get { return m_cooldownDuration; } }
            public Sprite                         WeaponIcon { get { return m_weaponIcon; } }

            /// <summary>
            /// Has no initializer, so the spawn action exists only if it is assigned on the asset.
            /// </summary>
            [Tooltip("An action that spawns the missile when the player hits the Fire button while targeting an enemy")]
            [SerializeField]    protected GameDesign.GDActionSpawnDeployable   m_spawnMissileAction;

            public GameDesign.GDActionSpawnDeployable   SpawnMissileAction { get { return m_spawnMissileAction; } }

            /// <summary>
            /// Works with the track-space offset below to place the missile above and behind the
            /// vehicle. With both defaults at 100, it starts 100 up and 100 back along the track.
            /// </summary>
            [Tooltip("How high above the track to spawn the missile")]
            [SerializeField] protected float m_verticalMissileSpawnOffset = 100.0f;
            public float  VerticalMissileSpawnOffset
            {
                get
                {
                    return m_verticalMissileSpawnOffset;
                }
            }

            [Tooltip("How far behind the vehicle (in track space) to spawn the missile")]
            [SerializeField] protected float m_trackSpaceMissileSpawnOffset = 100.0f;
            public float TrackSpaceMissileSpawnOffset
            {
                get
                {
                    return m_trackSpaceMissileSpawnOffset;
                }
            }

            /// <summary>
            /// Starts as an AnimationCurve with no keys, so the curve must be authored on the asset
            /// to shape input.
            /// </summary>
            [Tooltip("A curve that is applied to the input to help smooth movement")]
            [SerializeField] protected AnimationCurve m_inputCurve = new AnimationCurve();
            public AnimationCurve InputCurve
            {
                get
                {
                    return m_inputCurve;
                }
            }
        }

        /// ---------------------------------------------------------------------------------------------
        /// ---------------------------------------------------------------------------------------------
        [Tooltip("Enable a debug OSD that shows the entrant's position and progress")]
        [SerializeField]    protected   bool                        m_enableDebugOsd;
        [Tooltip("Buffer time where we consider it a draw if two players get eliminated within this much time of each other")]
        [SerializeField]    protected   AirStrikeProperties         m_airstrikeProperties = new AirStrikeProperties();
        /// <summary>
        /// These groups are created inline so that a new asset starts with each group's own
        /// defaults in place.
        /// </summary>
        [SerializeField]    protected   NetworkValues               m_networkValues = new NetworkValues();
        [SerializeField]    protected   EventTriggers               m_eventTriggers = new EventTriggers();
        [SerializeField]    protected   GameModeIndicatorEvents     m_gameModeIndicatorEvents = new GameModeIndicatorEvents();
        [SerializeField]    protected   CameraZoom                  m_cameraZoomProperties = new CameraZoom();
        [SerializeField]    protected   GameDesign.GDActionArray    m_hideVehicleActions = new GameDesign.GDActionArray();
        [SerializeField]    protected   GameDesign.GDActionArray    m_unhideVehicleActions = new GameDesign.GDActionArray();
        [SerializeField]    protected   GameDesign.GDActionArray    m_onStartPlayingActions = new GameDesign.GDActionArray();
        /// ---------------------------------------------------------------------------------------------
        [Tooltip("How long the match will last before entering overtime")]
        [SerializeField]    protected   int    m_timeLimit = 5 * 60; // five minutes
        [Tooltip("How long the match will last before entering overtime")]
        [SerializeField]    protected   float   m_minDrawDuration = 0.5f;
        /// ---------------------------------------------------------------------------------------------
        [Tooltip("Determines the speed that player camera weights adjust by smoothing")]
        [SerializeField]    protected   float               m_cameraWeightSmoothingSpeed = 0.8f;
        /// <summary>
        /// With the default 0.5 buffer, eliminations at 10.0 and 10.4 count as a draw, while
        /// eliminations at 10.0 and 10.6 do not.
        /// </summary>
        [Tooltip("Buffer time where we consider it a draw if two players get eliminated within this much time of each other")]
        [SerializeField]    protected   float               m_eliminationBuffer = 0.5f;
        /// <summary>
        /// With the default 10, a vehicle 8 units past the camera boundary survives and one 12
        /// units past is eliminated.
        /// </summary>
        [Tooltip("How far beyond the camera boundary a vehicle can be before being eliminated")]
        [SerializeField] protected float                    m_destructionMargin              = 10.0f;
        /// <summary>
        /// Works with ConstrainFirstPlayerWeight: inside a 15-unit band at the screen edge the
        /// leader's camera weight is boosted, by at most 10 with the defaults.
        /// </summary>
        [Tooltip("Margin around the screen (in world coords) that boosts the lead players weight to prevent them from driving off screen")]
        [SerializeField]   protected   float                m_constrainFirstPlayerMargin = 15.0f;
        /// <summary>
        /// A vehicle's weight scales down across this band outside the track, reaching zero 25
        /// units out with the default.
        /// </summary>
        [Tooltip("Margin around the track where vehicle weight scales to zero (for reducing weight of off track vehicles)")]
        [SerializeField] protected float                    m_trackBoundsMargin              = 25.0f;
        [Tooltip("Maximum added weight for the leading player")]
        [SerializeField]    protected   float               m_constrainFirstPlayerWeight = 10.0f;
        /// ---------------------------------------------------------------------------------------------
        [Tooltip("The length (in seconds) of the round restart countdown")]
        [SerializeField]    protected   float           m_roundRestartDuration = 5.0f;
        /// <summary>
        /// The argument 6 only sets capacity. The list starts empty, so the weights come entirely
        /// from serialized data.
        /// </summary>
        [Tooltip("Default camera weights per position")]
        [SerializeField]    protected   List< float >   m_rankedCameraWeights = new List< float >( 6 ); //Index is the rank/position, 0 being the winning player
        /// <summary>
        /// Built the same capacity-only way, so the list is empty until serialized data fills it.
        /// </summary>
        [Tooltip("Number of points required to win (per number of entrants)")]
        [SerializeField]    protected   List< int >     m_targetPointsPerEntrantCount = new List< int >( 6 );
        /// <summary>
        /// Each array is created with one slot per player for its entrant count, from six down to
        /// two, and every slot stays zero until set on the asset.
        /// </summary>
        [Tooltip("The number of points won/lost when eliminated (six player games)")]
        [SerializeField]    protected   int[]                       m_sixPlayerPointsIncrements     = new int[ 6 ];
        [Tooltip("The number of points won/lost when eliminated (five player games)")]
        [SerializeField]    protected   int[]                       m_fivePlayerPointsIncrements    = new int[ 5 ];
        [Tooltip("The number of points won/lost when eliminated (four player games)")]
        [SerializeField]    protected   int[]                       m_fourPlayerPointsIncrements    = new int[ 4 ];
        [Tooltip("The number of points won/lost when eliminated (three player games)")]
        [SerializeField]    protected   int[]                       m_threePlayerPointsIncrements   = new int[ 3 ];
        [Tooltip("The number of points won/lost when eliminated (two player games)")]
        [SerializeField]    protected   int[]                       m_twoPlayerPointsIncrements     = new int[ 2 ];


        /// <summary>
        /// These getters return the held instances, so every caller shares the same nested settings
        /// objects.
        /// </summary>
        public AirStrikeProperties AirStrike                { get { return m_airstrikeProperties; } }
        public NetworkValues NetworkLatencyValues           { get { return m_networkValues; } }
        public EventTriggers EventActions                   { get { return m_eventTriggers; } }
        public GameModeIndicatorEvents GameModeIndicatorEvent { get { return m_gameModeIndicatorEvents; } }
        public CameraZoom CameraZoomProperties              { get { return m_cameraZoomProperties; } }
        public GameDesign.GDActionArray HideVehicleActions  { get { return m_hideVehicleActions; } }
        public GameDesign.GDActionArray UnhideVehicleActions { get { return m_unhideVehicleActions; } }
        public GameDesign.GDActionArray OnStartPlayingActions { get { return m_onStartPlayingActions; } }
        /// ---------------------------------------------------------------------------------------------
        public bool     EnableDebugOsd     { get { return m_enableDebugOsd; } }
        /// <summary>
        /// Held as an int, so the limit is a whole number; the default is 300.
        /// </summary>
        public int      TimeLimit { get { return m_timeLimit; } }
        public float    MinDrawDuration { get { return m_minDrawDuration; } }
        public float    CameraWeightSmoothingSpeed { get { return m_cameraWeightSmoothingSpeed; } }
        public float    EliminationBuffer { get { return m_eliminationBuffer; } }
        public float DestructionMargin
        {
            get
            {
                return m_destructionMargin;
            }
        }
        public float ConstrainFirstPlayerMargin
        {
            get
            {
                return m_constrainFirstPlayerMargin;
            }
        }
        public float TrackBoundsMargin
        {
            get
            {
                return m_trackBoundsMargin;
            }
        }
        public float ConstrainFirstPlayerWeight
        {
            get
            {
                return m_constrainFirstPlayerWeight;
            }
        }
        public float RoundRestartDuration
        {
            get
            {
                return m_roundRestartDuration;
            }
        }
        /// <summary>
        /// Returns the list itself rather than a copy, so changes made through this property alter
        /// the stored weights.
        /// </summary>
        public List< float > RankedCameraWeights
        {
            get
            {
                return m_rankedCameraWeights;
            }
        }
        public List< int > TargetPointsPerEntrantCount
        {
            get
            {
                return m_targetPointsPerEntrantCount;
            }
        }
        /// <summary>
        /// Like the list getters, these return the arrays themselves. Each array's length comes
        /// from its initializer or from serialized data, not from the property.
        /// </summary>
        public int[] SixPlayerPointsIncrements
        {
            get
            {
                return m_sixPlayerPointsIncrements;
            }
        }
        public int[] FivePlayerPointsIncrements
        {
            get
            {
                return m_fivePlayerPointsIncrements;
            }
        }
        public int[] FourPlayerPointsIncrements
        {
            get
            {
                return m_fourPlayerPointsIncrements;
            }
        }
        public int[] ThreePlayerPointsIncrements
        {
            get
            {
                return m_threePlayerPointsIncrements;
            }
        }
        public int[] TwoPlayerPointsIncrements
        {
            get
            {
                return m_twoPlayerPointsIncrements;
            }
        }

        /// <summary>
        /// Runs the base enable step first, then refreshes the hash cache. Without this call,
        /// ZoomUiAudioParameter would stay -1 whatever name is serialized.
        /// </summary>
        public override void OnEnable()
        {
            base.OnEnable();

            m_eventTriggers.UpdateHashCache();
        }
    }
}
