/*
 * Drives a vehicle's rigidbody by feeding buffered collisions and network replication data into a
 * VehicleSimulator each fixed step, then adding the simulator's velocity deltas back onto the
 * rigidbody. InitialiseComponent subscribes to the owning object's events and builds the handling
 * asset, simulation context and simulator. Each step, PreFixedUpdateComponent gathers the
 * collisions recorded by HandleCollisionEnter/Stay and picks one of three paths: replicated remote
 * data, a forced animation, or plain local simulation. FixedUpdateComponent then runs the step,
 * applies the outputs and clears the collision buffers. Vehicles not locally controlled follow key
 * frames received through OnNetworkDeserialize, while the sending side serialises a prediction and
 * shortens its send interval when that prediction drifts. Modification events switch the kinematic
 * state, collision detection, layer and trigger child, and resets, undestroys and physics
 * re-enables all go through ResetInternalState.
 */
using UnityEngine;
using Engine;
using System.Collections.Generic;

namespace GameDesign
{
    public class GDVehiclePhysicsComponent : GDComponent
    {
        public static bool RenderCollisionMesh = false;
        /// <summary>
        /// Set by casting the owner in InitialiseComponent, so each is null when the owner is not
        /// of that type; remote replication and ground resets only use this one.
        /// </summary>
        private GDVehicleObject m_gameVehicleObject;
        private GDAvatarVehicleObject m_avatarVehicleObject;
        private MeshCollider m_meshCollider;
        /// <summary>
        /// Child named "Trigger" whose MeshCollider shares the collision mesh; it starts inactive
        /// and is turned on only while vehicle-to-vehicle collisions are disabled with physics
        /// still on, and ApplyIntersectionForces only pushes while it is active.
        /// </summary>
        private GameObject m_meshTrigger;

        public bool m_showDebugInfo = false;
        private VehicleSimulator m_vehicleSimulator = null;
        private VehicleHandlingAsset m_handlingAsset = null;
        protected Rigidbody m_rigidBody = null;
        /// <summary>
        /// Shared between this component and the simulator; OnSetSpeed and OnSetVelocity write an
        /// external speed into it, and FixedUpdateComponent clears the applied flag after each
        /// step.
        /// </summary>
        private VehicleSimulationContext m_simulationContext = null;
        private float m_timeSinceReset = 0.0f;
        /// <summary>
        /// Latched once per frame in PreUpdateComponent from the simulator's own reset flag, which
        /// is then cleared.
        /// </summary>
        private bool m_wasResetThisFrame = false;
        /// <summary>
        /// Receives each deserialised packet; it is copied into m_receivedReplicationData only when
        /// its first key frame is newer.
        /// </summary>
        private VehicleReplicationData m_receivedReplicationDataTemp;
        private VehicleReplicationData m_receivedReplicationData;
        /// <summary>
        /// Holds the prediction last written by OnNetworkSerialize; GetNetworkSendInterval also
        /// measures drift against it.
        /// </summary>
        private VehicleReplicationData m_sentReplicationData;
        private AnimationParams m_animParams;
        private bool m_animationActive = false;
        private int m_initialLayer;
        /// <summary>
        /// Capacity of both collision buffers; collisions past this count are dropped until
        /// FixedUpdateComponent zeroes the counts.
        /// </summary>
        private int m_MaxNumCollisions = 16;
        private Collision[] m_lastCollisionEntered;
        private int m_numCollisionsEntered = 0;
        private Collision[] m_lastCollisionStay;
        private int m_numCollisionsStay = 0;
        /// <summary>
        /// Exponential moving average of packet age, updated in UpdateReplicationState.
        /// </summary>
        private float m_replicationDataLatency;
        /// <summary>
        /// Blend factor from 0 to 1, moving from the last used key frame toward the newest one; it
        /// rises by 5 per second, so with 1/60 steps it reaches 1 after 12 steps.
        /// </summary>
        private float m_replicationDataSmoothing = 0.0f;
        /// <summary>
        /// Set to 1 on heavy contact and decays at 2 per second; replication correction strengths
        /// are scaled by one minus this value.
        /// </summary>
        private float m_replicationMuting = 0.0f;
        private VehicleNetworkKeyFrame m_lastUsedReplicationKeyFrame = new VehicleNetworkKeyFrame();

        /// <summary>
        /// Result of CheckResetRequired, which also decides which rigidbody fields get snapped to
        /// the key frame.
        /// </summary>
        private enum eRigidBodyResetType
        {
            eNoReset,
            eResetPosition,
            eResetVelocity,
            eResetOrientation,
            eResetPositionAndOrientation
        }

        public GDVehicleObject Vehicle
        {
            get { return m_gameVehicleObject; }
        }

        public VehicleSimulator VehicleSimulator
        {
            get { return m_vehicleSimulator; }
        }

        public VehicleHandlingAsset HandlingAsset
        {
            get { return m_handlingAsset; }
        }

        public Rigidbody Rigidbody
        {
            get { return m_rigidBody; }
        }

        public VehicleSimulationContext VehicleSimulatonContext
        {
            get
            {
                return m_simulationContext;
            }
        }

        public bool WasResetLastThisFrame
        {

            get
            {
                return m_wasResetThisFrame;
            }
        }

        /// <summary>
        /// Places this component one step after GDPhysicsComponent in the update order.
        /// </summary>
        private static readonly int s_updateOrder = GDPhysicsComponent.UpdateOrder+1;
        public static int UpdateOrder
        {
            get { return s_updateOrder;}
        }

        public override int GetUpdateOrder()
        {
            return s_updateOrder;
        }

