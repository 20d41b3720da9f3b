/*
 * Picks and tracks a target for one object from a targetting asset, optionally tied to a weapon.
 * Update refreshes the origin position, aiming direction and velocity, and moves the search shape
 * to match. CalculateTarget then keeps a sticky target or searches the shape and picks the best
 * candidate. UpdateDirections turns that target into the aim point and direction that the getters
 * return. Only a locally controlled object computes its target; other copies receive its id
 * through OnNetworkDeserialize, and both paths report changes through HandleTargetChange.
 */
using System.Collections.Generic;
using Engine;
using UnityEngine;

namespace GameDesign
{
    public class GDTargettingInstance
    {
        //--------------------------------------------------
        public GDTargettingInstance(GDTargetting targettingAsset, GDWeaponComponent weapon, GDObject self, Transform transform)
        {
            m_targettingAsset = targettingAsset;
            m_weapon = weapon;
            m_self = self;

            // The asset can name a model node on the object as the targetting origin; when the
            // object has no such node, the transform passed in is used instead.
            ModelNode modelNode = m_self.GetModelNode(m_targettingAsset.OriginModelNode);
            if (modelNode != null)
            {
                m_transform = modelNode.transform;
            }
            else
            {
                m_transform = transform;
            }

            m_raycastHits = new RaycastHit[1]; //(used only to detect if we hit something, so 1 is enough)
            m_shape = targettingAsset.Shape;
        }

        //--------------------------------------------------
        public Vector3 AimingDirection
        {
            get { return m_aimingDirection; }
        }
        //--------------------------------------------------
        public GDObject CurrentTarget
        {
            get { return m_currentTarget; }
        }

        //--------------------------------------------------
        public bool ChecksLoS
        {
            get { return m_targettingAsset.CheckLineOfSight; }
        }

        //--------------------------------------------------
        public void GetAimingDirection(out Vector3 direction)
        {
            direction = m_aimingDirection;
        }
        //--------------------------------------------------
        public bool GetTargetDirection(out Vector3 direction)
        {
            direction = m_targetDirection;
            // False when there is no target, or when the stored direction is zero, which
            // Vector3.Normalize yields if the target point coincides with the origin.
            return (m_currentTarget != null && direction != Vector3.zero);
        }
        //--------------------------------------------------
        public bool GetTargetDirection(Vector3 sourcePosition, out Vector3 direction)
        {
            // Unlike the overload above, this one recomputes the direction from a caller-supplied
            // source, such as a muzzle away from the origin, to the point UpdateDirections stored
            // last.
            direction = Vector3.Normalize(m_targetPoint - sourcePosition);
            return (m_currentTarget != null && direction != Vector3.zero);
        }
        //--------------------------------------------------
        public bool GetTargetPoint(out Vector3 targetPoint)
        {
            targetPoint = m_targetPoint;
            // The point keeps its last value after the target is lost, so callers should trust it
            // only when this returns true.
            return (m_currentTarget != null);
        }

        //--------------------------------------------------
        public void Update()
        {
            //update transform
            m_position = m_transform.position;

            //update aiming direction
            if (m_targettingAsset.Direction != null)
            {
                GDContext context = m_self.Context;
                bool isValid;
                // The asset's direction element is evaluated against the object's context; when it
                // reports invalid, or the asset has none, the object's cached forward is used.
                Vector3 direction = m_targettingAsset.Direction.GetDirection(ref context, out isValid);
                if (isValid)
                {
                    m_aimingDirection = direction;
                }
                else
                {
                    m_aimingDirection = m_self.CachedForward;
                }
            }
            else
            {
                m_aimingDirection = m_self.CachedForward;
            }

            //update velocity
            m_velocity = m_self.GetVelocity();

            //update shape
            m_shape.Position = m_position;
            // CalculateTarget's containment test and shape search read this position and
            // direction, so Update should run first each frame or the search uses stale values.
            m_shape.Direction = m_aimingDirection;
        }

        //--------------------------------------------------
        private void HandleTargetChange(GDObject previousTarget)
        {
            // Nothing fires when the target is unchanged, so repeated calls with the same target
            // do nothing.
            if (m_currentTarget != previousTarget)
            {
                GDContext context;
                // With a weapon, the weapon's context is passed as it is; without one, the
                // object's context gets CurrentTarget set to the new target (null when lost)
                // before the action runs.
                if (m_weapon != null)
                {
                    context = m_weapon.GetWeaponContext();
                }
                else
                {
                    context = m_self.Context;
                    context.CurrentTarget = m_currentTarget;
                }

                // The two targets are known to differ here, so null before means acquired, null
                // after means lost, and two different objects mean changed.
                if (previousTarget == null)
                {
                    //acquired a target
                    m_targettingAsset.OnAcquireTarget.Execute(ref context);
                }
                else if (m_currentTarget == null)
                {
                    //lost a target
                    m_targettingAsset.OnLoseTarget.Execute(ref context);
                }
                else
                {
                    //changed target
                    m_targettingAsset.OnChangeTarget.Execute(ref context);
                }
            }
        }

