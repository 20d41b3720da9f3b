/*
 * A serializable layer index that also yields a single-bit mask; for example, index 9 gives 512.
 * Set ignores values outside 1 to 31 and leaves the index unchanged.
 */
using System;
using UnityEngine;

namespace GameDesign
{
	[Serializable]
	public class GDLayerIndex
	{
		#region Fields

		[SerializeField]
		private int m_layerIndex;

		#endregion
		
		#region Properties

		public int LayerIndex
		{
			get { return m_layerIndex; }
		}

		public int Mask
		{
			get { return 1 << m_layerIndex; }
		}

		#endregion

		#region Public Methods

		public void Set(int _layerIndex)
		{
			if (_layerIndex > 0 && _layerIndex < 32)
			{
				m_layerIndex = _layerIndex;
			}
		}
		#endregion
	}
}
