/*
 * Defines the shared behaviour of a laser beam. It tracks what the beam hits, reports hit
 * transitions and periodic ticks to an IGDLaserEventReceiver, and steps a power level up while the
 * beam stays on a valid target and down otherwise. Subclasses override Update: they call the base
 * first, then cast their beam, fill the start, end and length fields, and pass the hit to
 * ProcessTarget. Because UpdatePower runs inside the base call, power reacts to the hit recorded
 * on the previous update. GetPosition turns a distance along the beam into a world point, which
 * beam particles use for placement.
 */
using UnityEngine;
using Engine;

namespace GameDesign
{
    /// <summary>
    /// A value between 0 and 1. GDLaserPowerValues pairs it with the GDLaserPowerLevel enum through
    /// EnumeratedProperties.
    /// </summary>
    [System.Serializable]
    public class GDLaserPowerValue
    {
        [SerializeField] [Range(0,1)] public float Power = 0.0f;
    }

    [System.Serializable]
    public class GDLaserPowerValues : Engine.EnumeratedProperties<GDLaserPowerLevel, GDLaserPowerValue>
    {
    }

    public abstract class GDLaserLogic
    {
        protected IGDLaserEventReceiver m_eventReceiver;
        protected GDObject              m_owner;

        /// <summary>
        /// Hit state left by the last ProcessTarget call: a collider alone means a non-target, and
        /// a set object means a valid target. Comparing each new hit against these decides which
        /// start and stop events fire.
        /// </summary>
        protected Collider              m_currentlyHitCollider;
        protected GDObject              m_currentlyHitObject;
        
        protected bool                  m_isActive;

        protected Vector3               m_startPosition;
        protected Vector3               m_startDirection;
        protected Vector3               m_endPosition;
        protected Vector3               m_endDirection;
        protected float                 m_length;

        protected GDObject              m_target;
        /// <summary>
        /// Counts down to zero. A tick fires only at zero and then restarts this timer at
        /// GDConstants.TickInterval.
        /// </summary>
        protected float                 m_tickCooldownTimer;

        protected float                 m_powerChangeTimer;
        protected bool                  m_chargingUp;
        protected GDLaserPowerLevel     m_powerLevel;
        /// <summary>
        /// Fractional level for smooth visuals, for example 0.25 when a quarter of the way from
        /// level 0 to level 1.
        /// </summary>
        protected float                 m_powerTween;
        /// <summary>
        /// Set by the PowerLevel setter. While it is true, UpdatePower leaves the level, timer and
        /// tween untouched.
        /// </summary>
        protected bool                  m_overridePowerLevel;

        protected GDLaserLogicDataBase  m_baseLogicData;
        protected GDLaserGameplayData   m_gameplayData;

        public abstract void OnDestroy();

        public GDLaserLogic(GDObject owner, GDLaserGameplayData gameplayData, GDLaserLogicDataBase data, IGDLaserEventReceiver eventReceiver)
        {
            m_owner             = owner;
            m_eventReceiver     = eventReceiver;

            m_baseLogicData     = data;
            m_gameplayData      = gameplayData;
            m_isActive          = false;
        }

        public GDObject Owner               { get { return m_owner; } }
        public bool IsActive                { get { return m_isActive; } }
        public Vector3 StartPosition        { get { return m_startPosition; } }
        public Vector3 EndPosition          { get { return m_endPosition; } }
        public Vector3 StartDirection       { get { return m_startDirection; } }
        public Vector3 EndDirection         { get { return m_endDirection; } }
        public float Length                 { get { return m_length; } }
        public GDLaserPowerLevel PowerLevel { get { return m_powerLevel; } set { m_overridePowerLevel = true; m_powerLevel = value; } }
        public float PowerTween             { get { return m_powerTween; } }
        public GDObject Target              { get { return m_target; } }

        /// <summary>
        /// Activation hooks run only when the flag actually flips, so subclasses react once per
        /// transition. The cooldown is clamped at zero so a long frame leaves no negative
        /// remainder.
        /// </summary>
        public virtual void Update(bool active, Vector3 position, Vector3 direction, GDObject target, float ignoreCollisionsDistance)
        {
            m_tickCooldownTimer = Mathf.Max(0.0f, m_tickCooldownTimer - Time.deltaTime);
            m_target = target;

            if(m_isActive != active)
            {
                if(active)
                {
                    ActivateInternal();
                }
                else
                {
                    DeactivateInternal();
                }
            }

            UpdatePower();
        }

        public abstract Vector3 GetPosition(float distance);

        protected virtual void ActivateInternal()
        {
            m_isActive = true;
        }

        protected virtual void DeactivateInternal()
        {
            m_isActive = false;
        }

