/*
 * Draws one projectile as a streak, up to the data's length, that trails it and bends at the
 * latest bounce point. When the projectile ends, the streak shrinks into its final point at the
 * projectile's final speed. Three points describe it: the head at the projectile, a middle point
 * (the bounce point, or equal to the head once the streak is full) and the tail. Update grows the
 * streak, evaluates the curves and calls UpdatePositions, which trims both segments to the allowed
 * length and refreshes UVs and colours. UpdateVertexData then places six camera-facing vertices in
 * the given transform's local space.
 */
using Engine;
using System;
using UnityEngine;

namespace GameDesign
{
    public class GDProjectileRenderParticle : GDProjectileRender
    {
        private GDProjectileRenderDataParticle m_data;
        /// <summary>
        /// Distance travelled so far, capped at the data's length; the drawn streak never exceeds
        /// it.
        /// </summary>
        private float m_actualUnclippedLength;
        /// <summary>
        /// Length cut from the streak since the projectile ended; the drawn length is
        /// m_actualUnclippedLength minus this.
        /// </summary>
        private float m_headClipping;
        private float m_initialWidth;
        private float m_width;
        private Color m_color;
        private int m_frame;
        /// <summary>
        /// Projectile speed when it stopped being Alive; the streak shrinks at this rate while
        /// Dying.
        /// </summary>
        private float m_finishSpeed;

        /// <summary>
        /// 0 is the head, 1 the middle point, 2 the tail.
        /// </summary>
        private Vector3[] m_positions;

        /// <summary>
        /// Two vertices per point, one on each side, in head, middle, tail order.
        /// </summary>
        private Vector3[] m_vertices;
        private Vector2[] m_uv;
        private Color[] m_colors;

        public GDProjectileRenderParticle(GDProjectileGameplayData gameplayData, GDProjectileRenderDataBase data) : base(gameplayData, data)
        {
            m_data = data as GDProjectileRenderDataParticle;
            m_positions = new Vector3[3];
            m_vertices = new Vector3[6];
            m_uv = new Vector2[6];
            m_colors = new Color[6];
        }

        public Vector3[] Vertices { get { return m_vertices; } }

        public Vector2[] UV { get { return m_uv; } }

        public Color[] Colors { get { return m_colors; } }

        public Vector3[] Positions { get { return m_positions; } }

        public float ActualUnclippedLength { get { return m_actualUnclippedLength; } }

        public override void OnDestroy()
        {
        }

        public override void Start(GDProjectileLogic projectileLogic)
        {
            m_state = EProjectileState.Alive;
            m_headClipping = 0.0f;
            m_actualUnclippedLength = 0.0f;
            m_width = m_data.Width;
            m_initialWidth = m_data.Width;

            if (m_data.RandomizeStartFrame)
            {
                int nbFrames = m_data.AnimationFrames.X * m_data.AnimationFrames.Y;
                m_frame = UnityEngine.Random.Range(0, nbFrames);
            }
            else
            {
                m_frame = 0;
            }

            // All three points start at the spawn position, so both segments start empty.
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
                    float length = m_data.Length;

                    // Measured from the previous head, so the streak grows by the distance moved
                    // this frame until it reaches full length.
                    Vector3 distanceToTravel = projectileLogic.Position - m_positions[0];
                    m_actualUnclippedLength = Mathf.Min(m_actualUnclippedLength + distanceToTravel.magnitude, length);

                    m_positions[0] = projectileLogic.Position;

                    float lifeTimeRatio = 1.0f - (projectileLogic.Lifetime / projectileLogic.InitialLifetime);
                    m_color = m_data.ColorOverLifetime.Evaluate(lifeTimeRatio);

                    float FramesRatio = m_data.FramesOverLifetime.Evaluate(lifeTimeRatio);
                    int nbFrames = m_data.AnimationFrames.X * m_data.AnimationFrames.Y;
                    // Cycles repeats the sheet: 4 frames, 2 cycles and a curve value of 0.6 give
                    // (int)4.8 = 4, which wraps to frame 0.
                    m_frame = (int)(FramesRatio * nbFrames * m_data.Cycles);
                    m_frame = m_frame % nbFrames;

                    float sizeRatio = m_data.SizeOverLifetime.Evaluate(lifeTimeRatio);
                    m_width = m_initialWidth * sizeRatio;

                    UpdatePositions();

                    if (projectileLogic.State != EProjectileState.Alive)
                    {
                        // If this speed is zero, the clipping never grows, and the streak stays
                        // Dying unless its length is already zero.
                        m_finishSpeed = projectileLogic.Velocity.magnitude;
                        m_state = EProjectileState.Dying;
                    }

                    break;
                case EProjectileState.Dying:
                    // Only the allowed length shrinks and the head stays put, so UpdatePositions
                    // pulls the tail in toward the head.
                    m_headClipping += m_finishSpeed * Time.deltaTime;
                    if (m_headClipping >= m_actualUnclippedLength)
                    {
                        m_state = EProjectileState.Dead;
                    }
                    else
                    {
                        UpdatePositions();
                    }

                    break;
                default:
                    break;
            }
        }

