/*
 * Turns rigid-body collisions of the owning object into surface audio through the owner's
 * GDAudioComponent. Collision enter records colliders whose physics material maps to a
 * GDSurfaceFX, picks an impact event by the other object's type and the impact energy, and starts
 * the per-frame update; collision exit forgets the collider. While the body is awake, the update
 * sets the ground surface switch, starts or stops a surface loop around a speed threshold and
 * feeds the speed as a parameter; once the body sleeps the update unsubscribes itself until the
 * next collision. SurfaceAudio must be assigned and OnBecomeValid must have fetched the surface
 * subsystem before collisions arrive.
 */
using UnityEngine;
using Engine.Audio;
using System.Collections.Generic;

namespace GameDesign
{
    public class GDPhysicalSurfaceAudioComponent : GDComponent
    {
        /// <summary>
        /// Not serialized, so it is supplied at runtime; the handlers read all thresholds, switches
        /// and events from it.
        /// </summary>
        [System.NonSerialized]
        public GDPhysicalSurfaceAudio       SurfaceAudio;

        private GDSurfaceSubsystem          m_surfaceSubsystem;
        private Rigidbody                   m_rigidBody;
        /// <summary>
        /// Colliders in contact that have a known surface; the update uses whichever the enumerator
        /// yields first.
        /// </summary>
        private Dictionary<Collider, GDSurfaceFX>  m_groundCollisions;

        /// <summary>
        /// Null means no ground surface; compared by reference to detect surface changes.
        /// </summary>
        private GDSurfaceFX                 m_currentSurfaceFX;
        private bool                        m_surfaceLoopPlaying;
        /// <summary>
        /// Guards against adding or removing the update delegate twice.
        /// </summary>
        private bool                        m_isUpdating;
        private GDObject.UpdateDelegate     m_cachedUpdateDelegate;

        override public void InitialiseComponent(GDObject self)
        {
            base.InitialiseComponent(self);

            m_cachedUpdateDelegate = UpdateComponent;

            // Collision events drive everything; the per-frame update is only attached once a
            // collision arrives.
            self.OnObjectCollisionEnterLocalEvent += OnCollisionEnterLocal;
            self.OnObjectCollisionExitLocalEvent += OnCollisionExitLocal;

            m_rigidBody = m_self.GetRigidBody();

            m_groundCollisions = new Dictionary<Collider, GDSurfaceFX>();
        }

        //---------------

        public override void OnBecomeValid()
        {
            // Fetched here rather than at initialisation, so collisions before the component
            // becomes valid would find it unset.
            m_surfaceSubsystem = GDSurfaceSubsystem.Instance();
        }

        //---------------

        public void OnCollisionEnterLocal(Collision collision, ref GDContext context)
        {
            // Any collision wakes the update, even one that yields no surface or impact.
            if (!m_isUpdating)
            {
                m_isUpdating = true;
                m_self.OnUpdateComponent += m_cachedUpdateDelegate;
            }

            // Colliders without a material or with an unmapped one are not recorded as ground, and
            // one already present is not added again.
            if (collision.collider.sharedMaterial != null)
            {
                GDSurfaceFX surfaceFx = m_surfaceSubsystem.GetSurfaceFX(collision.collider.sharedMaterial);

                if (surfaceFx != null && !m_groundCollisions.ContainsKey(collision.collider))
                {
                    m_groundCollisions.Add(collision.collider, surfaceFx);
                }
            }

            // Trigger the impacts

            if (collision.contacts.Length > 0)
            {
                // Compute impact energy
                float snapVelocity = Vector3.Dot(collision.contacts[0].normal, m_rigidBody.velocity);
                // Only this body's velocity along the first contact normal counts, halved and
                // squared like kinetic energy per unit mass: a normal speed of 4 gives 0.5 × 16 =
                // 8, and the sign drops out.
                float energy = 0.5f * snapVelocity * snapVelocity;

                GDObject otherObject = collision.collider.GetGDObject();

                if (otherObject != null)
                {
                    GDObjectType objectType = otherObject.GetObjectType();

                    // Vehicles need MinEnergyForVehicleImpact and deployables play at any energy;
                    // anything else, including a vehicle below its threshold, falls to the world
                    // impact check.
                    if (objectType == GDObjectType.Vehicle && energy >= SurfaceAudio.MinEnergyForVehicleImpact)
                    {
                        TriggerVehicleImpact(energy);
                    }
                    else if (objectType == GDObjectType.Deployable)
                    {
                        TriggerObjectImpact(energy);
                    }
                    else if (energy >= SurfaceAudio.MinEnergyForWorldImpact)
                    {
                        TriggerWorldImpact(energy, collision.collider);
                    }
                }
                else if (energy >= SurfaceAudio.MinEnergyForWorldImpact)
                {
                    // Colliders with no GDObject are treated as world geometry.
                    TriggerWorldImpact(energy, collision.collider);
                }
            }
        }

        //---------------

