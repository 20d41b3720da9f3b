/*
 * Keeps world-space UI instances for OSD world components: it takes them from a per-prefab pool on
 * registration, parents them under this object, and returns them to that pool on unregistration.
 */
using System.Collections.Generic;

using UnityEngine;

namespace UI
{
	public class WorldComponentManager : MonoBehaviour
	{
		public void Init()
		{

		}

		public void Shutdown()
		{

		}
		
		public void RegisterGDOsdComponent( GameDesign.GDOsdWorldComponent component )
		{
			UiWorldComponentPool pool = GetComponentPool( component );

			// Gets a pooled instance relinked to the component, or a new one from its prefab;
			// parenting with worldPositionStays false keeps its local transform.
			UIWorldComponent componentInstance = pool.Get( component );

			if( componentInstance != null )
			{
				componentInstance.transform.SetParent( this.transform, false );

				m_components.Add( componentInstance );
			}
		}

		public void UnregisterGDOsdComponent( GameDesign.GDOsdWorldComponent component )
		{
			if( m_components != null )
			{
				int count = 0;
				int componentCount = m_components.Count;
				// Linear search for the first instance whose OsdComponent matches; an unknown
				// component is ignored, and a component registered twice needs two calls to remove
				// both.
				for( ; count < componentCount; ++count )
				{
					if( m_components[ count ].OsdComponent == component )
					{
						break;
					}
				}

				bool componentFound = ( count < componentCount );
				if( componentFound )
				{
					UiWorldComponentPool pool = GetComponentPool( component );

					pool.Release( m_components[ count ] );

					m_components.RemoveAt( count );
				}
			}
		}

		// Naive component pool, one per prefab we need to pool.
		private UiWorldComponentPool GetComponentPool( GameDesign.GDOsdWorldComponent component )
		{
			UiWorldComponentPool pool = null;

			// Pools are keyed by prefab instance ID and created on first use.
			int prefabId = component.GetPrefabInstanceId();

			bool bFound = m_componentPools.TryGetValue( prefabId, out pool );
				
			if( !bFound )
			{
				pool = new UiWorldComponentPool();
				m_componentPools.Add( prefabId, pool );
			}

			return pool;
		}

		private List< UIWorldComponent > m_components = new List< UIWorldComponent >();
		private Dictionary< int, UiWorldComponentPool > m_componentPools = new Dictionary<int, UiWorldComponentPool>();
	}
}