        /// <summary>
        /// Counters incremented by GetNetworkSendInterval each time it picks the normal or the
        /// short interval.
        /// </summary>
        public int m_normalSendCount = 0;
        public int m_emergencySendCount = 0;
        /// <summary>
        /// Previous flying state, so UpdateComponent only toggles the Flying modification when the
        /// state changes.
        /// </summary>
        public bool m_wasFlying = false;

		/// <summary>
		/// Impulse magnitude above which a vehicle contact also calls CollisionWithVehicle on the
		/// owner.
		/// </summary>
		private static readonly float s_minimumVehicleCollisionForce = 5.0f;

        public override void InitialiseComponent(GDObject self)
        {
            m_rigidBody = self.GetRigidBody();
            m_gameVehicleObject = self as GDVehicleObject;
            m_avatarVehicleObject = self as GDAvatarVehicleObject;

            base.InitialiseComponent(self);
            self.OnSetSpeed += OnSetSpeed;
            self.OnSetVelocity += OnSetVelocity;
            self.OnPreUpdateComponent += PreUpdateComponent;
            self.OnUpdateComponent += UpdateComponent;
            self.OnPreFixedUpdateComponent += PreFixedUpdateComponent;
            self.OnFixedUpdateComponent += FixedUpdateComponent;
            self.OnObjectUndestroyed += OnUndestroyObject;
            self.OnModificationEnabled += OnModificationEnabled;
            self.OnModificationDisabled += OnModificationDisabled;
            self.OnResetToTransform += OnResetToTransform;

            Gameplay.VehicleSetup vehicleSetup = null;
            Gameplay.VehicleModel vehicleModel = null;

            if(m_gameVehicleObject!=null)
            {
                vehicleSetup = m_gameVehicleObject.VehicleSetup;
                vehicleModel = m_gameVehicleObject.VehicleModel;
            }
            else if(m_avatarVehicleObject != null)
            {
                vehicleSetup = m_avatarVehicleObject.VehicleSetup;
                vehicleModel = m_avatarVehicleObject.VehicleModel;
            }

            // The handling asset supplies the centre of mass offset used here and configures the
            // simulation context below.
            m_handlingAsset = vehicleSetup.Handling;
            Vector3 comOffset = m_handlingAsset.setup.CentreOfMassOffset.Value;

            m_rigidBody.centerOfMass = comOffset;

            // Caps spin at 5 radians per second and allows fast push-out when overlapping
            // geometry.
            m_rigidBody.maxAngularVelocity = 5.0f;
            m_rigidBody.maxDepenetrationVelocity = 100.0f;

            // Kept so turning DisableVehicleToVehicleCollisions off can restore the original
            // layer.
            m_initialLayer = m_self.GameObject.layer;

            m_meshCollider = m_self.GetComponent<MeshCollider>();
            // The solid MeshCollider is optional, but the "Trigger" child below is expected to
            // exist and have a MeshCollider.
            if(m_meshCollider)
            {
                m_meshCollider.sharedMesh = vehicleModel.CollisionMesh;
            }

            m_meshTrigger = m_self.Transform.FindChild("Trigger").gameObject;
            MeshCollider triggerCollider = m_meshTrigger.GetComponent<MeshCollider>();
            triggerCollider.sharedMesh = vehicleModel.CollisionMesh;
            // The trigger stays inactive until the modification handlers turn it on.
            m_meshTrigger.SetActive(false);

            // The context has to exist before the simulator, which is built from it and then
            // primed once with Unity's fixed time step.
            m_simulationContext = new VehicleSimulationContext(m_handlingAsset, this);

            m_vehicleSimulator = new VehicleSimulator(m_simulationContext);
            m_vehicleSimulator.prepareSimulation(Time.fixedDeltaTime, m_rigidBody, true);

            // Allocated once and reused; the received, temporary and sent buffers are later filled
            // with CopyFrom and Deserialise rather than replaced.
            m_receivedReplicationDataTemp = new VehicleReplicationData();
            m_receivedReplicationData = new VehicleReplicationData();
            m_sentReplicationData = new VehicleReplicationData();
            m_animParams.m_replicationData = new VehicleReplicationData();

            m_lastCollisionEntered = new Collision[m_MaxNumCollisions];
            m_lastCollisionStay = new Collision[m_MaxNumCollisions];

            Engine.Graphics.QualityProfile profile = Engine.Graphics.QualityManager.Instance().CurrentQualityProfile;
            // With no quality profile, the rigidbody keeps whatever interpolation mode it already
            // had.
            if(profile!=null)
            {
                if(profile.VehicleInterpolationEnabled==true)
                {
                    m_rigidBody.interpolation = RigidbodyInterpolation.Interpolate;
                }
                else
                {
                    m_rigidBody.interpolation = RigidbodyInterpolation.None;
                }
            }

            ResetReplicationSmoothing();
        }

        /// <summary>
        /// Invalidates the last used key frame and zeroes the blend factor, so the next replicated
        /// step starts without blending from stale data.
        /// </summary>
        private void ResetReplicationSmoothing()
        {
            m_lastUsedReplicationKeyFrame.Reset();
            m_replicationDataSmoothing = 0.0f;
        }

