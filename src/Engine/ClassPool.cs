/*
 * Tracks caller-supplied reference objects as either available or in use. Objects enter through
 * Add, are handed out from the end of the available list by GetAvailableObject, and come back
 * through ReleaseObject or ReleaseAllObjects. Clear forgets both sets. The pool itself never
 * creates objects, and GetAvailableObject returns null when none are available.
 */
namespace Engine
{
    using System.Collections.Generic;

    public class ClassPool<T> where T : class
    {
        #region Protected Fields

        protected List<T> m_available;
        protected HashSet<T> m_used;

        #endregion Protected Fields

        #region Public Constructors

        public ClassPool( int size )
        {
            m_available = new List<T>();
            m_used = new HashSet<T>();
        }

        #endregion Public Constructors

        #region Public Properties

        public int AvailableCount { get { return Available.Count; } }

        /// <summary>
        /// Available and Used return the live collections, so changing them directly bypasses the
        /// pool's bookkeeping.
        /// </summary>
        public List<T> Available { get { return m_available; } }

        public int UsedCount { get { return Used.Count; } }

        public HashSet<T> Used { get { return m_used; } }

        #endregion Public Properties

        #region Public Methods

        public void Add( T obj )
        {
            m_available.Add( obj );
        }

        public T GetAvailableObject()
        {
            if ( m_available.Count > 0 )
            {
                // Taking the last element makes the removal avoid shifting the list.
                T obj = m_available[m_available.Count - 1];

                m_available.RemoveAt( m_available.Count - 1 );
                m_used.Add( obj );

                return obj;
            }

            return null;
        }

        public void ReleaseObject( T obj )
        {
            // Only objects currently marked in use go back. Releasing twice, or releasing an
            // object the pool never handed out, does nothing.
            if ( m_used.Remove( obj ) )
            {
                m_available.Add( obj );
            }
        }

        public void ReleaseAllObjects()
        {
            // Everything is copied first and the set is cleared afterwards, because removing items
            // from a HashSet while enumerating it throws.
            foreach ( T obj in m_used )
            {
                m_available.Add( obj );
            }

            m_used.Clear();
        }

        public void Clear()
        {
            m_available.Clear();
            m_used.Clear();
        }

        #endregion Public Methods
    }
}
