/*
 * Builds a single combined mesh from the live projectiles in a pool whose render slot holds
 * particle data, so that they draw with one renderer and one material. Update runs first. It
 * gathers the particles, appends their UVs, colours and triangle indices, and sets local-space
 * bounds. PrepareRender then asks each gathered particle for vertices relative to the transform
 * snapshot that Update took, and uploads the mesh.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GameDesign
{

public class GDProjectileRenderPoolParticle : GDProjectileRenderPool, IGDRenderable
{
	private static readonly int s_layerMask       = LayerMask.NameToLayer( "TransparentFX" );
	private GDProjectileRenderDataParticle	     m_data;
	private List<GDProjectileRenderParticle>     m_particlesToRender;
	private List<Vector3>						 m_vertices;
	private List<Vector2>						 m_uv;
	private List<Color>							 m_colors;
	private List<int>							 m_triangles;
	private Mesh								 m_mesh;
	private int									 m_renderIndex;
	private int									 m_triangleIndex;
	private MeshRenderer			             m_meshRenderer;
	private bool								 m_meshContentsChanged;
	private Engine.GenericTransform				 m_nodeTransform;	//as current node transform changes we just keep a copy of it

	public GDProjectileRenderPoolParticle( GameObject rootObject, GDProjectileRenderDataBase data, int projectileCount, int renderIndex )
	{
		m_data = data as GDProjectileRenderDataParticle;
		m_renderIndex = renderIndex;
		m_particlesToRender = new List<GDProjectileRenderParticle>( projectileCount );
		m_vertices = new List<Vector3>( projectileCount * 6 );	// 6 per quad (2 tris)
		m_uv = new List<Vector2>( projectileCount * 6 );	// 6 per quad (2 tris)
		m_colors = new List<Color>( projectileCount * 6 );	// 6 per quad (2 tris)
		// FillInNonPositionalMeshData adds twelve indices per particle (two passes of six), which
		// is what this capacity reserves.
		m_triangles = new List<int>( projectileCount * 4 * 3 ); // 4 sides of 2 tris per muzzle
		
		m_mesh = new Mesh();
		m_meshContentsChanged = false;

		var go = new GameObject( "ProjectileRenderPool" );
		go.transform.SetParent( rootObject.transform, false );
		go.layer = s_layerMask;
		var filter = go.AddComponent< MeshFilter >();
		filter.sharedMesh = m_mesh;
		
		m_meshRenderer = go.AddComponent< MeshRenderer >();
		m_meshRenderer.sharedMaterial = m_data.Material;

		// Stays hidden until an Update finds at least one particle to draw.
		m_meshRenderer.enabled = false;

		var r = go.AddComponent< GDRenderComponent >();
		r.Renderable = this;
	}

	public override void OnDestroy()
	{
		Object.DestroyImmediate( m_mesh );
	}

	public override void Update( GDProjectilePool projectilePool )
	{		
		// Vertices are not cleared here because PrepareRender rebuilds them from scratch. UVs,
		// colours and indices are rebuilt below instead.
		m_triangles.Clear();
		m_uv.Clear();
		m_colors.Clear();
		m_triangleIndex = 0;
		m_particlesToRender.Clear();

		// The bounds here and the vertex data in PrepareRender both use this one snapshot, so they
		// share the same local space.
		m_nodeTransform.CopyFrom( m_meshRenderer.transform );
		var iter = projectilePool.GetEnumerator();
		Bounds totalBounds = new Bounds();
		bool haveBounds = false;

		while( iter.MoveNext() )
		{
			// The cast gives null when this pool's render slot holds another data type, so those
			// projectiles are skipped just like dead ones.
			GDProjectileRenderParticle data = iter.Current.Renders[m_renderIndex] as GDProjectileRenderParticle;

			if( data != null && data.State != EProjectileState.Dead )
			{			
				m_particlesToRender.Add( data );
				FillInNonPositionalMeshData( data );

				// we combine the total render bounds to increase performance.
				// although there are a lot of empty pixels left inside, this should help performance all the same
				// (assume the system will only render what's in the frustrum)
				Bounds remapped = new Bounds( m_nodeTransform.InverseTransformPoint( data.Positions[ 0 ] ), data.ActualUnclippedLength * Vector3.one );
				// The first box seeds the total, because encapsulating into a default Bounds would
				// also pull in the origin.
				if( !haveBounds )
				{
					totalBounds = remapped;
					haveBounds = true;
				}
				else
				{
					totalBounds.Encapsulate( remapped );
				}
			}
		}

		// With no particles, the bounds stay a zero-sized box at the origin and the renderer is
		// switched off.
		m_mesh.bounds = totalBounds;
		m_meshRenderer.enabled = m_particlesToRender.Count > 0;
		m_meshContentsChanged = true;
	}

	public void PrepareRender()
	{
		// Does nothing when no Update has run since the last upload, so two calls in a row upload
		// only once.
		if( m_meshContentsChanged )
		{
			m_mesh.Clear();
			m_vertices.Clear();

			for( int i = 0, count = m_particlesToRender.Count; i < count; i++ )
			{
				GDProjectileRenderParticle p = m_particlesToRender[i];
				p.UpdateVertexData( ref m_nodeTransform );
				m_vertices.AddRange( p.Vertices );
			}

			m_mesh.SetVertices( m_vertices );

			if( m_meshContentsChanged )
			{
				m_mesh.SetUVs( 0, m_uv );
				m_mesh.SetColors( m_colors );
				m_mesh.SetTriangles( m_triangles, 0 );
				m_meshContentsChanged = false;
			}
		}
	}

	/// <summary>
	/// Each particle takes six vertex slots. From base 0, the two passes add triangles
	/// (0,1,3),(0,3,2) and then (2,3,5),(2,5,4): two quads sharing the 2-3 edge. The final step
	/// leaves the next particle at base 6, so each particle's UV and colour lists need six entries
	/// in the same order as its vertices.
	/// </summary>
	private void FillInNonPositionalMeshData( GDProjectileRenderParticle particle )
	{
		m_uv.AddRange( particle.UV );
		m_colors.AddRange( particle.Colors );

		// make this be horizontally facing a plane
		for( int i = 0; i < 2; ++i )
		{		
			m_triangles.Add( m_triangleIndex	);
			m_triangles.Add( m_triangleIndex + 1	);
			m_triangles.Add( m_triangleIndex + 3	);
			
			m_triangles.Add( m_triangleIndex	);
			m_triangles.Add( m_triangleIndex + 3	);
			m_triangles.Add( m_triangleIndex + 2	);

			m_triangleIndex += 2;
		}

		m_triangleIndex += 2;
	}
}

}// namespace GameDesign
