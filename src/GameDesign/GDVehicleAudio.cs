/*
 * Stores a vehicle's engine and driving sound setup as a serialized design asset. It holds engine
 * sound events and per-gear speed and RPM ranges. It also holds load ratios, plus thresholds and
 * min/max repeat and validation times for the det and run sounds. Events for surfaces, impacts and
 * peel-out complete the set. Every setting is a private serialized field exposed through a
 * read-only property, so the class offers no way to change them from code. No behaviour lives
 * here; it is configuration only.
 */
using System;
using UnityEngine;
using Engine;
using Engine.Audio;


namespace GameDesign
{
    [GameAsset( (int)GameAssetType.GameDesignAsset, Category = "GameDesignAudio", PrefixWithType = true, RemovePrefix = "GDAudio" )]
    [DebugLogOptions( 0xC95BAE, typeof( GDVehicleAudio ), ShowLog = DebugEntryManager.ShowLogMode.On, ShowTimeStamp = false, ShowHierarchyIndicator = false, ShowPropertyLayout = true )]
    public class GDVehicleAudio : GDElement
    {
        /// <summary>
        /// Gear kinds used as the keys of the enumerated gear table m_gears.
        /// </summary>
        public enum GearType
        {
            Start,
            Cruise,
            Reverse
        }

        /// <summary>
        /// Per-gear ranges. The speed tween span defaults to 0 through 1 and the RPM span to 900
        /// through 5000, plus a limiter value of 300.
        /// </summary>
        [Serializable]
        public class GearDescription
        {
            public float m_minSpeedTween;
            public float m_maxSpeedTween = 1.0f;

            public int m_minRPM = 900;
            public int m_maxRPM = 5000;
            public int m_limiterRPM = 300;
        };

        /// <summary>
        /// A concrete, non-generic subclass gives Unity's serializer a closed type for storing the
        /// gear table.
        /// </summary>
        [Serializable]
        public class GearEnumeratedGearDescription : EnumeratedProperties<GearType, GearDescription> {};

        /// <summary>
        /// Both engine events default to empty names in the Vehicle category at Vital level, while
        /// the events further down use Optional.
        /// </summary>
        [SerializeField] private SoundEventDescription m_engineSoundEvent = new SoundEventDescription( String.Empty, String.Empty, CategoryType.Vehicle, CategoryLevel.Vital );
        [SerializeField] private SoundEventDescription m_engineUiSoundEvent = new SoundEventDescription( String.Empty, String.Empty, CategoryType.Vehicle, CategoryLevel.Vital );

        [SerializeField] private GearEnumeratedGearDescription m_gears = new GearEnumeratedGearDescription();

        /// <summary>
        /// The load ratios are plain multipliers. The slide tween ratio defaults to a negative
        /// value, -1.2, unlike the other three.
        /// </summary>
        [SerializeField] private float m_loadThrottleRatio = 0.6f;
        [SerializeField] private float m_loadReverseRatio =0.1f;
        [SerializeField] private float m_loadTractionRatio = 0.4f;
        [SerializeField] private float m_loadSlideTweenRatio = -1.2f;

        /// <summary>
        /// m_peelOutThreshold is exposed as PeelOutLoadThreshold, and the det repeat pair defaults
        /// to 0.1 and 1.0.
        /// </summary>
        [SerializeField] private float m_peelOutThreshold = 0.7f;
        [SerializeField] private float m_detThreshold = 0.76f;
        [SerializeField] private float m_detMinRepeat = 0.1f;
        [SerializeField] private float m_detMaxRepeat = 1.0f;

        /// <summary>
        /// Run settings: the threshold defaults below zero at -0.1, the repeat pair to 0.1 and 0.6,
        /// and the validation pair to 3 and 5.
        /// </summary>
        [SerializeField] private float m_runThreshold = -0.1f;
        [SerializeField] private float m_runValidationThreshold = 0.5f;
        [SerializeField] private float m_runMinRepeat = 0.1f;
        [SerializeField] private float m_runMaxRepeat = 0.6f;
        [SerializeField] private float m_runMinValidation = 3.0f;
        [SerializeField] private float m_runMaxValidation = 5.0f;

        /// <summary>
        /// Exposed as MinimumAirTimeForGroundImpact, with a default of 1.0.
        /// </summary>
        [SerializeField] private float m_minimumAirTimeForGroundImpact = 1.0f;

