/*
 * Holds the bomb delivery mode's settings as Unity-serialized fields behind read-only properties.
 * The timing values describe a sequence: a delay before the first bomb spawn, a countdown while
 * the bomb is in the score zone, then an explosion phase in which SpawnBaseExplosionAction fires
 * repeatedly at points within ExplosionSpawnRadius, spaced by gaps between the min and max spawn
 * values. Nothing here checks or clamps a value, so related pairs must be kept consistent on the
 * asset.
 */
using System;
using UnityEngine;

namespace Gameplay
{
    /// -------------------------------------------------------------------------------------------------
    [Serializable]
    public class GameModeBombDeliveryProperties : BattleModeProperties
    {
        /// ---------------------------------------------------------------------------------------------
        public GameDesign.GDState       CarryingBombState { get { return m_carryingBombState; } }
        /// <summary>
        /// Has no initializer, so its value comes only from the serialized data on the asset.
        /// </summary>
        [Tooltip("The state that gets applied when carrying the flag")]
        [SerializeField] protected GameDesign.GDState   m_carryingBombState;

        /// ---------------------------------------------------------------------------------------------
        public GameDesign.GDActionArray     SpawnBaseExplosionAction { get { return m_spawnBaseExplosion; } }
        /// <summary>
        /// Created inline so a newly constructed properties object already holds an action array;
        /// serialized data overwrites it on load.
        /// </summary>
        [SerializeField][Tooltip("Triggered multiple times in multiple locations around the base while bomb is in exploding state")]
        protected  GameDesign.GDActionArray m_spawnBaseExplosion  = new GameDesign.GDActionArray( 0 );

        /// -------------------------------------------------------------------------------------------------
        [Serializable]
        public class TeamMomentumProperties
        {
            /// <summary>
            /// Both limits apply to the tween delta that drives the bomb's on-screen colour. With
            /// the defaults, a delta under 0.025 belongs to neither team and 0.08 is the most
            /// either team can reach, which leaves a usable band of 0.055. Nothing here stops the
            /// minimum from being set above the maximum.
            /// </summary>
            [SerializeField]
            [Tooltip("The minimum tween delta required to affiliate the momentum with either team")]
            private float m_minRequiredMomentum = 0.025f;
            [SerializeField]
            [Tooltip("The maximum momentum a team can have")]
            private float m_maxMomentum         = 0.08f;

            public float MinRequiredMomentum { get { return m_minRequiredMomentum; } }
            public float MaxMomentum { get { return m_maxMomentum; } }
        }

        /// ---------------------------------------------------------------------------------------------
        public float    InitialSpawnDelay     { get { return m_initialSpawnDelay; } }
        /// <summary>
        /// Has no default, so it reads as zero until it is set on the asset.
        /// </summary>
        [SerializeField][Tooltip("How long to wait before spawning the bomb for the first time")]
        protected float m_initialSpawnDelay;

        /// ---------------------------------------------------------------------------------------------
        public float    TransitionToFadeDuration     { get { return m_transitionToFadeDuration; } }
        /// <summary>
        /// Pairs with FadeDuration in the order the two tooltips give: with 1.0 here and 0.5 there,
        /// the timer is fully faded 1.5 after this wait begins.
        /// </summary>
        [SerializeField][Tooltip("How long to wait before fading off the countdown timer")]
        protected float m_transitionToFadeDuration;

        /// ---------------------------------------------------------------------------------------------
        public float    FadeDuration { get { return m_fadeDuration; } }
        [SerializeField][Tooltip("How long fading off the countdown timer takes")]
        protected float m_fadeDuration;

        /// ---------------------------------------------------------------------------------------------
        public float    CountdownDuration { get { return m_countdownDuration; } }
        [SerializeField][Tooltip("How long it takes for the bomb to explode while in the score zone")]
        protected float m_countdownDuration;

        /// ---------------------------------------------------------------------------------------------
        public float    ExplosionDuration { get { return m_explosionDuration; } }
        /// <summary>
        /// Bounds the phase in which SpawnBaseExplosionAction is triggered repeatedly. With 3.0
        /// here and spawn gaps between 0.2 and 0.5, roughly 6 to 15 explosions fit.
        /// </summary>
        [SerializeField][Tooltip("How long the base explosion state plays for")]
        protected float m_explosionDuration;

        /// ---------------------------------------------------------------------------------------------
        public float    MinExplosionSpawnRate { get { return m_minExplosionSpawnRate; } }
        /// <summary>
        /// Despite the Rate name, both values are gaps in time between spawns, so larger values
        /// mean fewer explosions. Nothing makes the minimum stay at or below the maximum.
        /// </summary>
        [SerializeField][Tooltip("Minimum time between explosions being spawned during the bomb explosion state")]
        protected float m_minExplosionSpawnRate;

        /// ---------------------------------------------------------------------------------------------
        public float    MaxExplosionSpawnRate { get { return m_maxExplosionSpawnRate; } }
        [SerializeField][Tooltip("Maximum time between explosions being spawned during the bomb explosion state")]
        protected float m_maxExplosionSpawnRate;

        /// ---------------------------------------------------------------------------------------------
        public float    ExplosionSpawnRadius { get { return m_explosionSpawnRadius; } }
        [SerializeField][Tooltip("Maximum radius to spawn explosions in while in after scoring a point")]
        protected float m_explosionSpawnRadius;

        /// ---------------------------------------------------------------------------------------------
        public UnityEngine.Color   TeamAColour { get { return m_teamADropZoneColour; } }
        /// <summary>
        /// Exposed as TeamAColour although it holds the drop zone A outline colour. If unset, a
        /// Color field keeps all components at zero, which is fully transparent black.
        /// </summary>
        [SerializeField][Tooltip("Colour of the outline for drop zone A")]
        protected UnityEngine.Color  m_teamADropZoneColour;

        /// ---------------------------------------------------------------------------------------------
        public UnityEngine.Color   TeamBColour { get { return m_teamBDropZoneColour; } }
        /// <summary>
        /// Team B's colour is set independently of team A's, and nothing here keeps the two
        /// distinct.
        /// </summary>
        [Tooltip("Colour of the outline for drop zone B")]
        [SerializeField]
        protected UnityEngine.Color  m_teamBDropZoneColour;

        /// ---------------------------------------------------------------------------------------------
        public TeamMomentumProperties TeamMomentum { get { return m_teamMomentum; } }
        /// <summary>
        /// Created inline so a new asset starts with the 0.025 and 0.08 momentum defaults.
        /// </summary>
        [SerializeField][Tooltip("Controls the colour of the bomb on the OSD")]
        protected TeamMomentumProperties m_teamMomentum = new TeamMomentumProperties();
    }
}
