using System.Collections.Generic;
using UnityEngine;

namespace Engine.Graphics
{
    /// <summary>
    /// One ribbon of quads laid on the ground section by section, drawn by its own mesh object
    /// under the parent given. Sections near the head fade in over startFadeInDistance of trail;
    /// each section shows for the visible time it was started with, then fades out. A trail that
    /// ends smoothly keeps following but tapers out over endFadeOutDistance; one that ends at once
    /// fades as a whole and then returns to the pool (eNotInUse).
    /// </summary>
    public class Trail
    {
        public enum TrailStates
        {
            eNotInUse,
            eAddingSections,
            eAddingSectionsEnding,
            eFadingOut,
        }

        private struct Section
        {
            public Vector3 Position;
            public Vector3 Side;
            public float Distance;
            public float TimeAdded;
            public bool Visible;
        }

        private readonly int m_maxSections;
        private readonly float m_startFadeInDistance;
        private readonly float m_endFadeOutDistance;
        private readonly float m_disappearFadeOutDuration;
        private readonly float m_worldToUVScale;

        private TrailStates m_state = TrailStates.eNotInUse;
        private int m_uniqueID = -1;

        private List<Section> m_sections;
        private float m_time;
        private float m_duration;
        private float m_visibleTime;
        private float m_halfWidth;
        private float m_upOffset;
        private float m_headDistance;
        private bool m_tapering;
        private float m_endingStartDistance;
        private float m_fadeOutDuration;
        private float m_fadeOutTimer;

        private GameObject m_object;
        private MeshRenderer m_renderer;
        private Mesh m_mesh;

        private List<Vector3> m_vertices = new List<Vector3>();
        private List<Vector2> m_uvs = new List<Vector2>();
        private List<Color> m_colours = new List<Color>();
        private List<int> m_triangles = new List<int>();

        public Trail(int maxSections, float startFadeInDistance, float endFadeOutDistance, float disappearFadeOutDurationInSeconds, float worldToUVScale, Transform trailGameObjectParent)
        {
            m_maxSections = maxSections;
            m_startFadeInDistance = startFadeInDistance;
            m_endFadeOutDistance = endFadeOutDistance;
            m_disappearFadeOutDuration = disappearFadeOutDurationInSeconds;
            m_worldToUVScale = worldToUVScale;
            m_sections = new List<Section>(maxSections);

            m_object = new GameObject("Trail");
            m_object.transform.SetParent(trailGameObjectParent, false);
            m_object.AddComponent<MeshFilter>().mesh = m_mesh = new Mesh();
            m_renderer = m_object.AddComponent<MeshRenderer>();
            m_object.SetActive(false);
        }

        public TrailStates TrailState { get { return m_state; } }
        public int UniqueID { get { return m_uniqueID; } }

        /// <summary>
        /// Starts the trail at startPosition. It takes sections for durationInSeconds (0 or less:
        /// until ended), and each section shows for visibleTimeInSeconds (0 or less: until the
        /// trail fades).
        /// </summary>
        public void Init(int uniqueID, float durationInSeconds, float visibleTimeInSeconds, float widthInWorldUnits, Vector3 startPosition, Vector3 normal, Vector3 velocity, float upOffsetInWorldUnits, Material material)
        {
            m_uniqueID = uniqueID;
            m_state = TrailStates.eAddingSections;
            m_time = 0.0f;
            m_duration = durationInSeconds;
            m_visibleTime = visibleTimeInSeconds;
            m_halfWidth = widthInWorldUnits * 0.5f;
            m_upOffset = upOffsetInWorldUnits;
            m_headDistance = 0.0f;
            m_tapering = false;
            m_fadeOutTimer = 0.0f;
            m_sections.Clear();

            m_renderer.sharedMaterial = material;
            m_object.SetActive(true);

            AddSection(startPosition, normal, velocity, true);
        }

        /// <summary>
        /// Adds a section at pos, across the direction of travel. Ignored unless the trail takes
        /// sections; the oldest section goes when the trail is full.
        /// </summary>
        public void AddSection(Vector3 pos, Vector3 normal, Vector3 velocity, bool visible)
        {
            if (m_state != TrailStates.eAddingSections && m_state != TrailStates.eAddingSectionsEnding)
            {
                return;
            }

            Section section;
            section.Position = pos + (normal.normalized * m_upOffset);
            section.Side = Vector3.Cross(normal, velocity).normalized * m_halfWidth;
            if (m_sections.Count > 0)
            {
                m_headDistance += Vector3.Distance(m_sections[m_sections.Count - 1].Position, section.Position);
            }
            section.Distance = m_headDistance;
            section.TimeAdded = m_time;
            section.Visible = visible;

            if (m_sections.Count == m_maxSections)
            {
                m_sections.RemoveAt(0);
            }
            m_sections.Add(section);

            // A smoothly ending trail stops once it has tapered out completely.
            if (m_state == TrailStates.eAddingSectionsEnding && (m_headDistance - m_endingStartDistance) >= m_endFadeOutDistance)
            {
                StartFadeOut(m_disappearFadeOutDuration);
            }
        }

