using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using GameDesign;

namespace UI
{
	// An object pool to be used by the world space component system.
	// This should be optimised for cases where we are frequently re-adding and removing components. Prefer a naive pool due to the low sample size of components - just dump any new ones in a big ol' pile.
	// The AddUpdateRemove cycle will always append 0-n new components which are unlikely to be grouped to add as a range of values.
	// Components are also removeed individually as cars are eliminated, so these will likely come back out at random times too, and this should be factored in to avoid potentially damaging reordering overhead to get at the element we want.
	public class UiWorldComponentPool
	{
		public UiWorldComponentPool()
		{
		}

		/// <summary>
		/// A fresh instance from the prefab is returned unlinked, so the prefab instantiation must
		/// link it to owner itself.
		/// </summary>
		public UIWorldComponent Get( GDOsdWorldComponent owner )
		{
			UIWorldComponent ret = null;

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
		/// Unlinks before caching so a pooled component keeps no reference to its old owner.
		/// </summary>
		public void Release( UIWorldComponent component )
		{
			component.UnlinkWorldObjectComponent();
			m_componentCache.Push( component );
		}

		/// <summary>
		/// LIFO: the most recently released component is reused first. Components are never
		/// destroyed.
		/// </summary>
		private Stack< UIWorldComponent > m_componentCache = new Stack< UIWorldComponent >();
	}
}