        //--------------------------------------------------
        public void CalculateTarget(float bulletSpeed = 0.0f)
        {
            // Remote copies skip this entirely; their target arrives through OnNetworkDeserialize
            // instead.
            if (m_self.IsLocallyControlled)
            {
                GDObject previousTarget = m_currentTarget;

                // if using a weapon that's not firing, ignore targetty logic
                if (m_weapon != null && m_weapon.IsTemporarilyDisabled)
                {
                    // Clearing here still reaches HandleTargetChange below, so the lose action
                    // fires when the weapon becomes disabled.
                    m_currentTarget = null;
                }
                else
                {

                    double timeNow = GameTime.Time;

                    //if sticky
                    if (IsStickyTarget() && m_currentTarget != null && m_currentTarget.IsTargetableBy(m_self))
                    {
                        if (!m_targettingAsset.CheckLineOfSight || CheckLoS(m_currentTarget))
                        {
                            //use current position if were not yet locked in, or predicted position
                            Vector3 predictedTargetPosition = m_currentTarget.CachedPosition;
                            // For StickyGracePeriod seconds after acquisition the target is kept
                            // without a shape test; after that it must stay in the shape, and each
                            // pass restarts the period. Example: with 0.5 s and acquisition at
                            // 10.0, the first test runs at 10.5; passing there pushes the next to
                            // 11.0.
                            if (timeNow >= m_lastTargetAcquireTime + m_targettingAsset.StickyGracePeriod)
                            {
                                Vector3 predictedTargetInterceptionPosition;
                                // With prediction on, the test uses the point where a shot at
                                // bulletSpeed would meet the target, keeping its current position
                                // when no interception is found.
                                if (m_targettingAsset.PredictTargetPosition && VectorUtils.CalculateInterceptionPoint(predictedTargetPosition,
                                     m_currentTarget.GetVelocity(), m_position, m_velocity, bulletSpeed, out predictedTargetInterceptionPosition))
                                {
                                    predictedTargetPosition = predictedTargetInterceptionPosition;
                                }
                                if (!m_shape.ContainsPoint(predictedTargetPosition))
                                {
                                    m_currentTarget = null;
                                }
                                else
                                {
                                    m_lastTargetAcquireTime = timeNow;
                                }
                            }
                        }
                        else
                        {
                            m_currentTarget = null;
                        }
                    }
                    else
                    {
                        m_currentTarget = null;
                    }

                    // Reached when there was no sticky target or it was just dropped; the result,
                    // possibly null, becomes the target and restarts the grace timer.
                    if (m_currentTarget == null)
                    {
                        //fetch objects in the shape
                        if (m_targettingAsset.PredictTargetPosition && bulletSpeed != 0.0f)
                        {
                            // The cache is cleared before each search so ChooseBestTarget sees
                            // only this search's candidates.
                            m_targetsCache.Clear();
                            GDObjectFinder.TargetObjectsWithPredictedPositionInShape(m_targetsCache, m_shape, m_velocity, bulletSpeed, m_targettingAsset.ObjectTypes, m_targettingAsset.ValidTargets, m_self);
                        }
                        else
                        {
                            m_targetsCache.Clear();
                            GDObjectFinder.TargetObjectsInShape(m_targetsCache, m_shape, m_targettingAsset.ObjectTypes, m_targettingAsset.ValidTargets, m_self);
                        }
                        m_currentTarget = ChooseBestTarget(m_position, m_aimingDirection);
                        m_lastTargetAcquireTime = timeNow;
                    }
                }

                // Runs after every branch, including the disabled-weapon one, so each change made
                // above is announced.
                HandleTargetChange(previousTarget);
            }
        }

        //--------------------------------------------------
        public void UpdateDirections(float bulletSpeed = 0.0f)
        {
            // With no target the old point and direction are left untouched; the getters signal
            // this through their return values.
            if (m_currentTarget != null)
            {
                // Aims at the target's centre; prediction here needs a strictly positive bullet
                // speed, unlike the nonzero test in CalculateTarget.
                m_targetPoint = m_currentTarget.CachedCentre;
                Vector3 predictedTargetInterceptionPosition;
                if (m_targettingAsset.PredictTargetPosition && bulletSpeed > 0.0f && VectorUtils.CalculateInterceptionPoint(m_targetPoint,
                    m_currentTarget.GetVelocity(), m_position, m_velocity, bulletSpeed, out predictedTargetInterceptionPosition))
                {
                    m_targetPoint = predictedTargetInterceptionPosition;
                }

                m_targetDirection = Vector3.Normalize(m_targetPoint - m_position);
            }
        }

        //--------------------------------------------------
        public void OnNetworkDeserialize(NetworkUtils.Reader reader)
        {
            GDObject previousTarget = m_currentTarget;
            // The sender writes the target's registry id; it is mapped back to a local object and
            // the change actions fire here as they do on the sending side.
            m_currentTarget = GDObjectRegistry.GetObject(reader.ReadInt32());

            HandleTargetChange(previousTarget);
        }
        //--------------------------------------------------
        public bool OnNetworkSerialize(NetworkUtils.Writer writer)
        {
            // Writes the current target's registry id on every call and always returns true.
            writer.Write(GDObjectRegistry.GetUniqueID(m_currentTarget));

            return true;
        }

