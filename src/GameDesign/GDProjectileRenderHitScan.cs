/*
 * Draws one hit-scan shot as a camera-facing quad stretched from where the shot started to where
 * the projectile logic now reports it, and keeps the quad for its own lifetime. Update moves the
 * state from Alive to Dying to Dead and evaluates the data's curves against the elapsed share of
 * that lifetime. It also refreshes the UV and colour arrays. GDProjectileRenderPoolHitScan copies
 * those arrays into its mesh and later calls UpdateVertexData to place the four corners. The
 * arrays are reused every frame and handed out by reference.
 */
using Engine;
using System;
using UnityEngine;

namespace GameDesign
{
    public class GDProjectileRenderHitScan : GDProjectileRender
    {
        private GDProjectileRenderDataHitScan m_data;
        private float m_initialLifeTime;
        private float m_lifeTime;
        private float m_initialWidth;
        private float m_width;
        private Color m_color;
        private int m_nbFrames;
        private int m_frame;
        /// <summary>
        /// Sheet row used as this shot's animation when rows are separate animations; 0 otherwise.
        /// </summary>
        private int m_animation;

        /// <summary>
        /// Index 0 is the start point fixed in Start, index 1 the latest projectile position.
        /// </summary>
        private Vector3[] m_positions;

        /// <summary>
        /// Four corners: 0 and 1 at the start point, 2 and 3 at the end point, on opposite sides.
        /// </summary>
        private Vector3[] m_vertices;
        private Vector2[] m_uv;
        private Color[] m_colors;

        public GDProjectileRenderHitScan(GDProjectileGameplayData gameplayData, GDProjectileRenderDataBase data) : base(gameplayData, data)
        {
            m_data = data as GDProjectileRenderDataHitScan;
            m_positions = new Vector3[2];
            m_vertices = new Vector3[4];
            m_uv = new Vector2[4];
            m_colors = new Color[4];
        }

        public Vector3[] Vertices { get { return m_vertices; } }

        public Vector2[] UV { get { return m_uv; } }

        public Color[] Colors { get { return m_colors; } }

        public override void OnDestroy()
        {
        }

        public override void Start(GDProjectileLogic projectileLogic)
        {
            m_state = EProjectileState.Alive;

            // The lifetime counts down from the first Alive update, not from the end of the shot,
            // so a long shot leaves less fading time once it ends.
            m_lifeTime = m_data.LifeTime;
            m_initialLifeTime = m_lifeTime;

            m_width = m_data.Width;
            m_initialWidth = m_width;

            // With separate animations, each row is its own loop of X frames and one row is picked
            // at random; otherwise all X * Y frames form one loop.
            if (m_data.UseYFramesAsSeparateAnims)
            {
                m_nbFrames = m_data.AnimationFrames.X;
                m_animation = UnityEngine.Random.Range(0, m_data.AnimationFrames.Y);
            }
            else
            {
                m_nbFrames = m_data.AnimationFrames.X * m_data.AnimationFrames.Y;
                m_animation = 0;
            }

            if (m_data.RandomizeStartFrame)
            {
                m_frame = UnityEngine.Random.Range(0, m_nbFrames);
            }
            else
            {
                m_frame = 0;
            }

            for (int i = 0, count = m_positions.Length; i < count; i++)
            {
                m_positions[i] = projectileLogic.Position;
            }
        }

        public override void Update(GDProjectileLogic projectileLogic)
        {
            switch (m_state)
            {
                case EProjectileState.Dead:
                    break;
                case EProjectileState.Alive:
                    m_positions[1] = projectileLogic.Position;

                    UpdateAnimationParameters();
                    UpdateNonPositionalMeshData();

                    // The state change is checked after this frame's mesh refresh, so the last
                    // Alive frame is still drawn in full.
                    if (projectileLogic.State != EProjectileState.Alive)
                    {
                        m_state = EProjectileState.Dying;
                    }

                    m_lifeTime -= Time.deltaTime;

                    break;
                case EProjectileState.Dying:
                    // Once the lifetime has run out, the shot goes Dead without another mesh
                    // refresh, and the pool stops gathering it.
                    if (m_lifeTime <= 0.0f)
                    {
                        m_state = EProjectileState.Dead;
                    }
                    else
                    {
                        UpdateAnimationParameters();
                        UpdateNonPositionalMeshData();
                    }

                    m_lifeTime -= Time.deltaTime;

                    break;
                default:
                    break;
            }
        }

        public void UpdateVertexData(Transform transform)
        {
            // Works in the pool renderer's local space, since the pool puts these vertices
            // straight into its mesh.
            Vector3 cameraPos = transform.InverseTransformPoint(Camera.current.transform.position);

            Vector3 p0 = transform.InverseTransformPoint(m_positions[0]);
            Vector3 p1 = transform.InverseTransformPoint(m_positions[1]);

            Vector3 center = (p0 + p1) / 2.0f;
            Vector3 ToCamera = center - cameraPos;
            Vector3 normalForward = p1 - p0;
            // The side vector is perpendicular to both the beam and the view ray to its midpoint,
            // so the quad faces the camera as it turns about the beam. If start and end coincide,
            // the cross product is zero and the quad has no width.
            Vector3 normalSide = Vector3.Normalize(Vector3.Cross(normalForward, ToCamera));

            float width = m_width / 2.0f;

            m_vertices[0] = p0 + width * normalSide;
            m_vertices[1] = p0 + width * -normalSide;
            m_vertices[2] = p1 + width * normalSide;
            m_vertices[3] = p1 + width * -normalSide;
        }

        private void UpdateAnimationParameters()
        {
            // Example: an initial 0.5 s with 0.2 s left gives 1 - 0.4 = 0.6.
            float lifeTimeRatio = 1.0f - (m_lifeTime / m_initialLifeTime);
            m_color = m_data.ColorOverLifetime.Evaluate(lifeTimeRatio);

            float framesRatio = m_data.FramesOverLifetime.Evaluate(lifeTimeRatio);
            // With 4 frames and a curve value of 0.6 this gives frame 2; a value of 1.0 gives 4,
            // which the next line clamps to 3.
            m_frame = (int)(framesRatio * m_nbFrames);
            m_frame = Math.Min(m_nbFrames - 1, m_frame); // Make sure we never go beyond the limit... frame 4 for an image with 4 frames = CRASH

            float widthRatio = m_data.WidthOverLifetime.Evaluate(lifeTimeRatio);
            m_width = m_initialWidth * widthRatio;
        }

        private void UpdateNonPositionalMeshData()
        {
            Vector2 uvMin;
            Vector2 uvMax;
            // Offsetting by whole rows picks the animation's row. With 4x3 frames, animation 2 and
            // frame 1, the index is 9, which CalculateFrameUVs places at row y = 0, column 1.
            m_data.CalculateFrameUVs(m_frame + (m_nbFrames * m_animation), out uvMin, out uvMax);

            // u runs from the start point (vertices 0 and 1) to the end point (2 and 3), and v
            // runs across the beam.
            m_uv[0] = new Vector2(uvMin.x, uvMax.y);
            m_uv[1] = new Vector2(uvMin.x, uvMin.y);
            m_uv[2] = new Vector2(uvMax.x, uvMax.y);
            m_uv[3] = new Vector2(uvMax.x, uvMin.y);

            m_colors[0] = m_color;
            m_colors[1] = m_color;
            m_colors[2] = m_color;
            m_colors[3] = m_color;
        }
    }
}
