/*
 * Shares a physics object's rigid-body state between peers, and hands ownership to whoever last
 * touched the object. The owning client sends a FrameData snapshot on the unreliable channel when
 * the body has moved or turned enough since the last snapshot, at most once per cooldown. A
 * collision with a locally controlled object, or with another synced object's owner, transfers
 * ownership at once. Receivers keep only frames newer than the last one accepted, extrapolate them
 * under gravity to the current time, and steer the local body toward that state.
 */
using Engine;
using NetworkUtils;
using UnityEngine;

namespace GameDesign
{
	public class GDPhysicalNetworkTransform : GDComponent
	{
        private enum ENetCommand
        {
            Frame
        }

        /// <summary>
        /// One snapshot of rigid-body state, stamped with game time and with the owner that is
        /// meant to drive it.
        /// </summary>
        private struct FrameData
        {
            public GDObject Owner;
            public double GameTime;
            public Vector3 Position;
            public Quaternion Rotation;
            public Vector3 Velocity;
            public Vector3 AngularVelocity;

            public void Serialize(Writer writer)
            {
                writer.Write(Owner);
                writer.Write(GameTime);

                writer.WritePackedVector3(this.Position);
                writer.Write(this.Rotation);

                writer.WritePackedVector3(this.Velocity);
                writer.WritePackedVector3(this.AngularVelocity);
            }

            public void Deserialize(Reader reader)
            {
                this.Owner          = reader.ReadGDObject();
                this.GameTime       = reader.ReadDouble();

                this.Position       = reader.ReadPackedVector3();
                this.Rotation       = reader.ReadQuaternion();

                this.Velocity       = reader.ReadPackedVector3();
                this.AngularVelocity= reader.ReadPackedVector3();
            }

            public void CopyFromRigidBody(Rigidbody rb)
            {
                this.GameTime   = Engine.GameTime.Time;
                this.Position   = rb.transform.position;
                this.Rotation   = rb.transform.rotation;
                this.Velocity   = rb.velocity;
                this.AngularVelocity = rb.angularVelocity;
            }

            /// <summary>
            /// Rotation and both velocities are set directly. Position is approached by adding a
            /// catch-up velocity that closes the gap over catchUpTime: 2 units behind with 0.5 s
            /// gives an extra 4 units per second.
            /// </summary>
            public void CopyToRigidBody(Rigidbody rb, float catchUpTime)
            {

                Vector3 catchUpVelocity;
                if (catchUpTime > 0.0f)
                {
                    catchUpVelocity = (this.Position - rb.transform.position) / catchUpTime;
                }
                else
                {
                    catchUpVelocity = Vector3.zero;
                }
                
                rb.transform.rotation = this.Rotation;
                rb.velocity = this.Velocity + catchUpVelocity;
                rb.angularVelocity = this.AngularVelocity;
            }

            public void ExtrapolateTo(double time, out FrameData result)
            {
                result.Owner = Owner;
                result.GameTime = time;

                float deltaTime = (float) (time - GameTime);
                // Constant-acceleration projection under Physics.gravity. With velocity (10,0,0),
                // gravity (0,-9.81,0) and 0.1 s, the position moves by (1,-0.049,0) and the
                // velocity becomes (10,-0.981,0).
                result.Position = Position + Velocity * deltaTime + 0.5f * Physics.gravity * deltaTime * deltaTime;
                result.Velocity = Velocity + Physics.gravity * deltaTime;

                float angle = AngularVelocity.magnitude;
                // Angular velocity is in radians per second, so its length times deltaTime is the
                // turn angle. A spin of (0,π,0) over 0.5 s turns 90 degrees about y, and a
                // near-zero spin keeps the rotation unchanged.
                if (angle < Mathf.Epsilon)
                {
                    result.Rotation = Rotation;
                }
                else
                {
                    Vector3 axis = AngularVelocity / angle;
                    result.Rotation = Quaternion.AngleAxis(angle * Mathf.Rad2Deg * deltaTime, axis) * Rotation;
                }

                result.AngularVelocity = AngularVelocity;
            }
        }

        [SerializeField]
        private bool m_ownerHasFullAuthority;

        /// <summary>
        /// The distance the body must move from the last sent position before another frame goes
        /// out; the check compares squared values.
        /// </summary>
        [SerializeField]
        private float m_minPositionChange = 1.0f;

        [SerializeField]
        private float m_minRotationChange = 5.0f; //degress

        [SerializeField]
        private float m_catchUpDuration = 0.5f;

        /// <summary>
        /// Gaps larger than this distance are closed by snapping the position rather than by
        /// catching up.
        /// </summary>
        [SerializeField]
        private float m_teleportDistance = 10.0f;

        private const float m_sendFrameDelay = 0.1f;

        private Rigidbody m_rigidBody;
        private FrameData m_frameData;
        private GDObject  m_currentOwner;
        private float     m_sendFrameCooldownTimer;
        /// <summary>
        /// Game time of the newest frame accepted; frames that are older or equal are dropped.
        /// </summary>
        private double    m_lastOwnerChangeTime;

        public GDPhysicalNetworkTransform()
        {
        }

        public GDObject CurrentOwner { get { return m_currentOwner; } }

