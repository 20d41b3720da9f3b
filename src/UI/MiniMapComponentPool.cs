using System.Collections.Generic;

using GameDesign;

namespace UI
{
	// An object pool for the minimap markers of one marker prefab, in the same way as
	// UiWorldComponentPool serves the world space components.
	public class MiniMapComponentPool
	{
		public MiniMapComponentPool()
		{
		}

		/// <summary>
		/// A fresh instance from the prefab is linked to owner by the prefab instantiation itself.
		/// </summary>
		public MiniMapComponent Get( GDMiniMapComponent owner )
		{
			MiniMapComponent ret = null;

			if( m_componentCache.Count > 0 )
			{
				ret = m_componentCache.Pop();
				ret.LinkWorldObjectComponent( owner );
			}
			else
			{
				ret = owner.InstantiatePrefab();
			}

			return ret;
		}

		/// <summary>
		/// Unlinks before caching so a pooled marker keeps no reference to its old owner.
		/// </summary>
		public void Release( MiniMapComponent component )
		{
			component.UnlinkWorldObjectComponent();
			m_componentCache.Push( component );
		}

		/// <summary>
		/// LIFO: the most recently released marker is reused first.
		/// </summary>
		private Stack< MiniMapComponent > m_componentCache = new Stack< MiniMapComponent >();
	}
}
