/*
 * Draws the laser beam as a camera-facing ribbon of SegmentsCount + 1 nodes, with two vertices per
 * node, in a mesh this object creates and owns. Update runs only while the laser is active and has
 * positive length. It samples points along the beam into the renderer's local space, sets each
 * node's width, sprite-sheet UVs and color, and advances the scroll, pulse and frame timers.
 * PrepareRender, called while a camera renders, spreads each node into a vertex pair across the
 * view direction. The triangle indices are fixed at construction, and only vertices, UVs, colors
 * and bounds are rewritten afterwards.
 */
using UnityEngine;

namespace GameDesign
{
	public class GDLaserBillboardedPlane
	{
		private struct Node
		{
			public Vector3 Position;
			public float Width;
		}

		private GDLaserBillboardedPlaneData m_data;

		private bool m_isEnabled;
		private float m_frameAnimationTimer;
		private float m_pulseTimer;
		private float m_scrollingDistance;

		private int m_frame;
		/// <summary>
		/// Written by Update and read by PrepareRender; positions are in the renderer's local
		/// space.
		/// </summary>
		private Node[] m_nodes;
		private Vector3[] m_vertices;
		private Vector2[] m_uv;
		private Color[] m_colors;
		private int[] m_indices;

		private Mesh m_mesh;
		private MeshRenderer m_meshRenderer;
		private MeshFilter m_meshFilter;

		public GDLaserBillboardedPlane( GameObject gameObject, GDLaserGameplayData gameplayData, GDLaserRenderData renderData,
									    GDLaserBillboardedPlaneData data )
		{
			m_data = data;


			// SegmentsCount must be at least 1: node spacing divides by the node count minus one,
			// and PrepareRender reads m_nodes[1].
			int nodesCount = data.SegmentsCount + 1;
			m_nodes = new Node[data.SegmentsCount + 1];
			m_vertices = new Vector3[nodesCount * 2];
			m_uv = new Vector2[nodesCount * 2];
			m_colors = new Color[nodesCount * 2];
			m_indices = new int[data.SegmentsCount * 6];

			for ( int i = 0, iMax = data.SegmentsCount; i < iMax; i++ )
			{
				int i6 = 6 * i;
				int i2 = 2 * i;
				// Segment i joins vertex pairs i and i+1 with triangles (2i, 2i+1, 2i+2) and
				// (2i+2, 2i+1, 2i+3). Segment 1 gives 2,3,4,4,3,5.
				m_indices[i6] = i2;
				m_indices[i6 + 1] = i2 + 1;
				m_indices[i6 + 2] = i2 + 2;
				m_indices[i6 + 3] = i2 + 2;
				m_indices[i6 + 4] = i2 + 1;
				m_indices[i6 + 5] = i2 + 3;
			}

			m_mesh = new Mesh();
			m_mesh.vertices = m_vertices;
			m_mesh.triangles = m_indices;

			m_meshRenderer = gameObject.AddComponent<MeshRenderer>();
			m_meshRenderer.sharedMaterial = m_data.Material;
			m_meshRenderer.enabled = false;

			m_meshFilter = gameObject.AddComponent<MeshFilter>();
			m_meshFilter.sharedMesh = m_mesh;
		}

		public void OnDestroy()
		{
			Object.DestroyImmediate( m_mesh );
		}

