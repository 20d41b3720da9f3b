/*
 * Holds the inspector-tuned gameplay settings of a laser. These cover which objects count as
 * targets, the FX prefabs for both beam ends, how fast power climbs and falls, and how far and
 * against which physics layers the beam is cast. They also include action lists for hit, tick and
 * power events. The laser logic reads these values during its updates, so a MaxLength changed
 * through the setter applies to the next raycast.
 */
using System;
using UnityEngine;

namespace GameDesign
{
    [Serializable]
    public class GDLaserGameplayData
    {
        /// <summary>
        /// The logic tests a hit object with this filter only when the filter is non-null. A
        /// rejected object keeps its collider, so the hit is reported through the non-target events
        /// instead of the target ones.
        /// </summary>
        [Tooltip("Optional: objects that will trigger a final collision for the projectile. Leaving it empty will consider all GDObjects as valid targets")]
        [SerializeField] private GDObjectFilter m_targetFilter;
    
        [Tooltip("The prefab that will be instantiated and attached to the start of the laser")]
        [SerializeField] private GameObject m_startFXPrefab;

        [Tooltip("The prefab that will be instantiated and attached to the end of the laser")]
        [SerializeField] private GameObject m_endFXPrefab;

        /// <summary>
        /// Seconds the beam must stay on a valid target to climb one power level.
        /// </summary>
        [SerializeField] private float m_powerUpDuration                = 1.0f;
        /// <summary>
        /// Seconds away from a valid target before the beam drops one power level. For both
        /// durations, a value of zero or less changes one level on every update, because the
        /// accumulated timer is never below zero.
        /// </summary>
        [SerializeField] private float m_powerDownDuration              = 1.0f;

        /// <summary>
        /// Used as the ray distance, and as the beam length whenever no usable hit is found.
        /// </summary>
        [SerializeField] private float m_maxLength                      = 1000.0f;
        /// <summary>
        /// Straight logic starts its ray this many units behind the muzzle, extends the ray by the
        /// same amount, and subtracts it from hit distances. With bias 3 and max length 1000 the
        /// ray is 1003 units long, and a hit at 10 gives a beam of 7. Flexible logic does not read
        /// this value.
        /// </summary>
        [Tooltip("Added distance behind the start point to raycast from. This is to avoid not detecting targets if the start position is inside their hitbox.")] [SerializeField] private float m_startPointBias = 3.0f;
        [Tooltip("Physics layers the projectile collides with.")] [SerializeField] private LayerMask m_collideWith              = GDConstants.DefaultProjectileMask;

        /// <summary>
        /// Action lists grouped by event kind, each with a setter so a whole list can be swapped at
        /// runtime. Target ticks have one unconditional list plus one list per power level.
        /// </summary>
        [Tooltip("Called when the laser starts hitting a valid target")]                [SerializeField] private GDActionArray m_onStartsHittingTarget        = new GDActionArray();
        [Tooltip("Called when the laser ticks on a valid target (always)")]            [SerializeField] private GDActionArray m_onTicksOnTarget              = new GDActionArray();
        [Tooltip("Called when the laser ticks on a valid target (low power)")]         [SerializeField] private GDActionArray m_onTicksOnTargetLowPower      = new GDActionArray();
        [Tooltip("Called when the laser ticks on a valid target (low power)")]         [SerializeField] private GDActionArray m_onTicksOnTargetMediumPower   = new GDActionArray();
        [Tooltip("Called when the laser ticks on a valid target (low power)")]         [SerializeField] private GDActionArray m_onTicksOnTargetHighPower     = new GDActionArray();
        [Tooltip("Called when the laser stops hitting a valid target (low power)")]    [SerializeField] private GDActionArray m_onStopsHittingTarget         = new GDActionArray();

        [Tooltip("Called when the laser starts hitting an invalid target")]            [SerializeField] private GDActionArray m_onStartsHittingNonTarget     = new GDActionArray();
        [Tooltip("Called when the laser ticks on an invalid target")]                  [SerializeField] private GDActionArray m_onTicksOnNonTarget           = new GDActionArray();
        [Tooltip("Called when the laser stops hitting an invalid target")]             [SerializeField] private GDActionArray m_onStopsHittingNonTarget      = new GDActionArray();

        [Tooltip("Called when the laser power level just changed")]                    [SerializeField] private GDActionArray m_onPowerLevelChanged          = new GDActionArray();

        public float PowerUpDuration          { get { return m_powerUpDuration; } }
        public float PowerDownDuration        { get { return m_powerDownDuration; } }

        /// <summary>
        /// This is the only numeric setting with a setter, and active logic reads it on every
        /// raycast.
        /// </summary>
        public float MaxLength                { get { return m_maxLength; } set { m_maxLength = value; } }
        public float StartPointBias           { get { return m_startPointBias; } }
        public LayerMask CollideWith          { get { return m_collideWith; } }
        public GDObjectFilter TargetFilter    { get { return m_targetFilter; } }

        public GDActionArray OnStartsHittingTarget { get { return m_onStartsHittingTarget; } set { m_onStartsHittingTarget = value; } }
        public GDActionArray OnTicksOnTarget { get { return m_onTicksOnTarget; } set { m_onTicksOnTarget = value; } }
        public GDActionArray OnTicksOnTargetLowPower { get { return m_onTicksOnTargetLowPower; } set { m_onTicksOnTargetLowPower = value; } }
        public GDActionArray OnTicksOnTargetMediumPower { get { return m_onTicksOnTargetMediumPower; } set { m_onTicksOnTargetMediumPower = value; } }
        public GDActionArray OnTicksOnTargetHighPower { get { return m_onTicksOnTargetHighPower; } set { m_onTicksOnTargetHighPower = value; } }
        public GDActionArray OnStopsHittingTarget { get { return m_onStopsHittingTarget; } set { m_onStopsHittingTarget = value; } }
        public GDActionArray OnStartsHittingNonTarget { get { return m_onStartsHittingNonTarget; } set { m_onStartsHittingNonTarget = value; } }
        public GDActionArray OnTicksOnNonTarget { get { return m_onTicksOnNonTarget; } set { m_onTicksOnNonTarget = value; } }
        public GDActionArray OnStopsHittingNonTarget { get { return m_onStopsHittingNonTarget; } set { m_onStopsHittingNonTarget = value; } }
        public GDActionArray OnPowerLevelChanged { get { return m_onPowerLevelChanged; } set { m_onPowerLevelChanged = value; } }
        public GameObject StartFXPrefab { get { return m_startFXPrefab; } set { m_startFXPrefab = value; } }
        public GameObject EndFXPrefab { get { return m_endFXPrefab; } set { m_endFXPrefab = value; } }
    }
}
