// Stand-in for the engine's AnimatorStateInfo: the state an Animator layer is in and how far it has played.
namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal int m_FullPath;
        internal int m_Name;
        internal int m_Tag;
        internal float m_NormalizedTime;
        internal float m_Length;
        internal float m_Speed;
        public int fullPathHash
        {
            get { return m_FullPath; }
        }

        public int shortNameHash
        {
            get { return m_Name; }
        }

        public int tagHash
        {
            get { return m_Tag; }
        }

        /// <summary>Played time over the state's length: the whole part counts the loops.</summary>
        public float normalizedTime
        {
            get { return m_NormalizedTime; }
        }

        public float speed
        {
            get { return m_Speed; }
        }

        public bool IsName(string name)
        {
            int hash = Animator.StringToHash(name);
            return hash == m_FullPath || hash == m_Name;
        }
    }
}