		public void Update( GDLaserLogic laserLogic, GDLaserFX laserFX )
		{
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

			// Requiring positive length keeps the divisions by beamLength below away from zero.
			if ( m_isEnabled && laserLogic.Length > 0.0f )
			{
				float dt = Time.deltaTime;

				float normalizedPulseTimer = m_pulseTimer / m_data.PulseDuration;
				float normalizedFrameAnimationTimer = m_frameAnimationTimer / m_data.FrameAnimationDuration;
				float currentPower = laserFX.CurrentPowerValue;

				int framesCount = m_data.AnimationFrames.X * m_data.AnimationFrames.Y;
				m_frame = (int)(normalizedFrameAnimationTimer * (float)( framesCount ));
				// The timer resets only once it passes the duration, so it can equal the duration
				// exactly. With a 2x2 sheet, a normalized time of 1 gives frame 4, and the modulo
				// wraps it to 0.
				m_frame = m_frame % framesCount;

				Vector2 uvMin, uvMax;
				m_data.CalculateFrameUVs( m_frame, out uvMin, out uvMax );

				float beamLength = laserLogic.Length;
				for ( int i = 0, iMax = m_nodes.Length; i < iMax; i++ )
				{
					// Nodes are spread evenly from 0 to the full length. With 10 segments and
					// length 20, node 3 sits at 6, normalized 0.3.
					float nodeDistance = i * beamLength / (float)( iMax - 1 );
					float nodeNormalizedDistance = nodeDistance / beamLength;

					Node node;
					// Mesh vertices are local to the renderer, so beam points are converted out of
					// world space.
					node.Position = m_meshRenderer.transform.InverseTransformPoint( laserLogic.GetPosition( nodeDistance ) );
					node.Width = m_data.Width
						* m_data.WidthOverLength.Evaluate( nodeNormalizedDistance )
						* m_data.WidthOverPower.Evaluate( currentPower )
						* m_data.PulseWidth.Evaluate( normalizedPulseTimer );


					float localScrollingDistance;
					if ( m_data.TileLength > 0.0f )
					{
						// A positive TileLength repeats the frame once per TileLength of beam.
						// Otherwise the whole beam spans one frame width. Subtracting the scroll
						// distance moves the pattern along the beam.
						localScrollingDistance = ( nodeDistance - m_scrollingDistance ) / m_data.TileLength;
					}
					else
					{
						localScrollingDistance = ( nodeDistance - m_scrollingDistance ) / beamLength;
					}
					Vector2 uvWrapped, uvDefault;
					// The unclamped lerp lets u run past the frame's edges, growing steadily along
					// the beam.
					uvWrapped.x = Mathf.LerpUnclamped( uvMin.x, uvMax.x, localScrollingDistance );
					uvWrapped.y = uvMax.y;

					uvDefault.x = uvWrapped.x;
					uvDefault.y = uvMin.y;
					// Even vertices take the frame's top edge and odd vertices its bottom edge.
					// Both take the same u.
					m_uv[2 * i] = uvWrapped;
					m_uv[2 * i + 1] = uvDefault;

					// The length gradient is tinted by the power gradient, and the pulse curve
					// then scales only the alpha. Both vertices of a node share one color.
					Color color = m_data.ColorOverLength.Evaluate( nodeNormalizedDistance ) * m_data.ColorOverPower.Evaluate( currentPower );
					color.a *= m_data.PulseAlpha.Evaluate( normalizedPulseTimer );
					m_colors[2 * i] = color;
					m_colors[2 * i + 1] = color;

					m_nodes[i] = node;
				}


				float scrollingOffsetDelta = m_data.ScrollingSpeed * m_data.ScrollingSpeedOverPower.Evaluate( currentPower );
				// The timers advance after the node data is built, so this frame uses their
				// previous values.
				m_scrollingDistance += scrollingOffsetDelta * dt;
				if ( m_data.TileLength > 0.0f && m_scrollingDistance > m_data.TileLength )
				{
					// Only one tile is subtracted once the scroll passes a tile, keeping the
					// offset small without a visible jump.
					m_scrollingDistance -= m_data.TileLength;
				}

				m_pulseTimer += dt;
				if ( m_pulseTimer > m_data.PulseDuration )
				{
					// The pulse restarts at zero rather than carrying the overshoot.
					m_pulseTimer = 0.0f;
				}

				m_frameAnimationTimer += dt;
				if ( m_frameAnimationTimer > m_data.FrameAnimationDuration )
				{
					m_frameAnimationTimer = 0.0f;
				}

				m_mesh.uv = m_uv;
				m_mesh.colors = m_colors;


				if ( m_nodes.Length > 0 )
				{
					// The bounds cover only the first and last node positions.
					Bounds bounds = new Bounds( m_nodes[0].Position, Vector3.zero );
					bounds.Encapsulate( m_nodes[m_nodes.Length - 1].Position );
					m_mesh.bounds = bounds;
				}
			}
		}

		public void PrepareRender()
		{
			if ( m_isEnabled )
			{
				// Camera.current is set only while a camera renders, so this must be called from a
				// render callback.
				Camera currentCamera = Camera.current;
				Vector3 localCameraPosition = m_meshRenderer.transform.InverseTransformPoint( currentCamera.transform.position );
				// p0 starts one segment length behind node 0, extending the line through the first
				// two nodes.
				Vector3 p0 = 2.0f * m_nodes[0].Position - m_nodes[1].Position;
				Vector3 p1 = p0;
				for ( int i = 0, iMax = m_nodes.Length; i < iMax; i++ )
				{
					Node node = m_nodes[i];
					Vector3 p2;
					if ( i < iMax - 1 )
					{
						p2 = m_nodes[i + 1].Position;
					}
					else
					{
						// The last node has no successor, so its tangent falls back to a one-sided
						// difference.
						p2 = p1;
					}


					Vector3 directionA = ( p2 - p0 );
					Vector3 directionB = ( p1 - localCameraPosition );
					// The cross of the beam tangent and the camera-to-node direction is
					// perpendicular to both, so it spreads the ribbon sideways to the viewer. If
					// the two are parallel, Normalize yields zero and that node's width collapses.
					Vector3 nodeDirection = Vector3.Normalize( Vector3.Cross( directionA, directionB ) );
					// Width 2 puts the two vertices 1 unit on either side of the node.
					float halfWidth = node.Width / 2.0f;
					m_vertices[i * 2] = node.Position + nodeDirection * halfWidth;
					m_vertices[i * 2 + 1] = node.Position - nodeDirection * halfWidth;


					p0 = p1;
					p1 = p2;
				}

				m_mesh.vertices = m_vertices;
			}
		}

		private void EnableInternal()
		{
			m_isEnabled = true;
			m_meshRenderer.enabled = true;
		}

		private void DisableInternal()
		{
			m_isEnabled = false;
			m_meshRenderer.enabled = false;
		}
	}
}