        /// <summary>
        /// The surface, det, run, impact and peel-out events default to empty names in the Vehicle
        /// category at Optional level.
        /// </summary>
        [SerializeField] private SoundEventDescription m_surfaceSoundEvent = new SoundEventDescription( String.Empty, String.Empty, CategoryType.Vehicle, CategoryLevel.Optional );
        [SerializeField] private SoundEventDescription m_detSoundEvent = new SoundEventDescription( String.Empty, String.Empty, CategoryType.Vehicle, CategoryLevel.Optional );
        [SerializeField] private SoundEventDescription m_runSoundEvent = new SoundEventDescription( String.Empty, String.Empty, CategoryType.Vehicle, CategoryLevel.Optional );
        [SerializeField] private SoundEventDescription m_surfaceTransitionSoundEvent = new SoundEventDescription( String.Empty, String.Empty, CategoryType.Vehicle, CategoryLevel.Optional );
        [SerializeField] private SoundEventDescription m_surfaceImpactSoundEvent = new SoundEventDescription( String.Empty, String.Empty, CategoryType.Vehicle, CategoryLevel.Optional );
        [SerializeField] private SoundEventDescription m_groundImpactSoundEvent = new SoundEventDescription( String.Empty, String.Empty, CategoryType.Vehicle, CategoryLevel.Optional );
        [SerializeField] private SoundEventDescription m_vehicleImpactSoundEvent = new SoundEventDescription( String.Empty, String.Empty, CategoryType.Vehicle, CategoryLevel.Optional );
        [SerializeField] private SoundEventDescription m_peelOutSoundEvent = new SoundEventDescription( String.Empty, String.Empty, CategoryType.Vehicle, CategoryLevel.Optional );

        /// <summary>
        /// BankId is set from String.Empty here and returned as a string by Bank, so it converts
        /// implicitly both ways.
        /// </summary>
        [SerializeField] private BankId m_bankName = String.Empty;

        /// <summary>
        /// Each read-only accessor below returns its backing field with no checks.
        /// </summary>
        public SoundEventDescription EngineSoundEvent
        {
            get { return m_engineSoundEvent; }
        }
        public SoundEventDescription EngineUiSoundEvent
        {
            get { return m_engineUiSoundEvent; }
        }
        /// <summary>
        /// Returns the gear table object itself, so changes made through it alter this asset's
        /// data.
        /// </summary>
        public GearEnumeratedGearDescription Gears
        {
            get { return m_gears; }
        }
        public float LoadSlideTweenRatio
        {
            get { return m_loadSlideTweenRatio; }
        }
        public float LoadThrottleRatio
        {
            get { return m_loadThrottleRatio; }
        }
        public float LoadTractionRatio
        {
            get { return m_loadTractionRatio; }
        }
        public float LoadReverseRatio
        {
            get { return m_loadReverseRatio; }
        }
        public float DetThreshold
        {
            get { return m_detThreshold; }
        }
        public float DetMinRepeat
        {
            get { return m_detMinRepeat; }
        }
        public float DetMaxRepeat
        {
            get { return m_detMaxRepeat; }
        }
        public float RunMinValidation
        {
            get { return m_runMinValidation; }
        }
        public float RunMaxValidation
        {
            get { return m_runMaxValidation; }
        }
        public float RunMinRepeat
        {
            get { return m_runMinRepeat; }
        }
        public float RunMaxRepeat
        {
            get { return m_runMaxRepeat; }
        }
        public float RunThreshold
        {
            get { return m_runThreshold; }
        }
        public float RunValidationThreshold
        {
            get { return m_runValidationThreshold; }
        }
        public float MinimumAirTimeForGroundImpact
        {
            get { return m_minimumAirTimeForGroundImpact; }
        }
        public float PeelOutLoadThreshold
        {
            get { return m_peelOutThreshold; }
        }
        public SoundEventDescription SurfaceSoundEvent
        {
            get { return m_surfaceSoundEvent; }
        }
        public SoundEventDescription RunSoundEvent
        {
            get { return m_runSoundEvent; }
        }
        public SoundEventDescription DetSoundEvent
        {
            get { return m_detSoundEvent; }
        }
        public SoundEventDescription SurfaceTransitionSoundEvent
        {
            get { return m_surfaceTransitionSoundEvent; }
        }
        public SoundEventDescription SurfaceImpactSoundEvent
        {
            get { return m_surfaceImpactSoundEvent; }
        }
        public SoundEventDescription GroundImpactSoundEvent
        {
            get { return m_groundImpactSoundEvent; }
        }
        public SoundEventDescription VehicleImpactSoundEvent
        {
            get { return m_vehicleImpactSoundEvent; }
        }
        public SoundEventDescription PeelOutSoundEvent
        {
            get { return m_peelOutSoundEvent; }
        }
        public string Bank
        {
            get { return m_bankName; }
        }
    };
}