        /// <summary>
        /// A new object first fires a stop event for whatever was hit before, target or non-target,
        /// and then fires the start event. The same object on a different collider only swaps the
        /// stored collider and fires no events. With no object, a changed collider or leaving a
        /// target fires the matching stop event and then the non-target start. Targets and
        /// non-targets share one tick cooldown.
        /// </summary>
        protected void ProcessTarget(Collider collider, GDObject obj, bool critical)
        {
            if(obj != null)
            {
                if(m_currentlyHitObject != obj)
                {
                    if(m_currentlyHitObject != null)
                    {
                        m_eventReceiver.OnLaserStopsHittingTarget(this, m_currentlyHitObject);
                    }
                    else
                    {
                        if(m_currentlyHitCollider != null)
                        {
                            m_eventReceiver.OnLaserStopsHittingNonTarget(this, m_currentlyHitCollider);
                        }
                    }

                    m_currentlyHitCollider = collider;
                    m_currentlyHitObject = obj;
                    m_eventReceiver.OnLaserStartsHittingTarget(this, obj, critical);
                }

                m_currentlyHitCollider = collider;
            }
            else
            {
                if(m_currentlyHitCollider != collider || m_currentlyHitObject != null)
                {
                    if(m_currentlyHitObject != null)
                    {
                        m_eventReceiver.OnLaserStopsHittingTarget(this, m_currentlyHitObject);
                    }
                    else
                    {
                        if(m_currentlyHitCollider != null)
                        {
                            m_eventReceiver.OnLaserStopsHittingNonTarget(this, m_currentlyHitCollider);
                        }
                    }

                    m_currentlyHitCollider = collider;
                    m_currentlyHitObject = null;
                    m_eventReceiver.OnLaserStartsHittingNonTarget(this, collider);
                }
            }

            // This runs after the state above is updated, so the tick goes to the current hit.
            // With nothing hit, no tick fires and the cooldown keeps running down.
            if(m_tickCooldownTimer <= 0.0f)
            {
                if(m_currentlyHitObject != null)
                {
                    m_eventReceiver.OnLaserTicksOnTarget(this, m_currentlyHitObject, critical);
                    m_tickCooldownTimer = GDConstants.TickInterval;
                }
                else
                {
                    if(m_currentlyHitCollider != null)
                    {
                        m_eventReceiver.OnLaserTicksOnNonTarget(this, m_currentlyHitCollider);
                        m_tickCooldownTimer = GDConstants.TickInterval;
                    }
                }
            }
        }

        /// <summary>
        /// Switching between charging and discharging resets the timer and snaps the tween to the
        /// current whole level. Example with PowerUpDuration 1: at level 0, after 0.25 seconds on
        /// target the tween is 0.25. At 1 second the level rises to 1, the timer restarts, and the
        /// receiver gets the new and previous levels.
        /// </summary>
        protected void UpdatePower()
        {
            if(!m_overridePowerLevel)
            {
                var shouldCharge = m_isActive && m_currentlyHitObject != null;
                if(shouldCharge != m_chargingUp)
                {
                    m_chargingUp = shouldCharge;
                    m_powerChangeTimer = 0.0f;
                    m_powerTween = (int)m_powerLevel;
                }

                if(m_chargingUp)
                {
                    // Low and High bound the level, and both the +1 step and the int cast of the
                    // tween treat levels as consecutive enum values.
                    if(m_powerLevel < GDLaserPowerLevel.High)
                    {
                        m_powerChangeTimer += Time.deltaTime;

                        if(m_powerChangeTimer >= m_gameplayData.PowerUpDuration)
                        {
                            var prevPowerLevel = m_powerLevel;
                            m_powerLevel = m_powerLevel + 1;
                            m_powerChangeTimer = 0.0f;
                            m_powerTween = (int)m_powerLevel;
                            m_eventReceiver.OnLaserPowerLevelChanged(m_powerLevel, prevPowerLevel);
                        }
                        else if(m_gameplayData.PowerUpDuration > 0.0f)
                        {
                            m_powerTween = (int)m_powerLevel + m_powerChangeTimer / m_gameplayData.PowerUpDuration;
                        }
                    }
                }
                else
                {
                    if(m_powerLevel > GDLaserPowerLevel.Low)
                    {
                        m_powerChangeTimer += Time.deltaTime;

                        if(m_powerChangeTimer >= m_gameplayData.PowerDownDuration)
                        {
                            var prevPowerLevel = m_powerLevel;
                            m_powerLevel = m_powerLevel - 1;
                            m_powerChangeTimer = 0.0f;
                            m_powerTween = (int)m_powerLevel;
                            m_eventReceiver.OnLaserPowerLevelChanged(m_powerLevel, prevPowerLevel);
                        }
                        else if(m_gameplayData.PowerDownDuration > 0.0f)
                        {
                            // Discharging counts down: at level 2 with half of PowerDownDuration
                            // elapsed, the tween is 2 - 0.5 = 1.5.
                            m_powerTween = (int)m_powerLevel - m_powerChangeTimer / m_gameplayData.PowerDownDuration;
                        }
                    }
                }
            }
        }
    }
}
