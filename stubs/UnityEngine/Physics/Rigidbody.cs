// Stand-in for the engine's Rigidbody. The body keeps the velocity, mass and settings it is given;
// forces change its velocities as one fixed step of the engine would; each physics step moves a
// body that isn't kinematic by its velocity and turns it by its angular velocity, as the engine's
// step does (no contacts are solved); its position and rotation are those of its transform.
namespace UnityEngine
{
    public class Rigidbody : Component
    {
        private Vector3 m_velocity;
        private Vector3 m_angularVelocity;
        private float m_mass = 1.0f;
        private Vector3 m_inertiaTensor = Vector3.one;
        private bool m_sleeping;

        public Vector3 velocity
        {
            get { return m_velocity; }
            set { m_velocity = value; m_sleeping = false; }
        }

        public Vector3 angularVelocity
        {
            get { return m_angularVelocity; }
            set { m_angularVelocity = value; m_sleeping = false; }
        }

        public float mass
        {
            get { return m_mass; }
            set { m_mass = Mathf.Max(value, 1e-7f); }
        }

        public float drag { get; set; }

        public float angularDrag { get; set; }

        public bool useGravity { get; set; }

        public bool isKinematic { get; set; }

        public bool detectCollisions { get; set; } = true;

        public RigidbodyInterpolation interpolation { get; set; }

        public CollisionDetectionMode collisionDetectionMode { get; set; }

        public float maxAngularVelocity { get; set; } = 7.0f;

        public float maxDepenetrationVelocity { get; set; }

        /// <summary>The centre of mass in local space: the transform's origin unless set.</summary>
        public Vector3 centerOfMass { get; set; }

        public Vector3 worldCenterOfMass
        {
            get { return transform.TransformPoint(centerOfMass); }
        }

        public Vector3 inertiaTensor
        {
            get { return m_inertiaTensor; }
            set { m_inertiaTensor = value; }
        }

        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public Quaternion rotation
        {
            get { return transform.rotation; }
            set { transform.rotation = value; }
        }

        public bool IsSleeping()
        {
            return m_sleeping;
        }

        public void Sleep()
        {
            m_sleeping = true;
            m_velocity = Vector3.zero;
            m_angularVelocity = Vector3.zero;
        }

        /// <summary>The change of velocity that a force in this mode gives over one fixed step.</summary>
        private Vector3 VelocityChange(Vector3 force, ForceMode mode)
        {
            switch (mode)
            {
                case ForceMode.Force:
                    return force * (Time.fixedDeltaTime / m_mass);
                case ForceMode.Acceleration:
                    return force * Time.fixedDeltaTime;
                case ForceMode.Impulse:
                    return force / m_mass;
                default:
                    return force;
            }
        }

        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (isKinematic)
                return;
            velocity = m_velocity + VelocityChange(force, mode);
        }

        public void AddForce(Vector3 force)
        {
            AddForce(force, ForceMode.Force);
        }

        public void AddTorque(Vector3 torque, ForceMode mode)
        {
            if (isKinematic)
                return;
            Vector3 change = VelocityChange(torque, mode);
            if (mode == ForceMode.Force || mode == ForceMode.Impulse)
            {
                // The mass was divided out above; the inertia tensor takes its place for a turn.
                change *= m_mass;
                Vector3 local = Quaternion.Inverse(transform.rotation) * change;
                local = new Vector3(local.x / Mathf.Max(m_inertiaTensor.x, 1e-7f), local.y / Mathf.Max(m_inertiaTensor.y, 1e-7f), local.z / Mathf.Max(m_inertiaTensor.z, 1e-7f));
                change = transform.rotation * local;
            }
            angularVelocity = Vector3.ClampMagnitude(m_angularVelocity + change, maxAngularVelocity);
        }

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode)
        {
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
        }

        /// <summary>
        /// The engine's step for this body: its velocities slowed by its drag, its turn capped at
        /// maxAngularVelocity, then moved and turned by them over the step.
        /// </summary>
        internal void Step(float step)
        {
            if (isKinematic)
                return;
            m_velocity *= Mathf.Clamp01(1.0f - drag * step);
            m_angularVelocity = Vector3.ClampMagnitude(m_angularVelocity * Mathf.Clamp01(1.0f - angularDrag * step), maxAngularVelocity);
            transform.position += m_velocity * step;
            float turn = m_angularVelocity.magnitude * step * Mathf.Rad2Deg;
            if (turn > 0.0f)
                transform.rotation = Quaternion.AngleAxis(turn, m_angularVelocity.normalized) * transform.rotation;
        }

        public Vector3 GetPointVelocity(Vector3 worldPoint)
        {
            return m_velocity + Vector3.Cross(m_angularVelocity, worldPoint - worldCenterOfMass);
        }
    }
}
