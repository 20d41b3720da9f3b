// Stand-in for the engine's Rigidbody. There is no physics simulation: the body keeps the velocity,
// mass and settings it is given; forces change its velocities as one fixed step of the engine
// would; its position and rotation are those of its transform.
namespace UnityEngine
{
    public class Rigidbody : Component
    {
        private Vector3 m_velocity;
        private Vector3 m_angularVelocity;
        private float m_mass = 1.0f;
        private bool m_hasCenterOfMass;
        private Vector3 m_centerOfMass;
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

        public float angularDrag { get; set; } = 0.05f;

        public bool useGravity { get; set; } = true;

        public bool isKinematic { get; set; }

        public bool detectCollisions { get; set; } = true;

        public bool freezeRotation
        {
            get { return (constraints & RigidbodyConstraints.FreezeRotation) == RigidbodyConstraints.FreezeRotation; }
            set
            {
                if (value)
                    constraints |= RigidbodyConstraints.FreezeRotation;
                else
                    constraints &= ~RigidbodyConstraints.FreezeRotation;
            }
        }

        public RigidbodyConstraints constraints { get; set; }

        public RigidbodyInterpolation interpolation { get; set; }

        public CollisionDetectionMode collisionDetectionMode { get; set; }

        public float maxAngularVelocity { get; set; } = 7.0f;

        public float maxDepenetrationVelocity { get; set; } = 1e32f;

        public float sleepThreshold { get; set; } = 0.005f;

        public int solverIterations { get; set; } = 6;

        public int solverVelocityIterations { get; set; } = 1;

        /// <summary>The centre of mass in local space: the transform's origin unless set.</summary>
        public Vector3 centerOfMass
        {
            get { return m_hasCenterOfMass ? m_centerOfMass : Vector3.zero; }
            set { m_centerOfMass = value; m_hasCenterOfMass = true; }
        }

        public void ResetCenterOfMass()
        {
            m_hasCenterOfMass = false;
        }

        public Vector3 worldCenterOfMass
        {
            get { return transform.TransformPoint(centerOfMass); }
        }

        public Vector3 inertiaTensor
        {
            get { return m_inertiaTensor; }
            set { m_inertiaTensor = value; }
        }

        public Quaternion inertiaTensorRotation { get; set; } = Quaternion.identity;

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

        public void MovePosition(Vector3 position)
        {
            transform.position = position;
        }

        public void MoveRotation(Quaternion rot)
        {
            transform.rotation = rot;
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

        public void WakeUp()
        {
            m_sleeping = false;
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

        public void AddForce(float x, float y, float z)
        {
            AddForce(new Vector3(x, y, z), ForceMode.Force);
        }

        public void AddForce(float x, float y, float z, ForceMode mode)
        {
            AddForce(new Vector3(x, y, z), mode);
        }

        public void AddRelativeForce(Vector3 force, ForceMode mode)
        {
            AddForce(transform.TransformDirection(force), mode);
        }

        public void AddRelativeForce(Vector3 force)
        {
            AddRelativeForce(force, ForceMode.Force);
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

        public void AddTorque(Vector3 torque)
        {
            AddTorque(torque, ForceMode.Force);
        }

        public void AddRelativeTorque(Vector3 torque, ForceMode mode)
        {
            AddTorque(transform.TransformDirection(torque), mode);
        }

        public void AddRelativeTorque(Vector3 torque)
        {
            AddRelativeTorque(torque, ForceMode.Force);
        }

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode)
        {
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
        }

        public void AddForceAtPosition(Vector3 force, Vector3 position)
        {
            AddForceAtPosition(force, position, ForceMode.Force);
        }

        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier, ForceMode mode)
        {
            Vector3 centre = worldCenterOfMass;
            Vector3 from = explosionPosition - Vector3.up * upwardsModifier;
            Vector3 offset = centre - from;
            float distance = offset.magnitude;
            if (explosionRadius > 0.0f && Vector3.Distance(centre, explosionPosition) > explosionRadius)
                return;
            float falloff = explosionRadius > 0.0f ? 1.0f - Mathf.Clamp01(Vector3.Distance(centre, explosionPosition) / explosionRadius) : 1.0f;
            Vector3 direction = distance > 1e-6f ? offset / distance : Vector3.up;
            AddForce(direction * (explosionForce * falloff), mode);
        }

        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier)
        {
            AddExplosionForce(explosionForce, explosionPosition, explosionRadius, upwardsModifier, ForceMode.Force);
        }

        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius)
        {
            AddExplosionForce(explosionForce, explosionPosition, explosionRadius, 0.0f, ForceMode.Force);
        }

        public Vector3 GetPointVelocity(Vector3 worldPoint)
        {
            return m_velocity + Vector3.Cross(m_angularVelocity, worldPoint - worldCenterOfMass);
        }

        public Vector3 GetRelativePointVelocity(Vector3 relativePoint)
        {
            return GetPointVelocity(transform.TransformPoint(relativePoint));
        }

        public Vector3 ClosestPointOnBounds(Vector3 position)
        {
            Vector3 best = transform.position;
            float bestDistance = float.MaxValue;
            foreach (Collider collider in GetComponentsInChildren<Collider>())
            {
                if (collider.attachedRigidbody != this)
                    continue;
                Vector3 point = collider.ClosestPointOnBounds(position);
                float distance = (point - position).sqrMagnitude;
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    best = point;
                }
            }
            return best;
        }
    }
}
