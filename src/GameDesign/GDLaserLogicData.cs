/*
 * Builds the laser's beam logic from serialized settings and supplies the two beam shapes.
 * GDLaserLogicData stores data for both shapes but uses only the one selected by m_type, both to
 * create the logic and to return its data. The straight logic raycasts along the aim direction on
 * each active update and ends the beam at the chosen hit, or at MaxLength when there is none. The
 * flexible logic bends a Bezier curve toward a given target, or raycasts without one and builds a
 * straight curve. Both pass the hit to ProcessTarget and answer GetPosition by clamping the
 * distance to the beam and mapping it onto the line or the curve.
 */
using System;
using UnityEngine;
using Engine;

namespace GameDesign
{
    [Serializable]
    public class GDLaserLogicData
    {
        public enum EType
        {
            Straight,
            Flexible
        }

        [SerializeField] private EType                          m_type                  = EType.Straight;
        [SerializeField] private GDLaserLogicDataStraight       m_straightData          = new GDLaserLogicDataStraight();
        [SerializeField] private GDLaserLogicDataFlexible       m_flexibleData          = new GDLaserLogicDataFlexible();

        public GDLaserLogic CreateLaserLogic(GDObject owner, GDLaserGameplayData gameplayData, IGDLaserEventReceiver eventReceiver)
        {
            switch(m_type)
            {
                case EType.Straight:
                    return m_straightData.CreateLaserLogic(owner, gameplayData, eventReceiver);
                case EType.Flexible:
                    return m_flexibleData.CreateLaserLogic(owner, gameplayData, eventReceiver);
                default:
                    break;
            }

            // Reached only for a stored type value outside the enum, in which case callers get
            // null.
            return null;
        }

        public GDLaserLogicDataBase Get()
        {
            switch(m_type)
            {
                case EType.Straight:
                    return m_straightData;
                case EType.Flexible:
                    return m_flexibleData;
                default:
                    break;
            }

            return null;
        }
    }

    [Serializable]
    public abstract class GDLaserLogicDataBase
    {
        public abstract GDLaserLogic CreateLaserLogic(GDObject owner, GDLaserGameplayData gameplayData, IGDLaserEventReceiver eventReceiver);
    }

    [Serializable]
    public class GDLaserLogicDataStraight : GDLaserLogicDataBase
    {
        public override GDLaserLogic CreateLaserLogic(GDObject owner, GDLaserGameplayData gameplayData, IGDLaserEventReceiver eventReceiver)
        {
            return new GDLaserLogicStraight(owner, gameplayData, this, eventReceiver);
        }
    }

    public class GDLaserLogicStraight : GDLaserLogic
    {
        /// <summary>
        /// A fixed buffer of 16 lets RaycastNonAlloc allocate nothing, and any hits beyond 16 are
        /// not recorded.
        /// </summary>
        private RaycastHit[]    m_raycastHit;

        public GDLaserLogicStraight(GDObject owner, GDLaserGameplayData gameplayData, GDLaserLogicDataStraight data, IGDLaserEventReceiver eventReceiver)
            : base(owner, gameplayData, data, eventReceiver)
        {
            m_raycastHit = new RaycastHit[16];
        }

        public override void OnDestroy()
        {
        }

