/*
 * A startup-loaded asset listing surface mappings. Each mapping pairs a physics material with its
 * gameplay, effects, skid-mark and kick-up settings, and the list starts empty in a new asset.
 */
using System;
using UnityEngine;

namespace GameDesign
{
	[Serializable]
	public class GDSurfaceMapping
	{
		public PhysicMaterial Material;
        public GDSurfaceGameplay SurfaceGameplay;
		public GDSurfaceFX SurfaceFX;
		public GDSurfaceSkidmarks SurfaceSkidmarks;
		public GDSurfaceKickups SurfaceKickups;
	}

	[Engine.GameAsset((int)GameAssetType.GameDesignSurfaceMappings, FriendlyName = "Surface Mappings", LoadAtStartup = true)]
	public class GDSurfaceMappings : ScriptableObject
	{
		[Serializable]
		public class MappingsArray : Engine.ExtendedArray< GDSurfaceMapping >
		{
			public MappingsArray( int size ) :
				base( size )
			{
			}
		}

		[SerializeField]
		private MappingsArray m_mappings = new MappingsArray( 0 );
		public MappingsArray Mappings { get { return m_mappings; } }
	}

} // namespace GameDesign
