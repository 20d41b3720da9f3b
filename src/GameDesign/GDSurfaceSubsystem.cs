/*
 * Maps physics materials to the surface data held in the GDSurfaceMappings asset and answers
 * lookups for a surface's gameplay, FX, skidmark and kickup settings. Initialise builds the lookup
 * table once, and every getter reads that table, so the getters need Initialise to have run first.
 * The constructor stores a static instance and OnDestroy clears it.
 */
using System.Collections.Generic;
using UnityEngine;
using Engine;
using Gameplay;

namespace GameDesign
{
	/// <summary>
	/// The surface subsystem. register all surface mappings and provide access to surface gameplay, fx and skidmarks
	/// data.
	/// </summary>
	public class GDSurfaceSubsystem : GameSubsystem
	{		
		/// <summary>
		/// Instance() returns null before construction and after OnDestroy.
		/// </summary>
		private static GDSurfaceSubsystem s_instance;

		/// <summary>
		/// Keyed by PhysicMaterial reference and null until Initialise runs.
		/// </summary>
		private Dictionary <PhysicMaterial,GDSurfaceMapping> m_surfaceMappings;

		public GDSurfaceSubsystem()
		{
			s_instance = this;
		}

		public static GDSurfaceSubsystem Instance()
		{
			return s_instance;
		}

		public override void OnDestroy()
		{
			s_instance = null;
		}

		public override void Initialise()
		{
			base.Initialise();

			GDSurfaceMappings surfaceMappings = Engine.GameAssetSystem.GetAsset<GDSurfaceMappings>();
			m_surfaceMappings = new Dictionary<PhysicMaterial, GDSurfaceMapping>();
			int surfaceMappingCount = surfaceMappings.Mappings.Length;
			for (int i = 0; i < surfaceMappingCount; ++i)
			{
				GDSurfaceMapping mapping = surfaceMappings.Mappings[i];

				// Mappings that are missing or have no material are skipped, because a null key
				// would throw. Two mappings with the same material make Dictionary.Add throw an
				// ArgumentException.
				if (mapping != null && mapping.Material != null)
				{
					m_surfaceMappings.Add(mapping.Material, mapping);
				}
			}
		}

		public GDSurfaceMapping GetSurfaceProperties(PhysicMaterial material)
		{
			GDSurfaceMapping SurfaceMapping = null;

			if (material != null)
			{
				// On a miss, TryGetValue sets the out value to null, so an unmapped material
				// returns null just as a null material does.
				m_surfaceMappings.TryGetValue(material, out SurfaceMapping);
			}

			return SurfaceMapping;
		}

		public GDSurfaceGameplay GetSurfaceGameplay(PhysicMaterial material)
		{
			GDSurfaceMapping surfaceMapping;
			// A null or unmapped material returns null rather than throwing.
			if (material != null && m_surfaceMappings.TryGetValue(material, out surfaceMapping))
			{
				return surfaceMapping.SurfaceGameplay;
			}

			return null;
		}

		public GDSurfaceFX GetSurfaceFX(PhysicMaterial material)
		{
			GDSurfaceMapping surfaceMapping;
			if (material != null && m_surfaceMappings.TryGetValue(material, out surfaceMapping))
			{
				return surfaceMapping.SurfaceFX;
			}

			return null;
		}

		public GDSurfaceSkidmarks GetSurfaceSkidmarks(PhysicMaterial material)
		{
			GDSurfaceMapping surfaceMapping;
			if (material != null && m_surfaceMappings.TryGetValue(material, out surfaceMapping))
			{
				return surfaceMapping.SurfaceSkidmarks;
			}

			return null;
		}

		public GDSurfaceKickups GetSurfaceKickups(PhysicMaterial material)
		{
			GDSurfaceMapping surfaceMapping;
			if (material != null && m_surfaceMappings.TryGetValue(material, out surfaceMapping))
			{
				return surfaceMapping.SurfaceKickups;
			}

			return null;
		}
	}
}