        public override void Update(bool active, Vector3 position, Vector3 direction, GDObject target, float ignoreCollisionsDistance)
        {
            base.Update(active, position, direction, target, ignoreCollisionsDistance);

            if(m_isActive)
            {
                var bias = m_gameplayData.StartPointBias;
                // The ray starts bias units behind the muzzle and is bias units longer, so every
                // hit distance is measured from that shifted origin.
                var hitCount = Physics.RaycastNonAlloc(position - bias * direction, direction, m_raycastHit, m_gameplayData.MaxLength + bias, m_gameplayData.CollideWith);
                if(hitCount > 0)
                {
                    GDObject hitObject;
                    bool critical;
                    // The ignore distance is shifted by the same bias so it is measured from the
                    // same origin as the hits. An index of -1 means no usable hit.
                    var closestIndex = m_raycastHit.GetClosestIndex(hitCount, m_owner, ignoreCollisionsDistance + bias, out hitObject, out critical);
                        
                    if(hitObject != null)
                    {
                        // An object that fails the filter or is flagged invulnerable keeps its
                        // collider, so the hit is still reported as a non-target.
                        if(m_gameplayData.TargetFilter != null && !m_gameplayData.TargetFilter.TestObject(hitObject, m_owner)
                        || hitObject.Modifications != null && hitObject.Modifications.IsEnabled(GDModification.Invulnerable))
                        {
                            // Object failed filter, or is invulnerable: treat as non-object
                            hitObject = null;
                        }
                    }

                    if(closestIndex != -1)
                    {
                        // Converts the hit distance back to the muzzle: bias 3 and a hit at 10
                        // give a length of 7. A hit inside the bias zone clamps the length to
                        // zero.
                        m_length            = Mathf.Max(0.0f, m_raycastHit[closestIndex].distance - bias);
                        m_startPosition     = position;
                        m_startDirection    = direction;
                        m_endPosition       = position + direction * m_length;
                        m_endDirection      = direction;

                        ProcessTarget(m_raycastHit[closestIndex].collider, hitObject, critical);
                    }
                    else
                    {
                        m_length            = m_gameplayData.MaxLength;
                        m_startPosition     = position;
                        m_startDirection    = direction;
                        m_endPosition       = position + direction * m_length;
                        m_endDirection      = direction;

                        ProcessTarget(null, null, false);
                    }
                }
                else
                {
                    m_length            = m_gameplayData.MaxLength;
                    m_startPosition     = position;
                    m_startDirection    = direction;
                    m_endPosition       = position + direction * m_length;
                    m_endDirection      = direction;

                    ProcessTarget(null, null, false);
                }
            }
            else
            {
                // An inactive beam still goes through ProcessTarget, so stop events fire for
                // whatever it was hitting.
                ProcessTarget(null, null, false);
            }
        }

        /// <summary>
        /// The ends are clamped before dividing, so a zero length never reaches the division: any
        /// positive distance hits the second check and returns the end point. For example, length
        /// 20 and distance 5 lerp a quarter of the way along the beam.
        /// </summary>
        public override Vector3 GetPosition(float distance)
        {
            if(distance <= 0.0f)
            {
                return m_startPosition;
            }

            if(distance >= m_length)
            {
                return m_endPosition;
            }

            return Vector3.Lerp(m_startPosition, m_endPosition, distance / m_length);
        }
    }

    [Serializable]
    public class GDLaserLogicDataFlexible : GDLaserLogicDataBase
    {
        [SerializeField] private GameObject     m_testTarget;
        /// <summary>
        /// Fraction of the start-to-end distance at which the bend's control point sits.
        /// </summary>
        [Range(0,1)][SerializeField] private float      m_bendProximity = 0.55f;

        public float BendProximity { get { return m_bendProximity; } }
        public GameObject TestTarget { get { return m_testTarget; } }

        public override GDLaserLogic CreateLaserLogic(GDObject owner, GDLaserGameplayData gameplayData, IGDLaserEventReceiver eventReceiver)
        {
            return new GDLaserLogicFlexible(owner, gameplayData, this, eventReceiver);
        }
    }

    public class GDLaserLogicFlexible : GDLaserLogic
    {
        private GDLaserLogicDataFlexible    m_data;
        private RaycastHit[]                m_raycastHit;
        /// <summary>
        /// A reused curve rebuilt on every active update, whose length and tangents replace the
        /// raycast values.
        /// </summary>
        private BezierSegment               m_segment;

        public GDLaserLogicFlexible(GDObject owner, GDLaserGameplayData gameplayData, GDLaserLogicDataFlexible data, IGDLaserEventReceiver eventReceiver)
            : base(owner, gameplayData, data, eventReceiver)
        {
            m_data = data;
            m_raycastHit = new RaycastHit[16];
            m_segment = new BezierSegment();
        }

