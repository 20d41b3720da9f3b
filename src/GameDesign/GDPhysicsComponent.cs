/*
 * Routes an object's physics requests to its Rigidbody. It subscribes to the object's speed,
 * position, velocity, transform, push, explosion and torque events, and to modification changes
 * that freeze the body or turn its collisions off. The force and speed handlers do nothing while
 * Invulnerable is enabled, unless OnSetSpeed is told to bypass it; the position, velocity and
 * transform setters always apply. The rigid body is fetched once during initialisation and reused
 * by every handler.
 */
using System;
using System.Collections.Generic;
using Engine;
using UnityEngine;

namespace GameDesign
{
	public class GDPhysicsComponent : GDComponent
	{
        private Rigidbody	m_rigidBody;

        public GDPhysicsComponent()
        {
        }

		/// <summary>
		/// Exposed statically so the value can be read without an instance; GetUpdateOrder returns
		/// the same 750.
		/// </summary>
		public static int UpdateOrder
		{
			get
			{
				return 750;
			}
		}

		public override int GetUpdateOrder()
		{
			return UpdateOrder;
		}

        public override void InitialiseComponent(GDObject self)
        {
            base.InitialiseComponent(self);

            self.OnModificationEnabled += OnModificationEnabled;
            self.OnModificationDisabled += OnModificationDisabled;

            self.OnSetSpeed += OnSetSpeed;
            self.OnSetPosition += OnSetPosition;
			self.OnSetVelocity += OnSetVelocity;
            self.OnSetTransform += OnSetTransform;
            self.OnResetToTransform += OnResetToTransform;
            self.OnPhysicalPush += OnPhysicalPush;
            self.OnPhysicalPushAtLocation += OnPhysicalPushAtLocation;
            self.OnAddExplosionForce += OnAddExplosionForce;
            self.OnPhysicalRotation += OnPhysicalRotation;

            m_rigidBody = m_self.GetRigidBody();
        }

        public void OnModificationEnabled(GDModification modification)
        {
            if (modification == GDModification.FreezeRigidBody)
            {
                m_rigidBody.isKinematic = true;
            }

            if (modification == GDModification.DisableCollisions)
            {
                // With detectCollisions false, the body takes part in no collisions at all.
                m_rigidBody.detectCollisions = false;
            }
        }
        
        public void OnModificationDisabled(GDModification modification)
        {
            if (modification == GDModification.FreezeRigidBody)
            {
                // Leaving FreezeRigidBody keeps the body kinematic if DisableVehiclePhysics is
                // still enabled.
                bool kinematic = m_self.Modifications.IsEnabled(GDModification.DisableVehiclePhysics);

                m_rigidBody.isKinematic = kinematic;
            }

            if (modification == GDModification.DisableCollisions)
            {
                // In the same way, collisions stay off while DisableVehiclePhysics is enabled.
                bool collisions = m_self.Modifications.IsEnabled(GDModification.DisableVehiclePhysics);

                m_rigidBody.detectCollisions = !collisions;
            }
        }

        public void OnSetSpeed(float speed, GDChangeSpeedMode mode, bool bypassImmunity, ref GDContext context)
        {
            // A missing modification set counts as not invulnerable.
            if (this.m_self.Modifications == null || bypassImmunity || !this.m_self.Modifications.IsEnabled(GDModification.Invulnerable))
            {
                Vector3 currentVelocity = m_rigidBody.velocity;
                float currentSpeed = currentVelocity.magnitude;

                switch (mode)
                {
                    case GDChangeSpeedMode.SetSpeedValue:
                        // Keeps the current direction and rescales its length, so (3,4,0) set to
                        // 10 becomes (6,8,0). A body at rest moves along its forward axis instead.
                        if (currentSpeed < Mathf.Epsilon)
                        {
                            m_rigidBody.velocity = m_rigidBody.transform.forward * speed;
                        }
                        else
                        {
                            m_rigidBody.velocity = currentVelocity * (speed / currentSpeed);
                        }
                        break;
                    case GDChangeSpeedMode.LimitSpeedValue:
                        // Only ever reduces the speed: a limit of 2 turns (3,4,0) into
                        // (1.2,1.6,0), and slower bodies are untouched.
                        if (currentSpeed > speed)
                        {
                            m_rigidBody.velocity = currentVelocity * (speed / currentSpeed);
                        }
                        break;
                    case GDChangeSpeedMode.MultiplyCurrentSpeed:
						// Here speed acts as a factor, so 0.5 halves the velocity.
						m_rigidBody.velocity = currentVelocity * speed;
                        break;
                    default:
                        break;
                }
            }
        }

        public void OnSetPosition(ref Vector3 position, ref GDContext context)
        {
            m_rigidBody.transform.position = position;
        }

