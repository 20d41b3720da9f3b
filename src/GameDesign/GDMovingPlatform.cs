/*
 * Tracks a moving platform's linear and angular velocity from its transform at each physics step,
 * and uses that velocity to destroy locally controlled vehicles caught beneath the platform while
 * it descends. VeclocityTracker derives both velocities from the previous and current transforms,
 * and GDMovingPlatform feeds it from FixedUpdateObject, which it requests through
 * GetRequiredUpdates. A static registry maps each platform's broadcast collider to the platform,
 * so callers can find the platform behind a collider.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace GameDesign
{
    public struct VeclocityTracker
    {
        public Vector3 m_derivedVelocity;
        public Vector3 m_derivedAngularVelocity;
        public Engine.GenericTransform m_lastTrasform;
        public Engine.GenericTransform m_currentTransform;
        public bool m_isMoving;
        /// <summary>
        /// Stays false until the first Update, which uses the same transform as both last and
        /// current, so the first derived velocity is zero.
        /// </summary>
        bool m_isValid;

        public void Reset()
        {
            m_derivedVelocity = Vector3.zero;
            m_derivedAngularVelocity = Vector3.zero;
            m_isMoving = false;
            m_isValid = false;
        }
        public void Update(Engine.GenericTransform thisTransform, float timeStep)
        {
            if (!m_isValid)
            {
                m_lastTrasform = thisTransform;
                m_currentTransform = thisTransform;
            }
            else
            {
                m_lastTrasform = m_currentTransform;
                m_currentTransform = thisTransform;
            }
            m_isValid = true;

            // When the step is zero or negative, the velocities are zeroed instead of being
            // divided by the step.
            if (timeStep > 0)
            {
                
                // work out linear velocity
                m_derivedVelocity = (thisTransform.Position - m_lastTrasform.Position) / timeStep;
                
                // work out angular velocity
                Quaternion thisQuat = thisTransform.Rotation;
                Quaternion lastQuat = m_lastTrasform.Rotation;
                Quaternion transform;
                // The relative rotation from the last orientation to the current one becomes an
                // axis and an angle, and scaling the axis by angle/timeStep gives the angular
                // velocity vector.
                Engine.QuaternionHelper.calculateOrientationBetweenQuaternions(lastQuat, thisQuat, out transform);
                Vector3 axis = Vector3.zero;
                float angle = 0;
                Engine.QuaternionHelper.convertQuaternionToAxisAndAngle(transform, out axis, out angle);
                axis = lastQuat * axis; //local to global space
                axis *= angle/timeStep;
                m_derivedAngularVelocity = axis;                

                // Any nonzero component counts, so even tiny drift marks the platform as moving.
                m_isMoving = m_derivedVelocity.sqrMagnitude > 0.0f || m_derivedAngularVelocity.sqrMagnitude > 0.0f;
            }
            else
            {
                Vector3 zero = Vector3.zero;
                m_derivedVelocity = zero;
                m_derivedAngularVelocity = zero;
                m_isMoving = false;
            }
        }

        public Vector3 GetVeclocityAtPoint(Vector3 worldPos)
        {
            // Rigid-body point velocity is v + ω × r, with r measured from the current position.
            // For ω = (0,1,0) and a point 1 unit along +x, the cross product is (0,0,-1), which is
            // then added to the linear velocity.
            Vector3 offset = worldPos - m_currentTransform.Position;
            Vector3 velocity = Vector3.Cross(m_derivedAngularVelocity, offset);
            velocity+=(m_derivedVelocity);

            return velocity;
        }
    }

	[RequireComponent(typeof(NetworkAnimator))]
	public class GDMovingPlatform : GDContraptionObject
	{
        private VeclocityTracker m_velocityTracker;

        private Collider m_broadcastCollider;

        /// <summary>
        /// Shared by every platform and keyed by the collider whose GDCollisionBroadcastComponent
        /// proxies the platform.
        /// </summary>
        private static Dictionary<Collider, GDMovingPlatform> m_movingPlatformRegistry = new Dictionary<Collider, GDMovingPlatform>(8);

        public Vector3 Velocity { get { return m_velocityTracker.m_derivedVelocity; } }

        public override bool IsMobile { get { return true; } }

        public override GDObjectCategory GetObjectCategory() { return GDObjectCategory.TrackFeature; }

        public static GDMovingPlatform GetCachedMovingPlatform(Collider collider)
        {
            if (m_movingPlatformRegistry.ContainsKey(collider))
            {
                return m_movingPlatformRegistry[collider];
            }

            return null;
        }

        public override void Initialise()
        {
            base.Initialise();
            // Reset before the first FixedUpdateObject so that the tracker seeds itself from the
            // current transform.
            m_velocityTracker.Reset();

            m_broadcastCollider = null;
            // If several colliders proxy this platform, the last one wins. If none do, the key
            // stays null and the platform is not registered.
            int colliderCount = m_colliders.Length;
            for (int i = 0; i < colliderCount; ++i)
            {
                GDCollisionBroadcastComponent broadcastComponent = m_colliders[i].GetComponent<GDCollisionBroadcastComponent>();
                if (broadcastComponent != null && broadcastComponent.ProxiedObject == this)
                {
                    m_broadcastCollider = m_colliders[i];
                }
            }

            if (m_broadcastCollider == null)
            {
                return;
            }

            // Any platform already registered under this collider is replaced by this one.
            if (m_movingPlatformRegistry.ContainsKey(m_broadcastCollider))
            {
                m_movingPlatformRegistry.Remove(m_broadcastCollider);
            }

            m_movingPlatformRegistry[m_broadcastCollider] = this;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            // Checks that this platform is still a value before removing its collider key, so an
            // entry that another platform has taken over is left alone.
            if (m_movingPlatformRegistry.ContainsValue(this))
            {
                m_movingPlatformRegistry.Remove(m_broadcastCollider);
            }
        }

        public override void FixedUpdateObject()
        {
            base.FixedUpdateObject();
            // Runs every physics step with the fixed step length, which keeps the derived
            // velocities in units per second.
            m_velocityTracker.Update(transform, Time.fixedDeltaTime);
        }

        public override void OnObjectTriggerEnter(GDObject obj)
        {
            base.OnObjectTriggerEnter(obj);

            // If we're moving slowly up, we can relax.
            float velocityThreshold = -0.05f;
            // Only a platform descending faster than 0.05 units per second continues; at -0.03 the
            // method returns.
            if (Velocity.y >= velocityThreshold)
            {
                return;
            }

            if (obj is GDVehicleObject)
            {
                GDContext context         = this.Context;
                GDVehicleObject vehicleObj = obj as GDVehicleObject;
                // The vehicle is destroyed only on the client that controls it.
                if (vehicleObj != null && vehicleObj.IsLocallyControlled)
                {
                    Vector3 offset = vehicleObj.CachedPosition - this.CachedPosition;
                    
                    // A vehicle whose cached position is below the platform's counts as underneath
                    // it. With the platform falling at -1 and the vehicle 0.5 below, the vehicle
                    // is destroyed as out of bounds.
                    if (offset.y < 0.0f)
                    {
                        context.CurrentAggressor = this;
                        context.CurrentTarget    = vehicleObj;
                        context.CurrentPosition  = vehicleObj.CachedPosition;

                        // We've hit the bottom of the platform, time to die.
                        obj.SetStatus(GDObjectStatus.Destroyed, GDStatusChangeType.OutOfBounds, ref context);
                    }
                }
            }
        }
        
        public Vector3 GetVeclocityAtPoint(Vector3 worldPos)
        {
            Vector3 result = m_velocityTracker.GetVeclocityAtPoint(worldPos);

            return result;
        }

        protected override GDUpdateType GetRequiredUpdates()
        {
            GDUpdateType updateType = base.GetRequiredUpdates();
            updateType             |= GDUpdateType.FixedUpdate;

            return updateType;
        }

        protected override GDEntrantObject GetNetworkOwnerEntrant()
        {
            return null;
        }
    }
}
