/*
 * Builds a vertical ribbon mesh along the sibling SplineComponent. It samples m_segmentCount + 1
 * local positions at equal distances and pairs each with a copy raised by m_height on local Y.
 * Consecutive pairs are joined into quads, and U runs along the length so the texture repeats
 * m_tileCount times. The mesh is built once in Awake, starting with the renderer disabled, and
 * RenderColour later rewrites every vertex colour.
 */
using UnityEngine;

namespace Engine
{
	[RequireComponent(typeof(SplineComponent)), RequireComponent(typeof(MeshRenderer)), RequireComponent(typeof(MeshFilter))]
	public class SplineRibbonRenderer : MonoBehaviour
	{
		//
		//  VARIABLES
		//
		
		//  Inspector Exposed
		[SerializeField, Tooltip("How many segments the spline will get split into (bigger number means more accurate)")]
		private int m_segmentCount = 5;
		
		[SerializeField, Tooltip("How many times the texture will get tiled across the surface of the ribbon")]
		private int m_tileCount = 5;
		
		[SerializeField, Tooltip("The material the will get applied to the mesh")]
		private Material m_material;
		
		[SerializeField, Tooltip("How many times the texture will get tiled across the surface of the ribbon")]
		private float m_height = 1f;
		
		private Mesh m_mesh;
		private MeshFilter m_meshFilter;
		private MeshRenderer m_meshRenderer;
		private SplineComponent m_splineComponent;
		
		private Vector3[] m_vertices;
		private Vector2[] m_uv;
		private Color[] m_colors;
		private int[] m_triangleIndices;
		
		//
		//  PROPERTIES
		//
		
		public bool RendererEnabled
		{
			get { return m_meshRenderer.enabled; }
			set { m_meshRenderer.enabled = value; }
		}
		
		public Color RenderColour
		{
			set
			{
				// This has an effect only once Awake has created the mesh and color array.
				if (m_mesh != null)
				{
					int colorCount = m_colors.Length;
					for (int i = 0; i < colorCount; i++)
						m_colors[i] = value;
					
					m_mesh.colors = m_colors;
				}
			}
		}
		
		//
		//  MONOBEHAVIOUR
		//
		
		void Awake()
		{
			m_meshFilter = gameObject.GetComponent<MeshFilter>();
			m_meshRenderer = gameObject.GetComponent<MeshRenderer>();
			m_splineComponent = gameObject.GetComponent<SplineComponent>();
			
			int vertexCount = (m_segmentCount + 1) * 2; // 2 vertices (top / bottom) per segment end point
			
			m_vertices = new Vector3[vertexCount];
			m_uv = new Vector2[vertexCount];
			m_colors = new Color[vertexCount];
			m_triangleIndices = new int[m_segmentCount * 6]; // 6 indices (2 triangles) per segment
			
			for (int i = 0; i < m_segmentCount; i++)
			{
				int triIndex = i * 6;
				int vertIndex = i * 2;
				
				// Square made of two triangles looks like
				// c __ a
				// d | / b
				m_triangleIndices[triIndex + 0] = vertIndex;
				// For i = 1 the quad uses vertices 2 to 5, giving triangles (2,3,4) and (4,3,5).
				// Even indices are top vertices and odd indices are bottom vertices.
				m_triangleIndices[triIndex + 1] = vertIndex + 1;
				m_triangleIndices[triIndex + 2] = vertIndex + 2;
				m_triangleIndices[triIndex + 3] = vertIndex + 2;
				m_triangleIndices[triIndex + 4] = vertIndex + 1;
				m_triangleIndices[triIndex + 5] = vertIndex + 3;
			}
			
			GenerateVertices();
			GenerateUVs();
			
			m_mesh = new Mesh();
			m_mesh.vertices = m_vertices;
			m_mesh.uv = m_uv;
			m_mesh.colors = m_colors;
			m_mesh.triangles = m_triangleIndices;
			m_mesh.RecalculateBounds();
			
			m_meshRenderer.sharedMaterial = m_material;
			// The ribbon stays hidden until RendererEnabled is set to true.
			m_meshRenderer.enabled = false;
			m_meshFilter.sharedMesh = m_mesh;
		}

		public void OnDestroy()
		{
			// The mesh is created by this component, so it is destroyed together with it.
			DestroyImmediate(m_mesh);
		}
		
		void GenerateVertices()
		{
			// Create a ribbon segment for each point along the spline
			float deltaL = m_splineComponent.GetLength() / m_segmentCount;
			// Example: with 5 segments and length 20 the samples fall at 0, 4, 8, 12, 16 and 20.
			// On a closed spline, 20 wraps to 0, so the last pair matches the first.
			int numVertices = m_vertices.Length / 2;
			for (int i = 0; i < numVertices; i++)
			{
				float length = i * deltaL;
				Vector3 point = m_splineComponent.GetLocalPosition(length);
				
				Vector3 pointTop = point + (Vector3.up * m_height);
				
				int index = i * 2;
				m_vertices[index + 0] = pointTop;
				m_vertices[index + 1] = point;
			}
		}
		
		void GenerateUVs()
		{
			// Example: 5 tiles over 5 segments gives a U step of 1, so U runs from 0 to 5.
			float deltaUV = (float)m_tileCount / (float)m_segmentCount;
			
			int numVertices = m_vertices.Length / 2;
			for (int i = 0; i < numVertices; i++)
			{
				float uvValue = deltaUV * i;
				Vector2 uvTop = new Vector2(uvValue, 1);
				Vector2 uvBottom = new Vector2(uvValue, 0);
				
				int index = i * 2;
				// Top vertices get V 1 and bottom vertices V 0, so the texture stands upright.
				m_uv[index + 0] = uvTop;
				m_uv[index + 1] = uvBottom;
			}
		}
	}
}
