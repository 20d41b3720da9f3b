using UnityEngine;

namespace Engine
{
    /// <summary>
    /// Holds a line mesh and a mesh with group recording operations.
    /// </summary>
    internal class DebugFrameRecording
    {
        /// <summary>
        /// Values index the mesh arrays; CoordinateSystem_Noof is the count and must stay last.
        /// </summary>
        public enum CoordinateSystem
        {
            WorldSpace = 0,
            ScreenSpace,
            CoordinateSystem_Noof
        }

        private LineMesh[] m_lineMesh = null;
        private FontMesh[] m_fontMesh = null;
        private readonly int NumCoordinateSystemTypes = (int)CoordinateSystem.CoordinateSystem_Noof;

        private MeshRecorder m_meshRecorder = null;
        private Material m_meshMaterial = null;

        public DebugFrameRecording()
        {
            m_lineMesh = new LineMesh[NumCoordinateSystemTypes];
            for (int i = 0; i < NumCoordinateSystemTypes; ++i)
                m_lineMesh[i] = new LineMesh();

            m_fontMesh = new FontMesh[NumCoordinateSystemTypes];
            for (int i = 0; i < NumCoordinateSystemTypes; ++i)
                m_fontMesh[i] = new FontMesh();

            const int kRenderQueue = 255;   // Don't depth buffer debug meshes.
            m_meshRecorder = new MeshRecorder(kRenderQueue);

            Shader shader = Shader.Find("Standard");

            m_meshMaterial = new Material(shader);
            // Together these match the Standard shader's alpha-blended setup. Keywords alone don't
            // change blend state, so the blend ints, ZWrite and queue must change with them.
            m_meshMaterial.SetOverrideTag("RenderType", "Transparent");
            m_meshMaterial.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
            m_meshMaterial.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            // No depth writes, so overlapping debug meshes don't hide each other.
            m_meshMaterial.SetInt("_ZWrite", 0);
            m_meshMaterial.DisableKeyword("_ALPHATEST_ON");
            m_meshMaterial.EnableKeyword("_ALPHABLEND_ON");
            m_meshMaterial.DisableKeyword("_ALPHAPREMULTIPLY_ON");
            // Queue 3000 is Unity's Transparent queue, drawn after opaque geometry.
            m_meshMaterial.renderQueue = 3000;

            m_meshMaterial.color = new Color(0.75f, 0.05f, 0.05f, 0.95f);
        }

        /// <summary>
        /// Starts recording meshes.
        /// </summary>
        public void BeginRecording()
        {
            for (int i = 0; i < NumCoordinateSystemTypes; ++i)
            {
                m_lineMesh[i].Begin();
                m_fontMesh[i].Begin();
            }

            m_meshRecorder.Begin();
        }

        /// <summary>
        /// Stops recording meshes.
        /// </summary>
        public void EndRecording()
        {
            for (int i = 0; i < NumCoordinateSystemTypes; ++i)
            {
                m_lineMesh[i].End();
                m_fontMesh[i].End();
            }

            m_meshRecorder.End();
        }

        public bool IsRecording()
        {
            // Checks one mesh only, relying on BeginRecording starting all of them together.
            return m_lineMesh[0].IsRecording();
        }

        public bool HasRecordedVerts()
        {
            for (int i = 0; i < NumCoordinateSystemTypes; ++i)
            {
                // Can't tell whether the line mesh has verts - only lines.
                // Two lines are required to get to two verts.
                if (m_lineMesh[i].GetNumVerts() > 1)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Renders this mesh at the next render interval.
        /// </summary>
        public void RenderMeshes()
        {
            m_meshRecorder.RenderAll(m_meshMaterial);
        }

        /// <summary>
        /// Renders the line mesh immediately.
        /// </summary>
        public void RenderImmediate(Material material)
        {
            // Camera.current is only set while a camera renders, so this must run from a render
            // callback.
            Camera camera = Camera.current;
            Transform cameraTransform = camera.transform;

            m_lineMesh[(int)CoordinateSystem.WorldSpace].Render(Matrix4x4.identity, material);
            m_fontMesh[(int)CoordinateSystem.WorldSpace].Render(Matrix4x4.identity);

            Vector3 pos = cameraTransform.position;
            // The plane sits just past the near clip plane so it isn't clipped away.
            pos += cameraTransform.forward * (0.0001f + camera.nearClipPlane);

            // Create matrix to draw screen space.
            float fScreenScale = camera.nearClipPlane / camera.projectionMatrix.m11;
            float xScale = fScreenScale;
            float zScale = fScreenScale;

            // X and Y share one scale so screen-space shapes keep their proportions; Z stays
            // unscaled.
            Matrix4x4 mat = Matrix4x4.TRS(pos, cameraTransform.rotation, new Vector3(xScale, zScale, 1.0f));

            m_lineMesh[(int)CoordinateSystem.ScreenSpace].Render(mat, material);
            m_fontMesh[(int)CoordinateSystem.ScreenSpace].Render(mat);
        }

        /// <summary>
        /// Records a line for rendering.
        /// </summary>
        public void RecordLine(Vector3 start, Vector3 end, Color32 colour, CoordinateSystem coordinateSystem)
        {
            // Only WorldSpace and ScreenSpace are valid; CoordinateSystem_Noof indexes past the
            // array.
            m_lineMesh[(int)coordinateSystem].AddLine(start, end, colour);
        }

        /// <summary>
        /// Records a string in the coordinate system specified.
        /// </summary>
        public void RecordString(Vector3 pos, string str, Color32 colour, CoordinateSystem coordinateSystem)
        {
            m_fontMesh[(int)coordinateSystem].AddString(pos, colour, str);
        }

        /// <summary>
        /// Records a mesh push, it will then play back next render.
        /// </summary>
        public void RecordMesh(Mesh mesh, GenericTransform transform, Material material)
        {
            m_meshRecorder.RecordMesh(mesh, transform, material);
        }
    }
}