        public void OnSetTransform(ref GenericTransform transform, ref GDContext context)
        {
            // Velocity is kept here, unlike OnResetToTransform, which also zeroes linear and
            // angular velocity.
            transform.CopyTo(m_rigidBody.transform);
        }

		public void OnSetVelocity(ref Vector3 velocity, ref GDContext context)
		{
			m_rigidBody.velocity = velocity;
		}

        public void OnResetToTransform(ref GenericTransform transform, ref GDContext context)
        {
            transform.CopyTo(m_rigidBody.transform);
            m_rigidBody.velocity = Vector3.zero;
            m_rigidBody.angularVelocity = Vector3.zero;
        }

        public void OnPhysicalPush(ref Vector3 force, GDOffset offset, ForceMode forceMode, ref GDContext context)
        {
            if (this.m_self.Modifications == null || !this.m_self.Modifications.IsEnabled(GDModification.Invulnerable))
            {
                if (m_rigidBody != null)
                {
                    Vector3 localPos = m_rigidBody.transform.position;
                    // A valid offset, resolved from the body's position, makes the force act at
                    // that point, which can add torque. Otherwise the force acts at the centre of
                    // mass.
                    if (offset != null)
                    {
                        bool offsetValid;
                        Vector3 offsetPos = offset.GetOffsetPosition(localPos, ref context, out offsetValid);
                        if (offsetValid)
                        {
                            m_rigidBody.AddForceAtPosition(force, offsetPos, forceMode);
                            return;
                        }
                    }

                    m_rigidBody.AddForce(force, forceMode);
                }
            }
        }

        public void OnPhysicalPushAtLocation(ref Vector3 force, ref Vector3 applicationPosition, ForceMode forceMode, ref GDContext context)
        {
            if (this.m_self.Modifications == null || !this.m_self.Modifications.IsEnabled(GDModification.Invulnerable))
            {
                if (m_rigidBody != null)
                {
                    // Unlike OnPhysicalPush, the caller supplies the application point directly in
                    // world space.
                    m_rigidBody.AddForceAtPosition(force, applicationPosition, forceMode);
                }
            }
        }

        public void OnAddExplosionForce(float force, ref Vector3 source, float radius, float upwardsModifier, ForceMode forceMode, ref GDContext context)
        {
			if (this.m_self.Modifications == null || !this.m_self.Modifications.IsEnabled(GDModification.Invulnerable))
			{
				if (m_rigidBody != null)
				{
					// Distance is measured from the object's cached centre, and objects beyond the
					// radius receive nothing.
					float distanceSqr = Vector3.SqrMagnitude(m_self.CachedCentre - source);
					float radiusSqr = radius * radius;
					if (distanceSqr <= radiusSqr)
					{
						// Falloff gives full strength within half the radius and drops to zero at
						// the edge. With radius 10 and distance 7.5, 2 - 1.5 = 0.5, which squares
						// to 0.25 of the force.
						float normDistance = Mathf.Clamp01(2.0f - 2.0f * (Mathf.Sqrt(distanceSqr) / radius));
                        normDistance *= normDistance;

                        float scaledForce = force * normDistance;

                        // Pushes away from the source, tilted upward by upwardsModifier.
                        Vector3 direction = Vector3.Normalize(m_self.CachedCentre - source + upwardsModifier * Vector3.up);

                        if (forceMode == ForceMode.VelocityChange)
                        {
                            // The force is treated as a target speed along the push direction and
                            // only the shortfall is added. At 4 along a target of 10 the body
                            // gains 6, and a body already at or above the target is left alone.
                            float dot = Vector3.Dot(m_rigidBody.velocity, direction);
                            if(dot < scaledForce)
                            {
                                if(dot > 0.0f)
                                {
                                    scaledForce -= dot;
                                }
                                else
                                {
                                    //Going against the force. This is bad! The test scenario is a full speed player running into the top of a gravity pad. Rather than stand still, the player eats the explode force getting it to the scaledForce amount
                                }
                                
                                m_rigidBody.velocity += scaledForce * direction;
                            }
                            else
                            {
                                //Higher speed than force (eg. minecart speed)
                            }
                        }
                        else
                        {
						    m_rigidBody.AddForce(scaledForce * direction, forceMode);
                        }
					}
				}
			}
        }

        public void OnPhysicalRotation(ref Vector3 torque, ForceMode forceMode, ref GDContext context)
        {
			if (this.m_self.Modifications == null || !this.m_self.Modifications.IsEnabled(GDModification.Invulnerable))
			{
				if (m_rigidBody != null)
				{
					m_rigidBody.AddTorque(torque, forceMode);
				}
			}
        }
    }
}