        public void UpdateVertexData(ref GenericTransform transform)
        {
            Vector3 cameraPos = transform.InverseTransformPoint(Camera.current.transform.position);

            Vector3 p0 = transform.InverseTransformPoint(m_positions[0]);
            Vector3 p1 = transform.InverseTransformPoint(m_positions[1]);
            Vector3 p2 = transform.InverseTransformPoint(m_positions[2]);

            // One side vector from the overall head-to-tail direction serves all three points, so
            // the strip keeps a single width direction even at a bend.
            Vector3 center = (p0 + p2) / 2.0f;
            Vector3 ToCamera = center - cameraPos;
            Vector3 normalForward = p2 - p0;
            Vector3 normalSide = Vector3.Normalize(Vector3.Cross(normalForward, ToCamera));

            float width = m_width / 2.0f;

            m_vertices[0] = p0 + width * normalSide;
            m_vertices[1] = p0 + width * -normalSide;
            m_vertices[2] = p1 + width * normalSide;
            m_vertices[3] = p1 + width * -normalSide;
            m_vertices[4] = p2 + width * normalSide;
            m_vertices[5] = p2 + width * -normalSide;
        }

        public override void OnProjectileBounced(GDProjectileLogic projectileLogic, Collider collider, Vector3 impactPosition, Vector3 hitNormal)
        {
            // The bend moves to the impact point while the old tail stays, so the streak runs from
            // head to impact to tail.
            m_positions[1] = impactPosition;
        }

        private void UpdateNonPositionalMeshData(float length1, float length2)
        {
            // Turns lengths into shares of the full streak length, then into the frame's u range.
            // Example: length 5, no clipping, and segments of 3 and 2 give 0, 0.6 and 1.0, so u
            // spans the whole frame from head to tail. Clipping shifts the start, which cuts away
            // the head end of the texture.
            float ratio = 1.0f / m_data.Length;
            float uvLength0 = m_headClipping * ratio;
            float uvLength1 = uvLength0 + length1 * ratio;
            float uvLength2 = uvLength1 + length2 * ratio;

            Vector2 uvMin;
            Vector2 uvMax;
            m_data.CalculateFrameUVs(m_frame, out uvMin, out uvMax);

            uvLength0 = Mathf.Lerp(uvMin.x, uvMax.x, uvLength0);
            uvLength1 = Mathf.Lerp(uvMin.x, uvMax.x, uvLength1);
            uvLength2 = Mathf.Lerp(uvMin.x, uvMax.x, uvLength2);

            m_uv[0] = new Vector2(uvLength0, uvMax.y);
            m_uv[1] = new Vector2(uvLength0, uvMin.y);
            m_uv[2] = new Vector2(uvLength1, uvMax.y);
            m_uv[3] = new Vector2(uvLength1, uvMin.y);
            m_uv[4] = new Vector2(uvLength2, uvMax.y);
            m_uv[5] = new Vector2(uvLength2, uvMin.y);

            m_colors[0] = m_color;
            m_colors[1] = m_color;
            m_colors[2] = m_color;
            m_colors[3] = m_color;
            m_colors[4] = m_color;
            m_colors[5] = m_color;
        }

        private void UpdatePositions()
        {
            // Length the streak may cover now. Example: 5 allowed, head 3 from the middle point,
            // middle point 4 from the tail. The first segment fits and leaves 2, so the tail moves
            // to 2 from the middle point and the segments are 3 and 2.
            float initialLength = m_actualUnclippedLength - m_headClipping;

            Vector3 forward = m_positions[0] - m_positions[1];
            float currentLength = forward.magnitude;
            float initialLength0 = 0.0f;

            // The head segment alone exceeds the allowance. It is cut at that length, the cut
            // point becomes the new tail, and the middle collapses onto the head. The segments are
            // reported as 0 and the allowance, and any older bend is dropped.
            if (currentLength > initialLength)
            {
                m_positions[1] = m_positions[0] - forward * (initialLength / currentLength);
                currentLength = initialLength;

                m_positions[2] = m_positions[1];
                m_positions[1] = m_positions[0];

                initialLength0 = currentLength;
                currentLength = 0.0f;
            }
            else
            {
                initialLength -= currentLength;

                forward = m_positions[1] - m_positions[2];
                initialLength0 = forward.magnitude;

                if (initialLength0 > initialLength)
                {
                    m_positions[2] = m_positions[1] - forward * (initialLength / initialLength0);
                    initialLength0 = initialLength;
                }
            }

            UpdateNonPositionalMeshData(currentLength, initialLength0);
        }
    }
}
