/*
 * Holds a fixed pool of laser beam particles and draws every live one as a quad in one shared mesh
 * on the given GameObject. Update follows the laser's active state, emits on a timer, advances the
 * particles and releases finished ones. It then rebuilds the UVs, colors, triangle indices and
 * bounds. PrepareRender fills the vertices and uploads everything to the mesh. Update must run
 * before PrepareRender in a frame, so that the vertex count matches the UV, color and index data.
 * The pool creates the mesh and destroys it in OnDestroy.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GameDesign
{
	public class GDLaserBeamParticlePool : GDObjectPool<GDLaserBeamParticle>
	{
		private GDLaserBeamParticleData m_data;
		private List<Vector3> m_vertices;
		private List<Vector2> m_uv;
		private List<Color> m_colors;
		private List<int> m_indices;
		private int m_currentIndex;

		private Mesh m_mesh;
		private MeshRenderer m_meshRenderer;

		private bool m_isEnabled;
		private float m_emitTimer;

		private List<GDLaserBeamParticle> m_particlesToRemove;

		public GDLaserBeamParticlePool( GameObject gameObject, GDLaserGameplayData gameplayData, GDLaserRenderData renderData, GDLaserBeamParticleData data )
			: base( data.MaxParticleCount )
		{
			m_data = data;
			m_particlesToRemove = new List<GDLaserBeamParticle>( data.MaxParticleCount );
			// Capacities cover the worst case of every particle alive: 4 vertices and 6 indices
			// per quad. A MaxParticleCount of 10 gives 40 and 60.
			m_vertices = new List<Vector3>( data.MaxParticleCount * 4 );
			m_uv = new List<Vector2>( data.MaxParticleCount * 4 );
			m_colors = new List<Color>( data.MaxParticleCount * 4 );
			m_indices = new List<int>( data.MaxParticleCount * 6 );

			m_mesh = new Mesh();
			for ( int i = 0, iMax = data.MaxParticleCount; i < iMax; i++ )
			{
				Add( new GDLaserBeamParticle( gameObject, gameplayData, renderData, data ) );
			}
			MeshFilter mf = gameObject.AddComponent<MeshFilter>();
			mf.sharedMesh = m_mesh;

			m_meshRenderer = gameObject.AddComponent<MeshRenderer>();
			m_meshRenderer.sharedMaterial = m_data.Material;
			// Hidden until Update first sees the laser become active.
			m_meshRenderer.enabled = false;


		}

		public void OnDestroy()
		{
			Object.DestroyImmediate( m_mesh );
		}

		public void Update( GDLaserLogic laserLogic, GDLaserFX laserFX )
		{
			// Enable and disable run only on a change of state, not every frame.
			if ( laserLogic.IsActive != m_isEnabled )
			{
				if ( laserLogic.IsActive )
				{
					EnableInternal();
				}
				else
				{
					DisableInternal();
				}
			}

			if ( m_isEnabled )
			{
				if ( m_emitTimer <= 0.0f )
				{
					// If emission is blocked for lack of a target, the timer stays at or below
					// zero, so a particle is emitted on the first frame a target appears.
					if ( !m_data.OnlyEmitWhenHasTarget || laserLogic.Target != null )
					{
						EmitParticle( laserLogic, laserFX );
						// The next emission waits one period. A frequency of 4 gives 0.25 seconds.
						m_emitTimer = 1.0f / m_data.EmissionFrequency;
					}
				}

				// Finished particles are collected first and released after the loop, so m_used is
				// not changed while its enumerator is live.
				HashSet<GDLaserBeamParticle>.Enumerator itr = m_used.GetEnumerator();
				m_particlesToRemove.Clear();
				while ( itr.MoveNext() )
				{
					itr.Current.Update( laserLogic, laserFX );
					if ( !itr.Current.IsEnabled )
					{
						m_particlesToRemove.Add( itr.Current );
					}
				}

				for ( int i = 0, iMax = m_particlesToRemove.Count; i < iMax; i++ )
				{
					ReleaseObject( m_particlesToRemove[i] );
				}

				// The timer is lowered after the emission check, so a timer reset to 0.25 becomes
				// 0.25 minus this frame's delta.
				m_emitTimer -= Time.deltaTime;

				UpdateMesh();
			}
		}

		public void PrepareRender()
		{
			if ( m_isEnabled )
			{
				// Clearing first drops the old triangles, so a smaller vertex list is never left
				// referenced by stale indices.
				m_mesh.Clear();

				m_vertices.Clear();
				HashSet<GDLaserBeamParticle>.Enumerator itr = m_used.GetEnumerator();
				while ( itr.MoveNext() )
				{
					GDLaserBeamParticle p = itr.Current;
					// The vertices are gathered only here, in the same set order that UpdateMesh
					// used for UVs and colors, so the quads line up.
					p.UpdateVertexData();
					m_vertices.AddRange( p.Vertices );
				}
				m_mesh.SetVertices( m_vertices );
				m_mesh.SetUVs( 0, m_uv );
				m_mesh.SetColors( m_colors );
				m_mesh.SetTriangles( m_indices, 0 );
			}
		}

		private void EnableInternal()
		{
			m_isEnabled = true;
			// A zero timer makes the first active frame emit at once.
			m_emitTimer = 0.0f;
			m_meshRenderer.enabled = true;
		}

		private void DisableInternal()
		{
			m_isEnabled = false;
			// All live particles return to the pool, so reactivating starts from an empty beam.
			ReleaseAllObjects();
			m_meshRenderer.enabled = false;
		}

		private void UpdateMesh()
		{
			m_uv.Clear();
			m_colors.Clear();
			m_indices.Clear();
			m_currentIndex = 0;

			// With no enabled particle, the bounds stay the default empty box at the origin.
			Bounds bounds = new Bounds();
			bool foundBounds = false;

			HashSet<GDLaserBeamParticle>.Enumerator itr = m_used.GetEnumerator();
			while ( itr.MoveNext() )
			{
				GDLaserBeamParticle particle = itr.Current;
				if ( particle.IsEnabled )
				{
					m_uv.AddRange( particle.UV );
					m_colors.AddRange( particle.Colors );

					// Two triangles per quad, (0,1,3) and (3,1,2), offset by 4 per particle. The
					// third particle uses 8,9,11,11,9,10.
					m_indices.Add( m_currentIndex );
					m_indices.Add( m_currentIndex + 1 );
					m_indices.Add( m_currentIndex + 3 );
					m_indices.Add( m_currentIndex + 3 );
					m_indices.Add( m_currentIndex + 1 );
					m_indices.Add( m_currentIndex + 2 );
					m_currentIndex += 4;


					// The first position seeds a zero-size box, which later positions expand.
					if ( !foundBounds )
					{
						bounds = new Bounds( particle.Position, Vector3.zero );
						foundBounds = true;
					}
					else
					{
						bounds.Encapsulate( particle.Position );
					}
				}
			}

			m_mesh.bounds = bounds;
		}

		private void EmitParticle( GDLaserLogic laserLogic, GDLaserFX laserFX )
		{
			// When nothing is returned, no particle starts, but the caller still resets the emit
			// timer.
			GDLaserBeamParticle particle = GetAvailableObject();
			if ( particle != null )
			{
				particle.Start( laserLogic, laserFX );
			}
		}
	}
}