        /// <summary>
        /// Ignored while Invulnerable is enabled, unless immunity is bypassed or the owner has no
        /// modifications. The result is only stored in the context for the simulator to use on the
        /// next fixed step. Example: LimitSpeedValue 10 at 15 m/s stores 10 but does nothing at 8
        /// m/s, and MultiplyCurrentSpeed 0.5 at 20 m/s stores 10.
        /// </summary>
        public void OnSetSpeed(float speed, GDChangeSpeedMode mode, bool bypassImmunity, ref GDContext context)
        {
            // Does Immunity Check.
            if( m_self.Modifications == null || bypassImmunity || 
                ( m_self.Modifications.IsEnabled(GDModification.Invulnerable)==false) )
            {
                switch(mode)
                {
                    case GDChangeSpeedMode.LimitSpeedValue:
                        {
                            if(m_rigidBody.velocity.magnitude > speed)
                            {
                                m_simulationContext.m_externalSpeed = speed;
                                m_simulationContext.m_externalSpeedApplied = true;
                            }
                        }
                        break;
                    case GDChangeSpeedMode.MultiplyCurrentSpeed:
                        {
                            m_simulationContext.m_externalSpeed = speed * m_rigidBody.velocity.magnitude;
                            m_simulationContext.m_externalSpeedApplied = true;
                        }
                        break;
                    case GDChangeSpeedMode.SetSpeedValue:
                        m_simulationContext.m_externalSpeed = speed;
                        m_simulationContext.m_externalSpeedApplied = true;
                        break;

                }
            }
        }

        /// <summary>
        /// Only the magnitude is used, so the direction of the requested velocity is discarded, and
        /// no immunity check is made.
        /// </summary>
        public void OnSetVelocity(ref Vector3 velocity, ref GDContext context)
        {
            m_simulationContext.m_externalSpeed = velocity.magnitude;
            m_simulationContext.m_externalSpeedApplied = true;
        }