        public void OnCollisionExitLocal(Collision collision, ref GDContext context)
        {
            // Removing an unrecorded collider is harmless; Dictionary.Remove just returns false.
            m_groundCollisions.Remove(collision.collider);
        }

        //---------------

        public void UpdateComponent()
        {
            // A sleeping body ends per-frame work until the next collision resubscribes it.
            if (m_rigidBody.IsSleeping())
            {
                if (m_isUpdating)
                {
                    m_isUpdating = false;
                    m_self.OnUpdateComponent -= m_cachedUpdateDelegate;
                }
            }
            else
            {
                // Get the collider we're currently touching (if any)
                GDSurfaceFX surfaceFX = null;

                Dictionary<Collider, GDSurfaceFX>.Enumerator enmColliders = m_groundCollisions.GetEnumerator();

                // Only the first entry is used and dictionary order is not defined, so with
                // several contacts the chosen surface can be any of them; an empty dictionary
                // gives null.
                if (enmColliders.MoveNext())
                {
                    surfaceFX = enmColliders.Current.Value;
                }

                UpdateCurrentSurface(surfaceFX);

                // Apply speed modifier

                float speed = m_rigidBody.velocity.magnitude;

                // One threshold both starts and stops the loop; m_surfaceLoopPlaying limits it to
                // one PlayEvent or StopEvent per crossing.
                if (!m_surfaceLoopPlaying && speed >= SurfaceAudio.MinVelocityForSurfaceLoop)
                {
                    m_surfaceLoopPlaying = true;
                    m_self.AudioComponent.PlayEvent(SurfaceAudio.SurfaceLoopEvent);
                }
                else if (m_surfaceLoopPlaying && speed < SurfaceAudio.MinVelocityForSurfaceLoop)
                {
                    m_surfaceLoopPlaying = false;
                    m_self.AudioComponent.StopEvent(SurfaceAudio.SurfaceLoopEvent);
                }

                if (m_surfaceLoopPlaying)
                {
                    // Speed is pushed every frame only while the loop plays.
                    m_self.AudioComponent.SetParameter(SurfaceAudio.SurfaceSpeed, speed);
                }
            }
        }

        //---------------

        private void UpdateCurrentSurface(GDSurfaceFX surfaceFX)
        {
            // Only changes dispatch, so staying on one surface sends no repeated switch or change
            // event.
            if (m_currentSurfaceFX != surfaceFX)
            {
                m_currentSurfaceFX = surfaceFX;

                if (surfaceFX == null)
                {
                    // We need to reset the switch to our default since surface audio shouldn't persist after contact with the surface
                    m_self.AudioComponent.SetSwitch(SurfaceAudio.GroundSurfaceSwitchGroup, SurfaceAudio.DefaultSurfaceSwitchID);
                }
                else
                {
                    m_self.AudioComponent.SetSwitch(SurfaceAudio.GroundSurfaceSwitchGroup, surfaceFX.AudioSoundSwitch);
                }

                // Played on every change, including losing contact with all surfaces.
                m_self.AudioComponent.PlayEvent(SurfaceAudio.SurfaceChangeEvent);
            }
        }

        //---------------

        private void TriggerVehicleImpact(float energy)
        {
            // The parameter is set before playing so the event starts with this energy.
            m_self.AudioComponent.SetParameter(SurfaceAudio.ImpactEnergy, energy);
            m_self.AudioComponent.PlayEvent(SurfaceAudio.VehicleImpactEvent);
        }

        private void TriggerObjectImpact(float energy)
        {
            m_self.AudioComponent.SetParameter(SurfaceAudio.ImpactEnergy, energy);
            m_self.AudioComponent.PlayEvent(SurfaceAudio.ObjectImpactEvent);
        }

        private void TriggerWorldImpact(float energy, Collider collider)
        {
            // World impacts resolve the surface again from the collider rather than from
            // m_groundCollisions, so contacts not recorded as ground still get a switch.
            if (collider.sharedMaterial == null)
            {
                // World impacts set the world impact switch group, not the ground group.
                m_self.AudioComponent.SetSwitch(SurfaceAudio.WorldImpactSurfaceSwitchGroup, SurfaceAudio.DefaultSurfaceSwitchID);
            }
            else
            {
                GDSurfaceFX surfaceFX = m_surfaceSubsystem.GetSurfaceFX(collider.sharedMaterial);

                if (surfaceFX == null)
                {
                    m_self.AudioComponent.SetSwitch(SurfaceAudio.WorldImpactSurfaceSwitchGroup, SurfaceAudio.DefaultSurfaceSwitchID);
                }
                else
                {
                    m_self.AudioComponent.SetSwitch(SurfaceAudio.WorldImpactSurfaceSwitchGroup, surfaceFX.AudioSoundSwitch);
                }
            }

            // The parameter is set before playing so the event starts with this energy.
            m_self.AudioComponent.SetParameter(SurfaceAudio.ImpactEnergy, energy);
            m_self.AudioComponent.PlayEvent(SurfaceAudio.WorldImpactEvent);
        }
    }
}
