using System.Collections.Generic;

namespace GameDesign
{
	/// <summary>
	/// Pool of preallocated objects; it never creates objects itself, and callers add them with
	/// Add.
	/// </summary>
	public class GDObjectPool<T> where T : class
	{
		protected List<T> m_available;
		protected HashSet<T> m_used;

		public GDObjectPool(int size)
		{
			m_available = new List<T>(size);
			m_used = new HashSet<T>();
		}
		
		#region Properties
		public List<T> Available { get { return m_available; } }
		public HashSet<T> Used { get { return m_used; } }
		
		#endregion
		
		// make new available
		public void Add(T obj)
		{
			m_available.Add(obj);
		}

		/// <summary>
		/// Takes from the end of the list to avoid shifting elements. Returns null when empty.
		/// </summary>
		public T GetAvailableObject()
		{
			if (m_available.Count > 0)
			{
				T obj = m_available[m_available.Count-1];
				m_available.RemoveAt(m_available.Count-1);
				m_used.Add(obj);
				return obj;
			}
			return null;
		}

		public void ReleaseObject(T obj)
		{
			// Objects not handed out by this pool, or released twice, are ignored.
			if (m_used.Remove(obj))
			{
				m_available.Add(obj);
			}
		}

		public void ReleaseAllObjects()
		{
			foreach (var x in m_used)
			{
				m_available.Add(x);
			}
			m_used.Clear();
		}
		
		// This would need to be handled by the owning system, ie. destroying the 
		// objects in the available and used lists.
		public void Clear()
		{
			m_available.Clear();
			m_used.Clear();
		}
	}
}
