/*
 * Design asset holding a texture with x and y offsets, read through plain getters; nothing here
 * converts or checks the offsets.
 */
using Engine;
using UnityEngine;

namespace GameDesign
{
	[GameAsset(8, Category = GDKillMarker.ASSET_CATEGORY, PrefixWithType = true, RemovePrefix = GDKillMarker.ASSET_PREFIX)]
	public class GDKillMarker : GDElement 
	{
		#region Constants
		public new const string ASSET_CATEGORY = "GameDesignKillMarker";
		public const string ASSET_PREFIX = "GDKillMarker";
		#endregion Constants

		#region Variables
		[SerializeField]
		private Texture m_texture = null;
		[SerializeField]
		private float m_xOffset = 0.0f;
		[SerializeField]
		private float m_yOffset = 0.0f;
		#endregion Variables

		#region Properties
		public Texture Texture { get { return m_texture; } }
		public float XOffset { get { return m_xOffset; } }
		public float YOffset { get { return m_yOffset; } }
		#endregion Properties
	}
}
