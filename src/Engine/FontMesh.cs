using System.Collections.Generic;
using UnityEngine;

namespace Engine
{
    /// <summary>
    /// Strings recorded between Begin and End as textured quads of the engine's built-in font,
    /// drawn by Render. Text is laid out left to right from each string's position, one unit of
    /// height being c_unitsPerPixel times the font's pixel size.
    /// </summary>
    public class FontMesh
    {
        /// <summary>
        /// The characters the font texture holds; others are skipped.
        /// </summary>
        public const string ValidCharacters = " !\"#$%&'()*+,-./0123456789:;<=>?@ABCDEFGHIJKLMNOPQRSTUVWXYZ[\\]^_`abcdefghijklmnopqrstuvwxyz{|}~";

        private const int c_fontSize = 16;
        private const float c_unitsPerPixel = 0.02f / c_fontSize;

        private static Font s_font = null;

        private Mesh m_mesh = new Mesh();
        private List<Vector3> m_vertices = new List<Vector3>();
        private List<Vector2> m_uvs = new List<Vector2>();
        private List<Color> m_colours = new List<Color>();
        private List<int> m_triangles = new List<int>();

        public FontMesh()
        {
            RefreshTexture();
        }

        private static Font GetFont()
        {
            if (s_font == null)
            {
                s_font = Resources.GetBuiltinResource<Font>("Arial.ttf");
            }
            return s_font;
        }

        /// <summary>
        /// Puts every valid character into the font's texture, which the engine may have rebuilt
        /// since, so the glyph coordinates read by AddString hold.
        /// </summary>
        public void RefreshTexture()
        {
            Font font = GetFont();
            if (font != null)
            {
                font.RequestCharactersInTexture(ValidCharacters, c_fontSize);
            }
        }

        public void Begin()
        {
            m_vertices.Clear();
            m_uvs.Clear();
            m_colours.Clear();
            m_triangles.Clear();
        }

        /// <summary>
        /// Lays the string out on the XY plane with its baseline starting at pos.
        /// </summary>
        public void AddString(Vector3 pos, Color32 colour, string text)
        {
            Font font = GetFont();
            if (font == null || text == null)
            {
                return;
            }

            float x = pos.x;
            for (int i = 0; i < text.Length; ++i)
            {
                CharacterInfo info;
                if (!font.GetCharacterInfo(text[i], out info, c_fontSize))
                {
                    continue;
                }

                float left = x;
                float right = x + (info.glyphWidth * c_unitsPerPixel);
                float bottom = pos.y;
                float top = pos.y + (info.glyphHeight * c_unitsPerPixel);

                int first = m_vertices.Count;
                m_vertices.Add(new Vector3(left, bottom, pos.z));
                m_vertices.Add(new Vector3(left, top, pos.z));
                m_vertices.Add(new Vector3(right, top, pos.z));
                m_vertices.Add(new Vector3(right, bottom, pos.z));

                m_uvs.Add(info.uvBottomLeft);
                m_uvs.Add(info.uvTopLeft);
                m_uvs.Add(info.uvTopRight);
                m_uvs.Add(info.uvBottomRight);

                for (int j = 0; j < 4; ++j)
                {
                    m_colours.Add(colour);
                }

                m_triangles.Add(first);
                m_triangles.Add(first + 1);
                m_triangles.Add(first + 2);
                m_triangles.Add(first);
                m_triangles.Add(first + 2);
                m_triangles.Add(first + 3);

                x += info.advance * c_unitsPerPixel;
            }
        }

        /// <summary>
        /// Builds the mesh from the recorded strings.
        /// </summary>
        public void End()
        {
            m_mesh.Clear();
            m_mesh.SetVertices(m_vertices);
            m_mesh.SetUVs(0, m_uvs);
            m_mesh.SetColors(m_colours);
            m_mesh.SetTriangles(m_triangles, 0);
        }

        /// <summary>
        /// Draws the text now, transformed by matrix, with the font's material.
        /// </summary>
        public void Render(Matrix4x4 matrix)
        {
            Font font = GetFont();
            if (font == null || font.material == null || m_vertices.Count == 0)
            {
                return;
            }

            font.material.SetPass(0);
            UnityEngine.Graphics.DrawMeshNow(m_mesh, matrix);
        }
    }
}
