// Stand-in for the engine's UnityEngine.Object: the base of every engine object. Plain: a name,
// an instance id, Destroy at the end of the frame, and a destroyed object comparing equal to null.
namespace UnityEngine
{
    public partial class Object
    {
        private static int s_nextInstanceId = 1;
        private int m_instanceId = s_nextInstanceId++;
        private string m_name = string.Empty;

        internal bool m_destroyed;

        public virtual string name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID()
        {
            return m_instanceId;
        }

        public override int GetHashCode()
        {
            return m_instanceId;
        }

        public override bool Equals(object other)
        {
            Object otherObject = other as Object;
            if (ReferenceEquals(otherObject, null) && other != null)
                return false;
            return Compare(this, otherObject);
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        private static bool IsAlive(Object obj)
        {
            return !ReferenceEquals(obj, null) && !obj.m_destroyed;
        }

        private static bool Compare(Object lhs, Object rhs)
        {
            bool lhsAlive = IsAlive(lhs);
            bool rhsAlive = IsAlive(rhs);
            if (!lhsAlive && !rhsAlive)
                return true;
            if (!lhsAlive || !rhsAlive)
                return false;
            return ReferenceEquals(lhs, rhs);
        }

        public static bool operator ==(Object lhs, Object rhs)
        {
            return Compare(lhs, rhs);
        }

        public static bool operator !=(Object lhs, Object rhs)
        {
            return !Compare(lhs, rhs);
        }

        public static implicit operator bool(Object exists)
        {
            return IsAlive(exists);
        }

        /// <summary>Destroys the object at the end of the current frame (or after t seconds).</summary>
        public static void Destroy(Object obj, float t)
        {
            if (IsAlive(obj))
                EngineLoop.QueueDestroy(obj, t);
        }

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0.0f);
        }

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsAlive(obj))
                EngineLoop.DestroyNow(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            DestroyImmediate(obj, false);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject gameObject = target as GameObject;
            Component component = target as Component;
            if (component != null)
                gameObject = component.gameObject;
            if (gameObject != null)
                gameObject.transform.root.gameObject.MoveToScene(SceneManagement.SceneManager.DontDestroyOnLoadScene);
        }

        /// <summary>Gives a copy made without its constructor an id of its own.</summary>
        internal void AssignNewInstanceId()
        {
            m_instanceId = s_nextInstanceId++;
        }

        /// <summary>Called by the loop when the object is destroyed.</summary>
        internal virtual void OnDestroyInternal()
        {
            m_destroyed = true;
        }
    }

    public enum HideFlags
    {
        HideInHierarchy = 1,
        DontSave = 52,
        HideAndDontSave = 61
    }
}