        /// <summary>
        /// immediate: stops taking sections and fades the whole trail out over fadeOutDuration
        /// (below 0: the trail's disappear duration). Otherwise the trail keeps following and
        /// tapers out over its end fade distance.
        /// </summary>
        public void EndTrail(bool immediate, float fadeOutDuration)
        {
            if (m_state == TrailStates.eNotInUse || m_state == TrailStates.eFadingOut)
            {
                return;
            }

            if (immediate)
            {
                StartFadeOut((fadeOutDuration < 0.0f) ? m_disappearFadeOutDuration : fadeOutDuration);
            }
            else if (m_state == TrailStates.eAddingSections)
            {
                m_state = TrailStates.eAddingSectionsEnding;
                m_tapering = true;
                m_endingStartDistance = m_headDistance;
            }
        }

        public void Update()
        {
            if (m_state == TrailStates.eNotInUse)
            {
                return;
            }

            m_time += Time.deltaTime;

            if (m_state == TrailStates.eAddingSections && m_duration > 0.0f && m_time >= m_duration)
            {
                EndTrail(false, -1.0f);
            }

            if (m_state == TrailStates.eFadingOut)
            {
                m_fadeOutTimer += Time.deltaTime;
                if (m_fadeOutTimer >= m_fadeOutDuration)
                {
                    Release();
                    return;
                }
            }

            BuildMesh();
        }

        /// <summary>
        /// Destroys the trail's mesh object; the trail is not used again.
        /// </summary>
        public void Shutdown()
        {
            m_state = TrailStates.eNotInUse;
            m_sections.Clear();
            if (m_object != null)
            {
                Object.Destroy(m_object);
                m_object = null;
            }
        }

        private void StartFadeOut(float duration)
        {
            m_state = TrailStates.eFadingOut;
            m_fadeOutDuration = duration;
            m_fadeOutTimer = 0.0f;
        }

        private void Release()
        {
            m_state = TrailStates.eNotInUse;
            m_uniqueID = -1;
            m_sections.Clear();
            m_mesh.Clear();
            m_object.SetActive(false);
        }

        private float SectionAlpha(Section section)
        {
            if (!section.Visible)
            {
                return 0.0f;
            }

            float alpha = 1.0f;

            if (m_startFadeInDistance > 0.0f)
            {
                alpha *= Mathf.Clamp01((m_headDistance - section.Distance) / m_startFadeInDistance);
            }

            if (m_tapering && m_endFadeOutDistance > 0.0f)
            {
                alpha *= 1.0f - Mathf.Clamp01((section.Distance - m_endingStartDistance) / m_endFadeOutDistance);
            }

            if (m_visibleTime > 0.0f)
            {
                float age = m_time - section.TimeAdded;
                if (age > m_visibleTime)
                {
                    alpha *= (m_disappearFadeOutDuration > 0.0f) ? 1.0f - Mathf.Clamp01((age - m_visibleTime) / m_disappearFadeOutDuration) : 0.0f;
                }
            }

            if (m_state == TrailStates.eFadingOut)
            {
                alpha *= (m_fadeOutDuration > 0.0f) ? 1.0f - Mathf.Clamp01(m_fadeOutTimer / m_fadeOutDuration) : 0.0f;
            }

            return alpha;
        }

        /// <summary>
        /// Two vertices a section, a quad between each pair of sections.
        /// </summary>
        private void BuildMesh()
        {
            m_vertices.Clear();
            m_uvs.Clear();
            m_colours.Clear();
            m_triangles.Clear();

            for (int i = 0; i < m_sections.Count; ++i)
            {
                Section section = m_sections[i];
                float u = section.Distance * m_worldToUVScale;
                Color colour = new Color(1.0f, 1.0f, 1.0f, SectionAlpha(section));

                m_vertices.Add(section.Position - section.Side);
                m_vertices.Add(section.Position + section.Side);
                m_uvs.Add(new Vector2(u, 0.0f));
                m_uvs.Add(new Vector2(u, 1.0f));
                m_colours.Add(colour);
                m_colours.Add(colour);

                if (i > 0)
                {
                    int first = (i - 1) * 2;
                    m_triangles.Add(first);
                    m_triangles.Add(first + 1);
                    m_triangles.Add(first + 2);
                    m_triangles.Add(first + 1);
                    m_triangles.Add(first + 3);
                    m_triangles.Add(first + 2);
                }
            }

            m_mesh.Clear();
            m_mesh.SetVertices(m_vertices);
            m_mesh.SetUVs(0, m_uvs);
            m_mesh.SetColors(m_colours);
            m_mesh.SetTriangles(m_triangles, 0);
            m_mesh.RecalculateBounds();
        }
    }
}