        /// <summary>
        /// Converts the layer index into a bit and tests it against the union of the environment
        /// and vehicle masks; for example, layer 9 gives bit 512.
        /// </summary>
        private bool IsCollisionMaskValid(Collision collision)
        {
            int layerId = 1 << collision.gameObject.layer;
            LayerMask validCollisionMask = GDConstants.EnvironmentCollisionMask | GDConstants.VehiclesCollisionMask;
            if ((layerId & validCollisionMask) == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Records up to m_MaxNumCollisions valid collisions per fixed step for
        /// PrepareCollisionData; anything past capacity is silently dropped.
        /// </summary>
        public void HandleCollisionEnter(Collision collision)
        {
            if(IsCollisionMaskValid(collision))
            {
                if(m_numCollisionsEntered>=m_MaxNumCollisions)
                {
                    return;
                }
                m_lastCollisionEntered[m_numCollisionsEntered] = collision;
                m_numCollisionsEntered++;
            }
        }

        /// <summary>
        /// Same as HandleCollisionEnter but for ongoing contacts, with its own buffer and count.
        /// </summary>
        public void HandleCollisionStay(Collision collision)
        {
            if(IsCollisionMaskValid(collision))
            {
                if(m_numCollisionsStay>=m_MaxNumCollisions)
                {
                    return;
                }
                m_lastCollisionStay[m_numCollisionsStay] = collision;
                m_numCollisionsStay++;
            }
        }
        
        /// <summary>
        /// Setup happens in InitialiseComponent, not here.
        /// </summary>
        public GDVehiclePhysicsComponent()
        {
        }

        private void PreUpdateComponent()
        {
            m_wasResetThisFrame = false;
            if(m_vehicleSimulator != null)
            {
                m_wasResetThisFrame = m_vehicleSimulator.WasResetLastUpdate();
                m_vehicleSimulator.ClearWasResetFlag();
            }
        }

        public void UpdateComponent()
        {
            // Counts as flying only in the high-jump driving state, and the Flying modification is
            // enabled or disabled with this component as its source.
            bool isFlying = m_vehicleSimulator.getDrivingState() == VehicleEnum.VehicleDrivingState.eVDS_HIGH_JUMP;
            if(isFlying != m_wasFlying)
            {
                if(isFlying)
                {
                    m_self.Modifications.EnableModification(GDModification.Flying, this);
                }
                else
                {
                    m_self.Modifications.DisableModification(GDModification.Flying, this);
                }
                m_wasFlying = isFlying;
            }
        }

        /// <summary>
        /// Replaces any current animation, unlike TriggerAnimation, which ignores the request while
        /// one is active.
        /// </summary>
        public void ForceAnimation(AnimationParams animParams)
        {
            m_animParams = animParams;
            m_animParams.m_replicationData.CopyFrom(animParams.m_replicationData);
            m_animationActive = true;
        }

        public void TriggerAnimation(AnimationParams animParams)
        {
            if(m_animationActive)
            {
                return;
            }
            m_animParams = animParams;
            m_animParams.m_replicationData.CopyFrom(animParams.m_replicationData);
            m_animationActive = true;
        }

        /// <summary>
        /// Clears the animation's replication data; PrepareSimulation recomputes m_animationActive
        /// from key frame 1's timestamp each step.
        /// </summary>
        public void StopAnimation()
        {
            m_animParams.m_replicationData.Reset();
            m_animationActive = false;
        }

        /// <summary>
        /// Rebuilds the simulator's post-physics contact info from both buffers, then turns the
        /// summed terrain position, normal and relative velocity into averages. Example: two
        /// terrain collisions with centre heights 1 and 3 average to 2.
        /// </summary>
        private void PrepareCollisionData()
        {
            PostPhysicsCollisionData collisionData  = m_vehicleSimulator.Context.m_postPhysicsContactInfo;
            collisionData.reset();

            ExtractVehicleAndTerrainCollisions(m_numCollisionsEntered, m_lastCollisionEntered, collisionData);
            ExtractVehicleAndTerrainCollisions(m_numCollisionsStay, m_lastCollisionStay, collisionData);

            float inverseNumTerrainContacts = 1.0f/collisionData.m_numTerrainContacts;
            
            collisionData.m_avrgTerrainContactPosition *= inverseNumTerrainContacts;
            collisionData.m_avrgTerrainContactNormal *= inverseNumTerrainContacts;
            collisionData.m_relativeVel *= inverseNumTerrainContacts;
        }

        /// <summary>
        /// For each collision with at least one contact point, averages the points and normalises
        /// the summed normals. For example, normals (0,1,0) and (1,0,0) give (0.707,0.707,0).
        /// Colliders that resolve to a GDVehicleObject become vehicle contacts. Every other
        /// collider, including ones with no GD object, counts as terrain and is added into the sums
        /// that PrepareCollisionData averages.
        /// </summary>
        private void ExtractVehicleAndTerrainCollisions(int numCollisions, Collision[] collisions, PostPhysicsCollisionData collisionData)
        {
            for(int i=0 ; i<numCollisions ; ++i)
            {
                Collision collision = collisions[i];
                int numContacts = collision.contacts.Length;
                if(numContacts>0)
                {
                    Vector3 contactCentre = Vector3.zero;
                    Vector3 contactNormal = Vector3.zero;
                    for(int contactId=0 ; contactId<numContacts ; ++contactId)
                    {
                        ContactPoint contactPoint = collision.contacts[contactId];
                        contactCentre.x += contactPoint.point.x;	
                        contactCentre.y += contactPoint.point.y;	
                        contactCentre.z += contactPoint.point.z;
                        contactNormal.x += contactPoint.normal.x;
                        contactNormal.y += contactPoint.normal.y;
                        contactNormal.z += contactPoint.normal.z;
                    }
                    contactCentre /= numContacts;
                    contactNormal.Normalize();

                    GDVehicleObject vehicle = collision.collider.GetGDObject() as GDVehicleObject;
                    
                    if (vehicle != null)
                    {
                        float collisionImpulse = collision.impulse.magnitude;

						// Vehicle contacts are always recorded, but only an impulse over
						// s_minimumVehicleCollisionForce notifies the owner.
						collisionData.RecordVehicleContact(vehicle, collision.rigidbody.position, collision.rigidbody.velocity, contactCentre, contactNormal, collisionImpulse, collision.relativeVelocity);

						if( collisionImpulse > s_minimumVehicleCollisionForce )
                        {
							// Uses the other vehicle's context with this object set as the target.
							GDContext context = vehicle.Context;
							context.CurrentTarget = m_self;
							m_self.CollisionWithVehicle(collisionImpulse, ref context);
						}
					}
					else
                    {
                        // The terrain sums are kept alongside RecordTerrainContact;
                        // m_sumTerrainImpulse is later compared against the muting threshold in
                        // PrepareSimulation.
                        collisionData.RecordTerrainContact(contactCentre, contactNormal, collision.impulse.magnitude);
                        collisionData.m_avrgTerrainContactPosition.x += contactCentre.x;	
                        collisionData.m_avrgTerrainContactPosition.y += contactCentre.y;	
                        collisionData.m_avrgTerrainContactPosition.z += contactCentre.z;
                        collisionData.m_avrgTerrainContactNormal.x += contactNormal.x;
                        collisionData.m_avrgTerrainContactNormal.y += contactNormal.y;
                        collisionData.m_avrgTerrainContactNormal.z += contactNormal.z;
                        collisionData.m_sumTerrainImpulse.x += collision.impulse.x;
                        collisionData.m_sumTerrainImpulse.y += collision.impulse.y;
                        collisionData.m_sumTerrainImpulse.z += collision.impulse.z;
                        collisionData.m_relativeVel += collision.relativeVelocity;
                    }
                }
            }
        }

        /// <summary>
        /// Chooses how the simulator is prepared this step: from received replication data for
        /// remote vehicles, from a forced animation, or as plain local simulation. Collision data
        /// is rebuilt first in every case.
        /// </summary>
        private void PrepareSimulation(float simulationTimeStep)
        {
            PrepareCollisionData();

            VehicleHandlingAsset.networkClass network = m_handlingAsset.network; 

            bool useReplicationData = false;
            // Owners of neither vehicle type leave the simulator unprepared after the collision
            // data is rebuilt.
            if(m_gameVehicleObject  == null && m_avatarVehicleObject == null)
            {
                return;
            }


			// Avatar vehicles and locally controlled vehicles never take the replication path.
			if( m_gameVehicleObject != null && !m_gameVehicleObject.IsLocallyControlled ) // only if it is a remote/puppet vehicle
			{
				useReplicationData = true;
			}

            useReplicationData &= m_receivedReplicationData.IsValid();

            // An active animation takes precedence over replication and discards any blending in
            // progress.
            if(m_animationActive)
            {
                ResetReplicationSmoothing();
                useReplicationData = false;
                m_replicationDataSmoothing = 0.0f;
            }

            if(useReplicationData)
            {
                VehicleNetworkKeyFrame keyFrame;
                // Gets the key frame for the current game time along with a lerp value; only
                // values in [0, 3) are used below, and others fall through to the local path.
                float lerpValue = m_receivedReplicationData.GetKeyFrameForTime(out keyFrame, (float)GameTime.Time);

                // With the 1/60 step this adds about 0.083 per step, so a new packet is blended in
                // fully over 12 steps.
                m_replicationDataSmoothing = Mathf.Clamp01(m_replicationDataSmoothing + (simulationTimeStep  * 5.0f));
                // Blends only from a valid last frame whose Age() is under 0.5; otherwise the new
                // key frame is used directly.
                if(m_lastUsedReplicationKeyFrame.IsValid() && m_lastUsedReplicationKeyFrame.Age()<0.5f)
                {
                    VehicleReplicationData.LerpKeyFrame(out keyFrame, ref m_lastUsedReplicationKeyFrame, ref keyFrame, m_replicationDataSmoothing);
                }

                bool forceReset = false;

                if(lerpValue>=0.0f && (lerpValue<3.0f))
				{
                    m_lastUsedReplicationKeyFrame = keyFrame;

                    float impulseThreshold = 5.0f;
                    // Compares squared values, so a summed terrain impulse above 5, or more than
                    // one vehicle contact, mutes corrections and drops the received data.
                    float terrainImpulse = m_vehicleSimulator.Context.m_postPhysicsContactInfo.m_sumTerrainImpulse.sqrMagnitude;
                    if( terrainImpulse > (impulseThreshold*impulseThreshold) || (m_vehicleSimulator.Context.m_postPhysicsContactInfo.m_numVehicleContacts>1) )
                    {
                        m_replicationMuting = 1.0f;
                        m_receivedReplicationData.Reset();
                    }

                    // Decays to zero over 30 steps of 1/60. The else branch snaps any remainder to
                    // exactly zero on the next step, which the equality test below depends on.
                    if(m_replicationMuting>0.0f)
                    {
                        m_replicationMuting -= (simulationTimeStep*2.0f);
                    }
                    else
                    {
                        m_replicationMuting = 0.0f;
                    }

                    // For example, muting 0.25 scales every correction and spring strength to 75%,
                    // while the error limits stay unscaled.
                    float muteDataFactor = 1.0f-m_replicationMuting;

                    AnimationParams animParams = new AnimationParams();
                    animParams.maxPositionError = (float)network.MaxPositionError;
                    animParams.velocityCorrectionStrength = (float)network.VelocityCorrectionStrength * muteDataFactor;
                    animParams.positionCorrectionStrength = (float)network.PositionCorrectionStrength * muteDataFactor;
                    animParams.maxOrientationError = (float)network.MaxOrientationError;
                    animParams.orientationCorrectionStrength = (float)network.OrientationCorrectionStrength * muteDataFactor;
                    animParams.angVelCorrectionStrength = (float)network.AngularVelocityCorrectionStrength * muteDataFactor;
                    animParams.m_replicationData = m_receivedReplicationData;
                    animParams.positionSmoothingLimit = (float)network.PredictionSmoothing;
                    animParams.positionSpring.SpringStrength = (float)network.PositionSpringStrength * muteDataFactor;
                    animParams.positionSpring.SpringDamping = (float)network.PositionSpringDamping * muteDataFactor;
                    animParams.velocitySpring.SpringStrength = (float)network.VelocitySpringStrength * muteDataFactor;
                    animParams.velocitySpring.SpringDamping = (float)network.VelocitySpringDamping * muteDataFactor;

                    eRigidBodyResetType resetType = eRigidBodyResetType.eNoReset;
                    // When fully unmuted, the blended key frame is checked against the normal
                    // limits with grip and drive off. While muted, the first received key frame is
                    // checked with double the position tolerance, and grip stays on.
                    if(m_replicationMuting==0.0f)
                    {
                        resetType = CheckResetRequired(keyFrame, (float)network.MaxPositionError, (float)network.MaxOrientationError);

                        m_vehicleSimulator.Context.m_disableGrip = true;
                        m_vehicleSimulator.Context.m_disableDrive = true;
                    }
                    else
                    {
                        resetType = CheckResetRequired(m_receivedReplicationData.m_keyFrames[0], (float)network.MaxPositionError*2.0f, (float)network.MaxOrientationError);

                        m_vehicleSimulator.Context.m_disableGrip = false;
                        m_vehicleSimulator.Context.m_disableDrive = true;
                    }
                    
                    // The rigidbody has already been snapped, so position and velocity corrections
                    // are skipped for this step.
                    if(resetType != eRigidBodyResetType.eNoReset)
                    {
                        forceReset = true;
                        animParams.positionCorrectionStrength = 0.0f;
                        animParams.velocityCorrectionStrength = 0.0f;
                    }

					// Clear Controller inputs
					if(Vehicle.Entrant!=null)
					{
						VehicleInputTransformer controlInput = Vehicle.Entrant.getVehicleInput();
						if(controlInput!=null)
						{
							controlInput.m_standardThrottle = 0.0f;
							controlInput.m_standardBrake = 0.0f;
							controlInput.m_standardHandBrake = 0.0f;
							controlInput.m_standardSteering = 0.0f;
						}
					}
					else
					{
						// Remote vehicle, may be no longer occupied by players
						ResetReplicationSmoothing();
					}

					m_vehicleSimulator.prepareRemoteSimulation(simulationTimeStep, m_rigidBody, animParams, forceReset);
				}
				else
				{
					useReplicationData = false;
				}
            }

            if(!useReplicationData)
            {
                bool forceReset = false;

                bool hasAnimation = false;
                VehicleReplicationData replicationData = m_animParams.m_replicationData;
                // The animation counts as active whenever the second key frame's timestamp is
                // above -1, whatever set m_animationActive earlier.
                m_animationActive = replicationData.m_keyFrames[1].timeStamp>-1.0f;
                if(m_animationActive)
                {
                    VehicleNetworkKeyFrame keyFrame;
                    replicationData.GetKeyFrameForTime(out keyFrame, (float)GameTime.Time);
                    m_lastUsedReplicationKeyFrame = keyFrame;

                    eRigidBodyResetType resetType = CheckResetRequired(keyFrame, m_animParams.maxPositionError, m_animParams.maxOrientationError);
                    if(resetType != eRigidBodyResetType.eNoReset)
                    {
                        forceReset = true;
                    }

                    m_vehicleSimulator.prepareSimulation(simulationTimeStep, m_rigidBody, m_animParams, forceReset);
                    hasAnimation = true;

                    // Once game time passes the last key frame, the data is cleared and the
                    // animation ends after this step.
                    if((float)GameTime.Time > replicationData.m_keyFrames[1].timeStamp)
                    {
                        replicationData.Reset();
                        m_animationActive = false;
                    }
                }

                if(!hasAnimation)
                {
                    m_vehicleSimulator.prepareSimulation(simulationTimeStep, m_rigidBody, false);
                }
            }
        }

        /// <summary>
        /// Tests position, velocity and orientation against the key frame and snaps the rigidbody
        /// to match. A velocity difference over 50 (2500 squared) overrides a position reset,
        /// because it is assigned later. An orientation error over maxAngleError in degrees
        /// combines only with a position reset and otherwise replaces the result. Example: position
        /// off by 10 with a limit of 5 and orientation off by 30 with a limit of 20 gives
        /// eResetPositionAndOrientation. Adding a velocity error of 60 gives eResetOrientation
        /// instead, and the position is not snapped.
        /// </summary>
        private eRigidBodyResetType CheckResetRequired(VehicleNetworkKeyFrame keyFrame, float maxPosError, float maxAngleError)
        {
            eRigidBodyResetType resetType = eRigidBodyResetType.eNoReset;

            Vector3 posDiff = (keyFrame.position - m_rigidBody.position);
            float diffSqr = posDiff.sqrMagnitude;
            if(diffSqr > (maxPosError*maxPosError))
            {
                resetType = eRigidBodyResetType.eResetPosition;
            }

            Vector3 velDiff = (keyFrame.velocity - m_rigidBody.velocity);
            float velDiffSqr = velDiff.sqrMagnitude;
            if(velDiffSqr > 2500.0f)
            {
                resetType = eRigidBodyResetType.eResetVelocity;
            }


            float orientationError = Quaternion.Angle(m_rigidBody.rotation, keyFrame.orientation);
            if(orientationError > maxAngleError)
            {
                if(resetType == eRigidBodyResetType.eResetPosition)
                {
                    resetType = eRigidBodyResetType.eResetPositionAndOrientation;
                }
                else
                {
                    resetType = eRigidBodyResetType.eResetOrientation;
                }
            }

            if(resetType != eRigidBodyResetType.eNoReset)
            {
                switch(resetType)
                {
                    case eRigidBodyResetType.eResetVelocity:
                    {
                        m_rigidBody.velocity = keyFrame.velocity;
                    }
                    break;
                    case eRigidBodyResetType.eResetPosition:
                    {
                        m_rigidBody.position = keyFrame.position;
                        m_rigidBody.velocity = keyFrame.velocity;
                    }
                    break;
                    case eRigidBodyResetType.eResetOrientation:
                    {
                        m_rigidBody.rotation = keyFrame.orientation;
                        m_rigidBody.angularVelocity = Vector3.zero;
                    }
                    break;
                    case eRigidBodyResetType.eResetPositionAndOrientation:
                    {
                        m_rigidBody.position = keyFrame.position;
                        m_rigidBody.velocity = keyFrame.velocity;
                        m_rigidBody.rotation = keyFrame.orientation;
                        m_rigidBody.angularVelocity = Vector3.zero;
                    }
                    break;
                }
            }
            return resetType;
        }

        /// <summary>
        /// Skipped for kinematic bodies; preparation always uses a 1/60 step regardless of
        /// Time.fixedDeltaTime.
        /// </summary>
        public void PreFixedUpdateComponent()
        {
            if(m_rigidBody.isKinematic)
            {
                return;
            }

            const float simulationTimeStep = 1.0f/60.0f;
            PrepareSimulation(simulationTimeStep);
        }

        public void FixedUpdateComponent()
        {
            if(m_rigidBody.isKinematic)
            {
                return;
            }

            const float simulationTimeStep = 1.0f/60.0f;
            float stepTime = Time.fixedDeltaTime;

            // Runs over Unity's fixed delta with the constant 1/60 passed as the second argument.
            m_vehicleSimulator.runSimulation(stepTime, simulationTimeStep);

            // Get the simulation Outputs
            Vector3 velocityDelta = Vector3.zero;
            Vector3 angularVelocityDelta = Vector3.zero;
            m_vehicleSimulator.getSimulationOutput(out velocityDelta, out angularVelocityDelta);

            // Apply Steer and Delta output
            Vector3 rigidBodyVelocity = m_rigidBody.velocity;
            Vector3 rigidBodyAngVel = m_rigidBody.angularVelocity;

            // Integrate on total velocity
            rigidBodyVelocity += velocityDelta;
            rigidBodyAngVel += angularVelocityDelta;

            m_rigidBody.velocity = rigidBodyVelocity;
            m_rigidBody.angularVelocity = rigidBodyAngVel;
            ApplyIntersectionForces ();

            m_timeSinceReset += stepTime;

            // External speed requests and collision buffers last exactly one fixed step, so they
            // are cleared only after the simulator has consumed them.
            m_simulationContext.m_externalSpeedApplied = false;

            m_numCollisionsEntered = 0;
            m_numCollisionsStay = 0;
        }

        /// <summary>
        /// While the trigger is active, pushes this vehicle horizontally away from each
        /// intersecting object's centre with an acceleration of IntersectionPushAwayForce. Example:
        /// a relative offset of (-3,0,-4) gives the direction (-0.6,0,-0.8). An object directly
        /// above or below gives a zero direction and no push.
        /// </summary>
        private void ApplyIntersectionForces ()
        {
            if (m_meshTrigger.activeSelf == true)
            {
                List<GDObject> intersectingObjects = m_self.Context.IntersectingObjects;
                float pushAwayStrength = (m_self as GDVehicleObject).CommonProperties.IntersectionPushAwayForce;
                Vector3 centre = m_self.CachedCentre;

                for (int i = 0, f = intersectingObjects.Count; i < f; i++)
                {
                    Vector3 relativePosition = centre - intersectingObjects[i].CachedCentre;
                    relativePosition.y = 0.0f;

                    Vector3 pushAwayForce = pushAwayStrength * relativePosition.normalized;
                    m_rigidBody.AddForce(pushAwayForce, ForceMode.Acceleration);
                }
            }
        }

        public void OnUndestroyObject(GDStatusChangeType statusChangeType, ref Engine.GenericTransform location, ref GDContext context)
        {
            ResetInternalState();
        }

        /// <summary>
        /// DisableVehiclePhysics turns off collisions, makes the body kinematic, zeroes motion and
        /// hides the trigger. FreezeRigidBody only makes the body kinematic.
        /// DisableVehicleToVehicleCollisions moves the object to the no-intercollision layer.
        /// </summary>
        public void OnModificationEnabled(GDModification modification)
        {
            switch(modification)
            {
                case GDModification.DisableVehiclePhysics:
                {
                    m_rigidBody.detectCollisions = false;
                    m_rigidBody.isKinematic = true;
                    m_rigidBody.velocity = Vector3.zero;
                    m_rigidBody.angularVelocity = Vector3.zero;
                    if (m_meshTrigger.activeSelf == true)
                    {
                        m_meshTrigger.SetActive(false);
                    }
                }
                break;
                case GDModification.FreezeRigidBody:
                {
                    m_rigidBody.isKinematic = true;
                }
                break;
                case GDModification.DisableVehicleToVehicleCollisions:
                {
                    m_self.GameObject.layer = GDConstants.VehicleWithNoInterCollisionsLayer;

					bool bIsPhysicsDisabled = m_self.Modifications.IsEnabled(GDModification.DisableVehiclePhysics);
					// The trigger should be active exactly when physics is not disabled; the
					// equality test is true only when its current state is the wrong one.
					if (m_meshTrigger.activeSelf == bIsPhysicsDisabled)
					{
						m_meshTrigger.SetActive (!bIsPhysicsDisabled);
					}
				}
				break;
            }
        }

        /// <summary>
        /// Each case rebuilds state from the other active modifications, so switching one off does
        /// not undo another that is still on. For example, ending FreezeRigidBody leaves the body
        /// kinematic while DisableVehiclePhysics is enabled.
        /// </summary>
        public void OnModificationDisabled(GDModification modification)
        {
            switch(modification)
            {
                case GDModification.DisableVehiclePhysics:
                {
                    bool frozen = m_self.Modifications.IsEnabled(GDModification.FreezeRigidBody);
                    bool disableCollisions = m_self.Modifications.IsEnabled(GDModification.DisableCollisions);
                    bool vehicleCollisions = m_self.Modifications.IsEnabled(GDModification.DisableVehicleToVehicleCollisions);
                    m_rigidBody.detectCollisions = !disableCollisions;
                    m_rigidBody.isKinematic = frozen;
                    if (m_meshTrigger.activeSelf != vehicleCollisions)
                    {
                        m_meshTrigger.SetActive(vehicleCollisions);
                    }
                    // Re-enabling physics also clears velocity, replication data and simulator
                    // state.
                    ResetInternalState();
                }
                break;
                case GDModification.FreezeRigidBody:
                {
                    bool disabled = m_self.Modifications.IsEnabled(GDModification.DisableVehiclePhysics);
                    m_rigidBody.isKinematic = disabled;
                }
                break;
                case GDModification.DisableVehicleToVehicleCollisions:
                {
                    m_self.GameObject.layer = m_initialLayer;
                    if (m_meshTrigger.activeSelf == true)
                    {
                        m_meshTrigger.SetActive(false);
                    }
                }
                break;
            }
        }

        public void OnResetToTransform(ref Engine.GenericTransform transform, ref GDContext context)
        {
            ResetInternalState();
        }

        /// <summary>
        /// Accepts a packet only when its first key frame is newer than the stored one, so stale or
        /// duplicate packets are ignored. Example: latency 0.1 with a packet 0.2 old becomes 0.11.
        /// Blending restarts from zero, and a last used frame with a negative timestamp is seeded
        /// from the new data.
        /// </summary>
        private void UpdateReplicationState(VehicleReplicationData replicationData)
        {
            if(replicationData.m_keyFrames[0].timeStamp > m_receivedReplicationData.m_keyFrames[0].timeStamp)
            {
                float delta = (float)GameTime.Time - replicationData.m_keyFrames[0].timeStamp;
                m_replicationDataLatency = 0.9f*m_replicationDataLatency + 0.1f*delta;

                m_receivedReplicationData.CopyFrom(replicationData);
                m_replicationDataSmoothing = 0.0f;

                if(m_lastUsedReplicationKeyFrame.timeStamp<0.0f)
                {
                    m_lastUsedReplicationKeyFrame = m_receivedReplicationData.m_keyFrames[0];
                }
            }
        }

        public float GetVehicleDataLatency()
        {
            return m_replicationDataLatency;
        }

        /// <summary>
        /// Zeroes linear velocity only, clears replication, animation, input, engine and wheel
        /// state, then primes the simulator with one prepare and run at the fixed delta.
        /// </summary>
        private void ResetInternalState()
        {
            m_timeSinceReset = 0.0f;
            m_rigidBody.velocity = Vector3.zero;
            ResetReplicationSmoothing();
            m_receivedReplicationData.Reset();
            m_animParams.m_replicationData.Reset();
            if(m_simulationContext!=null && m_simulationContext.m_controlInput!=null)
            {
                m_simulationContext.m_controlInput.Reset();
            }
            if(m_vehicleSimulator != null)
            {
                m_vehicleSimulator.m_engine.Reset();
                m_vehicleSimulator.ResetVehicleWheels();

                m_vehicleSimulator.prepareSimulation(Time.fixedDeltaTime, m_rigidBody, true);
                m_vehicleSimulator.runSimulation(Time.fixedDeltaTime, Time.fixedDeltaTime);
            }
        }

        /// <summary>
        /// Picks 0.1 seconds when the body has drifted more than 3 units or 10 units per second
        /// from the last sent prediction at the current time, and 0.25 otherwise. Example: drift of
        /// 4 units squares to 16, which exceeds 9.
        /// </summary>
        public override float GetNetworkSendInterval()
		{
			float emergencySendInterval = 0.1f;

            const float normalSendInterval = 0.25f;

            VehicleNetworkKeyFrame keyFrame;
            m_sentReplicationData.GetKeyFrameForTime(out keyFrame, (float)GameTime.Time);
            Vector3 posDiff = keyFrame.position - m_rigidBody.position;
            const float maxDistError = 3.0f;
            if(posDiff.sqrMagnitude>(maxDistError*maxDistError))
            {
                m_emergencySendCount++;
                return emergencySendInterval;
            }

            Vector3 velDiff = keyFrame.velocity - m_rigidBody.velocity;
            const float maxVelError = 10.0f;
            if(velDiff.sqrMagnitude>(maxVelError*maxVelError))
            {
                m_emergencySendCount++;
                return emergencySendInterval;
            }
            m_normalSendCount++;
            return normalSendInterval;
		}

        public override int NetworkSendChannel()
        {
            return GDNetworkSubsystem.PEER_TO_PEER_UNRELIABLE_CHANNEL;
        }

        public override bool IsNetworkSerializationEnabled()
        {
            return true;
        }

        /// <summary>
        /// Writes a flag first: false with no payload when destroyed or kinematic, or true followed
        /// by a prediction generated from the simulator with 0.5 as its argument.
        /// OnNetworkDeserialize reads the same flag-then-payload order.
        /// </summary>
        public override void OnNetworkSerialize(NetworkUtils.Writer writer)
        {
            Rigidbody rigidBody = m_self.GetRigidBody();
            if(rigidBody==null)
            {
                return;
            }

            if(m_self.IsDestroyed || rigidBody.isKinematic)
            {
                writer.Write(false);
            }
            else
            {
                writer.Write(true);
                m_sentReplicationData.GenerateNetworkPredictionFromSimulation(this.VehicleSimulator, 0.5f);
                m_sentReplicationData.Serialise(writer);
            }
        }

        public override void OnNetworkDeserialize(NetworkUtils.Reader reader)
        {
            Rigidbody rigidBody = m_self.GetRigidBody();
            if(rigidBody==null)
            {
                return;
            }

            // Deserialises into the temporary buffer so that an older packet does not overwrite
            // the stored data.
            if(reader.ReadBoolean())
            {
                m_receivedReplicationDataTemp.Deserialise(reader);
                UpdateReplicationState(m_receivedReplicationDataTemp);
            }
            return;
        }

        /// <summary>
        /// Tries up to ten random spots 10 to 30 units away at a random heading and returns on the
        /// first success. Example: distance 20 at heading 90 gives an offset of (20,0,0).
        /// </summary>
        private bool TryResetToNeighbouringPosition()
        {
            for (int i = 0; i < 10; ++i)
            {
                float dist = UnityEngine.Random.Range(10.0f, 30.0f);
                float dir = UnityEngine.Random.Range(0.0f, 360.0f);
                Vector3 offset = dist * (Quaternion.Euler(new Vector3(0.0f, dir, 0.0f)) * Vector3.forward);
                Vector3 pos = m_rigidBody.transform.position + offset;
                if (TryResetAtPosition(pos))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only GDVehicleObject owners can be placed. The point is raised 5 units and a ray is cast
        /// 10 units down, so ground within 5 of the start height is found. Four probes 5 units out
        /// along each axis must also hit within 0.5 of that height, or the spot is rejected.
        /// Example: a centre hit at 2.0 with one probe at 2.7 fails.
        /// </summary>
        private bool TryResetAtPosition(Vector3 pos)
        {
			if (m_gameVehicleObject == null)
			{
				return false;
			}

            const float stretchLength = 5.0f;
            pos.y += stretchLength;

            RaycastHit[] rayHitResult = new RaycastHit[1];
            int hitTest = Physics.RaycastNonAlloc(pos, Vector3.down, rayHitResult, stretchLength * 2.0f);
            if (hitTest > 0)
            {
                float rainCastHitY = rayHitResult[0].point.y;
                Vector3[] shiftPositions = new Vector3[] {
                    pos + Vector3.forward * stretchLength,
                    pos - Vector3.forward * stretchLength,
                    pos + Vector3.right * stretchLength,
                    pos - Vector3.right * stretchLength };

                for (int i = 0, f = shiftPositions.Length; i < f; ++i)
                {
                    hitTest = Physics.RaycastNonAlloc(shiftPositions[i], Vector3.down, rayHitResult, stretchLength * 2.0f);
                    if ((hitTest == 0) || (Mathf.Abs(rainCastHitY - rayHitResult[0].point.y) > 0.5f))
                    {
                        return false;
                    }
                }

                // The vehicle is placed at the hit height with a random yaw through the owner's
                // ground reset.
                pos.y = rainCastHitY;

                Engine.GenericTransform trans = new Engine.GenericTransform(
                    pos,
                    Quaternion.Euler(UnityEngine.Random.Range(0.0f, 360.0f) * Vector3.up),
                    Vector3.one);

                GDContext context = m_self.Context;
				m_gameVehicleObject.ResetToTransformOnGround(trans, ref context);
                return true;
            }
            return false;
        }
    }
}
