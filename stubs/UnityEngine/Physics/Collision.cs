// Stand-in for the engine's Collision: what an OnCollisionEnter/Stay/Exit message tells the
// receiver about the other collider of the pair.
namespace UnityEngine
{
    public class Collision
    {
        internal Collider m_Collider;
        internal Vector3 m_RelativeVelocity;
        internal Vector3 m_Impulse;
        internal ContactPoint[] m_Contacts = new ContactPoint[0];

        /// <summary>The other collider.</summary>
        public Collider collider
        {
            get { return m_Collider; }
        }

        public Rigidbody rigidbody
        {
            get { return m_Collider != null ? m_Collider.attachedRigidbody : null; }
        }

        public GameObject gameObject
        {
            get { return m_Collider != null ? m_Collider.gameObject : null; }
        }

        public Vector3 relativeVelocity
        {
            get { return m_RelativeVelocity; }
        }

        public Vector3 impulse
        {
            get { return m_Impulse; }
        }

        public ContactPoint[] contacts
        {
            get { return m_Contacts; }
        }
    }
}