        //--------------------------------------------------
        private GDObject ChooseBestTarget(Vector3 currentPosition, Vector3 currentDirection)
        {
            GDObject chosenTarget = null;
            // Closest and SmallestAngle are the only cases handled; any other selection value
            // leaves the result null. Both modes skip candidates that fail the line-of-sight check
            // when it is enabled.
            switch (m_targettingAsset.TargetSelection)
            {
                case GDTargetting.ETargetSelection.Closest:
                    // The zero start value never wins by itself, because the first accepted
                    // candidate is taken while chosenTarget is still null.
                    float closestSqrDistance = 0.0f;
                    for (int i = 0; i < m_targetsCache.Count; ++i)
                    {
                        GDObject candidateTarget = m_targetsCache[i];

                        if (m_targettingAsset.CheckLineOfSight && !CheckLoS(candidateTarget))
                        {
                            continue;
                        }

                        // Squared distances keep the same order as distances, e.g. 9 against 16
                        // for 3 and 4 units, without a square root.
                        float candidateSqrDistance = Vector3.SqrMagnitude(currentPosition - candidateTarget.CachedPosition);
                        if (chosenTarget == null || candidateSqrDistance < closestSqrDistance)
                        {
                            //found a new closest target
                            chosenTarget = candidateTarget;
                            closestSqrDistance = candidateSqrDistance;
                        }
                    }
                    break;
                case GDTargetting.ETargetSelection.SmallestAngle:
                    float smallestAngle = 0.0f;
                    float currentAngleZX = VectorUtils.AngleOfVectorInZXPlane(currentDirection);
                    for (int i = 0; i < m_targetsCache.Count; ++i)
                    {
                        GDObject candidateTarget = m_targetsCache[i];

                        if (m_targettingAsset.CheckLineOfSight && !CheckLoS(candidateTarget))
                        {
                            continue;
                        }

                        float candidateAngleZX = VectorUtils.AngleOfVectorInZXPlane(candidateTarget.CachedPosition - currentPosition);
                        // Angles are compared in the ZX plane only, so height is ignored; the
                        // candidate angle is centred on the aim angle with a 360 period before the
                        // absolute difference, so wrapping past 0/360 does not inflate it.
                        float candidateAngle = Mathf.Abs(currentAngleZX - candidateAngleZX.CenterAround(currentAngleZX, 360.0f));
                        if (chosenTarget == null || candidateAngle < smallestAngle)
                        {
                            //found a new smallest angle target
                            chosenTarget = candidateTarget;
                            smallestAngle = candidateAngle;
                        }
                    }
                    break;
            }

            return chosenTarget;
        }

        //--------------------------------------------------
        private bool CheckLoS(GDObject target)
        {
            // The ray runs between the two hitbox centres, and any hit on the LineOfSightIncludes
            // layers within that distance counts as blocked.
            Vector3 startPosition = m_self.CachedHitboxCentre;
            Vector3 endPosition = target.CachedHitboxCentre;
            Vector3 direction = endPosition - startPosition;
            float magnitude = direction.magnitude;
            direction /= magnitude;

            int numHits = Physics.RaycastNonAlloc(startPosition, direction, m_raycastHits,
                                                  magnitude, (int)m_targettingAsset.LineOfSightIncludes);

            return (numHits == 0);
        }

        //--------------------------------------------------
        private bool IsStickyTarget()
        {
            // In Always mode the target always sticks; in the other mode only while the weapon
            // is active, or always when there is no weapon (a locator's targetting).
            return (m_targettingAsset.StickyTarget && (m_targettingAsset.StickyMode == GDTargetting.EStickyTargetMode.Always || m_weapon == null || m_weapon.IsActive));
        }

        //--------------------------------------------------
        public void DebugDraw()
        {
            // Only beam shapes are drawn, and they are drawn whether or not a target exists.
            if (m_shape.Type == GDShapeType.Beam)
            {
                if (m_currentTarget != null)
                {
                    m_shape.Draw();
                    return;
                }
                else
                {
                    m_shape.Draw();
                    return;
                }
            }
        }

        private GDTargetting m_targettingAsset;
        private GDWeaponComponent m_weapon;
        private GDObject m_self;
        private Transform m_transform;
        /// <summary>
        /// Written by CalculateTarget locally and by OnNetworkDeserialize remotely;
        /// HandleTargetChange compares it against the previous value.
        /// </summary>
        private GDObject m_currentTarget;
        //cache variables
        private Vector3 m_targetPoint = Vector3.zero;
        private Vector3 m_position = Vector3.zero;
        private Vector3 m_aimingDirection = Vector3.forward;
        private Vector3 m_targetDirection = Vector3.forward;
        private Vector3 m_velocity = Vector3.zero;
        private RaycastHit[] m_raycastHits;
        private GDShape m_shape;
        /// <summary>
        /// Reused across searches to avoid allocating a list each time.
        /// </summary>
        private List<GDObject> m_targetsCache = new List<GDObject>(10);
        //sticky targetting
        private double m_lastTargetAcquireTime;
    }
}