        public override void OnDestroy()
        {
            // After this, Update and mid-beam GetPosition calls cannot be used on this instance,
            // because both reach the segment.
            m_segment = null;
        }

        public override void Update(bool active, Vector3 position, Vector3 direction, GDObject target, float ignoreCollisionsDistance)
        {
            base.Update(active, position, direction, target, ignoreCollisionsDistance);

            if(m_isActive)
            {
                Vector3 controlPoint;
                if(target != null)
                {
                    // With a target, the beam ends at the target's position without a raycast, and
                    // the target is reported as hit with no collider and without the filter test.
                    // The control point lies along the aim direction: a distance of 10 and
                    // proximity 0.55 put it 5.5 units out.
                    m_startPosition     = position;
                    m_endPosition       = target.transform.position;
                    var distance        = Vector3.Magnitude(m_endPosition - position);
                    controlPoint        = position + direction * distance * m_data.BendProximity;

                    ProcessTarget(null, target, false);
                }
                else
                {
                    // Without a target, the ray has no start bias and no ignore distance.
                    var hitCount = Physics.RaycastNonAlloc(position, direction, m_raycastHit, m_gameplayData.MaxLength, m_gameplayData.CollideWith);
                    if(hitCount > 0)
                    {
                        GDObject hitObject;
                        bool critical;
                        var closestIndex = m_raycastHit.GetClosestIndex(hitCount, m_owner, 0.0f, out hitObject, out critical);

                        if(hitObject != null)
                        {
                            if(m_gameplayData.TargetFilter != null && !m_gameplayData.TargetFilter.TestObject(hitObject, m_owner) )
                            {
                                // Object failed filter: treat as non-object
                                hitObject = null;
                            }
                        }
                        
                        if(closestIndex != -1)
                        {
                            m_length        = m_raycastHit[closestIndex].distance;
                            m_startPosition = position;
                            m_endPosition   = position + direction * m_length;

                            ProcessTarget(m_raycastHit[closestIndex].collider, hitObject, critical);
                        }
                        else
                        {
                            m_length        = m_gameplayData.MaxLength;
                            m_startPosition = position;
                            m_endPosition   = position + direction * m_length;

                            ProcessTarget(null, null, false);
                        }
                    }
                    else
                    {
                        m_length        = m_gameplayData.MaxLength;
                        m_startPosition = position;
                        m_endPosition   = position + direction * m_length;

                        ProcessTarget(null, null, false);
                    }

                    // Here the control point lies on the straight start-to-end line, so the curve
                    // stays straight.
                    controlPoint = Vector3.Lerp(m_startPosition, m_endPosition, m_data.BendProximity);
                }

                m_segment.Start         = m_startPosition;
                // Placing each handle two thirds of the way toward the control point gives the
                // cubic curve that matches the quadratic through start, control point and end.
                m_segment.StartHandle   = m_startPosition + 0.6667f * (controlPoint - m_startPosition);
                m_segment.EndHandle     = m_endPosition + 0.6667f * (controlPoint - m_endPosition);
                m_segment.End           = m_endPosition;

                // Replaces the raycast distance, so GetPosition and the particles work in the
                // segment's computed length.
                m_length                = m_segment.CalculateLength();
                m_startDirection        = m_segment.GetTangent(0.0f);
                m_endDirection          = m_segment.GetTangent(1.0f);
            }
            else
            {
                ProcessTarget(null, null, false);
            }
        }

        public override Vector3 GetPosition(float distance)
        {
            if(distance <= 0.0f)
            {
                return m_startPosition;
            }

            if(distance >= m_length)
            {
                return m_endPosition;
            }

            // The distance is passed to the segment as its fraction of m_length.
            return m_segment.GetPosition(distance / m_length);
        }
    }
}