        public override void InitialiseComponent(GDObject self)
        {
            base.InitialiseComponent(self);

            // The initial owner is the object's parent, or its context owner when there is no
            // parent.
            GDObject selfOwner = m_self.Context.Parent;
            if (selfOwner != null)
            {
                m_currentOwner = selfOwner;
            }
            else
            {
                m_currentOwner = m_self.Context.Owner;
            }

            // Events and the rigid body are set up only for objects outside the PhysicalObject
            // category while networking is active; otherwise m_rigidBody stays null.
            if (self.GetObjectCategory() != GDObjectCategory.PhysicalObject && IsNetworkActive)
            {
                self.OnObjectCollisionEnterLocalEvent += OnCollisionEnterLocal;
                self.OnUpdateComponent                += UpdateComponent;

                m_rigidBody = self.GetRigidBody();
                if (m_rigidBody != null)
                {
                    m_rigidBody.collisionDetectionMode = CollisionDetectionMode.Continuous; 
                }
            }
        }

        public override void OnBecomeValid()
        {
            if (m_rigidBody != null)
            {
                // Seeds the baseline so that the first send check measures motion from where the
                // body became valid.
                m_frameData.CopyFromRigidBody(m_rigidBody);
            }
        }

        public void OnCollisionEnterLocal(Collision collision, ref GDContext context)
        {
            // Ownership only moves when the owner lacks full authority and the body is driven by
            // physics.
            if (!m_ownerHasFullAuthority && !m_rigidBody.isKinematic)
            {
                GDObject otherObj = collision.collider.GetGDObject();
                if (otherObj != null)
                {
                    bool foundOwner = false;
                    GDPhysicalNetworkTransform networkTransform = otherObj.GetGameplayComponent<GDPhysicalNetworkTransform>();
                    if (networkTransform != null)
                    {
                        //This is a dynamic object, get its owner
                        otherObj = networkTransform.CurrentOwner;
                        if (otherObj != null)
                        {
                            foundOwner = true;
                        }
                    }
                    else if (otherObj.IsLocallyControlled)
                    {
                        foundOwner = true;
                    }

                    //Switch owners
                    if (foundOwner && m_currentOwner != otherObj)
                    {
                        m_frameData.CopyFromRigidBody(m_rigidBody);
                        m_frameData.Owner = otherObj;
                        SendFrame();
                        m_currentOwner = otherObj;
                    }
                }
            }
        }

		public void UpdateComponent()
        {
            // Only the client whose object currently owns the body sends frames.
            if (m_currentOwner != null && m_currentOwner.IsLocallyControlled && !m_rigidBody.isKinematic)
            {
                if (m_sendFrameCooldownTimer <= 0.0f)
                {
                    // With the default settings, a send needs 1 unit of movement (a squared
                    // distance of at least 1) or 5 degrees of turn since the last frame.
                    float deltaPosSqr = Vector3.SqrMagnitude(m_rigidBody.transform.position - m_frameData.Position);
                    float deltaRot = Quaternion.Angle(m_rigidBody.transform.rotation, m_frameData.Rotation);
                    bool sendFrame = !m_rigidBody.isKinematic && (deltaPosSqr >= m_minPositionChange * m_minPositionChange || deltaRot >= m_minRotationChange);

                    // The baseline is the last frame sent, so motion adds up toward a send.
                    if (sendFrame)
                    {
                        m_frameData.CopyFromRigidBody(m_rigidBody);
                        m_frameData.Owner = m_currentOwner;
                        SendFrame();
                    }
                }
                else
                {
                    // The timer counts down only while it is positive. Once it reaches zero, the
                    // change test runs on every update until a send resets the timer.
                    m_sendFrameCooldownTimer -= GameTime.DeltaTime;
                }
            }
        }

        private void SendFrame()
        {
            if (m_self.Networking != null)
            {
                // The cooldown restarts only on an actual send; with no networking, nothing is
                // sent.
                m_sendFrameCooldownTimer = m_sendFrameDelay;

                Writer writer = m_self.Networking.StartComponentMessage(this, (uint)ENetCommand.Frame);
                m_frameData.Serialize(writer);
                m_self.Networking.SendToComponent(writer, GDNetworkSubsystem.PEER_TO_PEER_UNRELIABLE_CHANNEL);
            }
        }

        private void OnReceiveFrame(Reader reader)
        {
            FrameData data = new FrameData();
            data.Deserialize(reader);

            // The unreliable channel can reorder frames, so a frame must be newer than the last
            // accepted one. An accepted frame also sets the owner.
            if (data.GameTime > m_lastOwnerChangeTime)
            {
                m_lastOwnerChangeTime = data.GameTime;

                m_currentOwner = data.Owner;
                m_frameData = data;

                if (!m_rigidBody.isKinematic)
                {
                    float deltaPosSqr = Vector3.SqrMagnitude(m_rigidBody.transform.position - data.Position);
                    if (deltaPosSqr > m_teleportDistance * m_teleportDistance)
                    {
                        // With the default distance of 10, a gap over 10 units (100 squared) snaps
                        // the body. In either case the catch-up below still runs.
                        m_rigidBody.transform.position = data.Position;
                    }

                    FrameData framePosAtTime;
                    // Projects the frame from its send time to the local game time before applying
                    // it.
                    m_frameData.ExtrapolateTo(GameTime.Time, out framePosAtTime);
                    framePosAtTime.CopyToRigidBody(m_rigidBody, m_catchUpDuration);
                }
            }
        }

        public override void OnNetworkReceiveMessage(uint messageType, Reader reader)
        {
            base.OnNetworkReceiveMessage(messageType, reader);

            ENetCommand netCommand = (ENetCommand)messageType;
            switch (netCommand)
            {
                case ENetCommand.Frame:
                    OnReceiveFrame(reader);
                    break;

                default:
                    break;
            }
        }
    }
}
