/*
 * A prefab description for effects that adds two serialized settings: whether linked prefabs are
 * split, and which visibility culling radius applies. Both are read-only through properties.
 */
using System;
using UnityEngine;

namespace GameDesign
{
	[Serializable]
	public class GDFXPrefab : GDPrefab
	{
		#region Fields
		[SerializeField]
		private bool m_splitLinkedPrefabs = true;
		
		[SerializeField]
		private GDVisibilityComponent.ERadius m_cullingRadius = GDVisibilityComponent.ERadius.Large;
		#endregion
		
		#region Properties
		[SerializeField]
		public bool SplitLinkedPrefabs
		{
			get { return m_splitLinkedPrefabs; }
		}
		
		public GDVisibilityComponent.ERadius CullingRadius
		{
			get { return m_cullingRadius; }
		}
		#endregion
	}
}
