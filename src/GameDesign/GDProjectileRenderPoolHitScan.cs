/*
 * Draws every live hit-scan render found at one render slot of a projectile pool as quads in a
 * single shared mesh, on a child object of the given root. Update gathers the non-Dead renders in
 * order and appends their UVs, colours and two triangles each. PrepareRender then asks each
 * gathered render for camera-facing vertices in the same order and uploads them. UVs, colours and
 * triangles are uploaded only on the first PrepareRender after an Update, while vertices are
 * rebuilt on every call. A GDRenderComponent holds this pool as its IGDRenderable.
 */
using Engine;
using System.Collections.Generic;
using System;
using UnityEngine;

namespace GameDesign
{
    public class GDProjectileRenderPoolHitScan : GDProjectileRenderPool, IGDRenderable
    {
        private GDProjectileRenderDataHitScan m_data;

        private List<GDProjectileRenderHitScan> m_hitScansToRender;

        private List<Vector3> m_vertices;
        private List<Vector2> m_uv;
        private List<Color> m_colors;
        private List<int> m_triangles;

        private Mesh m_mesh;

        private int m_renderIndex;

        /// <summary>
        /// Static, so the layer is looked up once for all pools.
        /// </summary>
        private static readonly int s_layerMask = LayerMask.NameToLayer("TransparentFX");

        private int m_vertexIndex;

        private MeshRenderer m_meshRenderer;

        private bool m_meshContentsChanged;

        public GDProjectileRenderPoolHitScan(GameObject rootObject, GDProjectileRenderDataBase data, int projectileCount, int renderIndex)
        {
            m_data = data as GDProjectileRenderDataHitScan;
            m_renderIndex = renderIndex;

            m_hitScansToRender = new List<GDProjectileRenderHitScan>(projectileCount);

            m_vertices = new List<Vector3>(projectileCount * 4);
            m_uv = new List<Vector2>(projectileCount * 4);
            m_colors = new List<Color>(projectileCount * 4);
            // Room for four vertices and two triangles (six indices) per projectile.
            m_triangles = new List<int>(projectileCount * 2 * 3);
            m_mesh = new Mesh();
            m_meshContentsChanged = false;

            GameObject poolRenderer = new GameObject("ProjectileRenderPool");
            poolRenderer.transform.SetParent(rootObject.transform, false);
            poolRenderer.layer = s_layerMask;

            MeshFilter meshFilter = poolRenderer.AddComponent<MeshFilter>();
            meshFilter.sharedMesh = m_mesh;

            m_meshRenderer = poolRenderer.AddComponent<MeshRenderer>();
            m_meshRenderer.sharedMaterial = m_data.Material;
            // Starts hidden; Update turns it on only when there is something to draw.
            m_meshRenderer.enabled = false;

            GDRenderComponent renderComponent = poolRenderer.AddComponent<GDRenderComponent>();
            renderComponent.Renderable = this;
        }

        public override void OnDestroy()
        {
            UnityEngine.Object.DestroyImmediate(m_mesh);
        }

        public override void Update(GDProjectilePool projectilePool)
        {
            m_triangles.Clear();
            m_uv.Clear();
            m_colors.Clear();
            m_vertexIndex = 0;

            m_hitScansToRender.Clear();

            foreach (var projectile in projectilePool)
            {
                // Only projectiles whose render at this slot is a hit-scan render are drawn here.
                GDProjectileRenderHitScan hitScanRender = projectile.Renders[m_renderIndex] as GDProjectileRenderHitScan;
                if (hitScanRender != null && hitScanRender.State != EProjectileState.Dead)
                {
                    m_hitScansToRender.Add(hitScanRender);

                    FillInNonPositionalMeshData(hitScanRender);
                }
            }

            // Don't render mesh if absolutely nothing exists
            m_meshRenderer.enabled = m_hitScansToRender.Count > 0;

            m_meshContentsChanged = true;
        }

        public void PrepareRender()
        {
            if (m_meshContentsChanged)
            {
                // Clearing first drops the old triangles, so the new vertex list may differ in
                // count from the indices still on the mesh.
                m_mesh.Clear();
            }

            m_vertices.Clear();

            for (int i = 0, count = m_hitScansToRender.Count; i < count; i++)
            {
                GDProjectileRenderHitScan hitScanRender = m_hitScansToRender[i];
                // Vertices are rebuilt on each call because they face the current camera.
                hitScanRender.UpdateVertexData(m_meshRenderer.transform);

                // Appending in the same order Update used keeps vertex i matched with its UV,
                // colour and triangle indices.
                m_vertices.AddRange(hitScanRender.Vertices);
            }

            m_mesh.SetVertices(m_vertices);

            if (m_meshContentsChanged)
            {
                m_mesh.SetUVs(0, m_uv);
                m_mesh.SetColors(m_colors);
                m_mesh.SetTriangles(m_triangles, 0);

                m_meshContentsChanged = false;
            }

            // Bounds follow the vertices, which move on every call.
            m_mesh.RecalculateBounds();
        }

        private void FillInNonPositionalMeshData(GDProjectileRenderHitScan hitScan)
        {
            m_uv.AddRange(hitScan.UV);
            m_colors.AddRange(hitScan.Colors);

            // The vertex layout puts 0 and 1 at the start and 2 and 3 at the end, so triangles
            // (0,1,3) and (0,3,2) cover the quad.
            m_triangles.Add(m_vertexIndex + 0);
            m_triangles.Add(m_vertexIndex + 1);
            m_triangles.Add(m_vertexIndex + 3);
            m_triangles.Add(m_vertexIndex + 0);
            m_triangles.Add(m_vertexIndex + 3);
            m_triangles.Add(m_vertexIndex + 2);

            m_vertexIndex += 4;
        }
    }
}
