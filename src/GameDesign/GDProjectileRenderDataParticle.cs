/*
 * Holds the designer-set look of a projectile drawn as a textured streak that trails behind it.
 * The settings are material, maximum streak length and width, sprite-sheet frames and how often
 * they cycle over the life, plus curves for frame, size and colour. It builds the per-projectile
 * GDProjectileRenderParticle and a GDProjectileRenderPoolParticle. The per-projectile render reads
 * these settings and calls CalculateFrameUVs to get the frame's texture rectangle.
 */
using Engine;
using System;
using UnityEngine;

namespace GameDesign
{
    [Serializable]
    public class GDProjectileRenderDataParticle : GDProjectileRenderDataBase
    {
        [SerializeField]
        private Material m_material;

        /// <summary>
        /// World-space length the streak grows to; GDProjectileRenderParticle also divides by it to
        /// map streak length onto the frame's u range, so it must not be zero.
        /// </summary>
        [SerializeField]
        private float m_length = 5.0f;
        [SerializeField]
        private float m_width = 1.0f;
        [SerializeField]
        private GDVector2 m_animationFrames = new GDVector2(1, 1);
        [SerializeField]
        private bool m_flipFramesHorizontally;
        [SerializeField]
        private bool m_randomizeStartFrame;
        [SerializeField]
        private AnimationCurve m_framesOverLifetime = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, 1.0f);
        /// <summary>
        /// Number of passes through all frames over the projectile's life; the frame index wraps
        /// with a modulo, so 2 plays the sheet twice.
        /// </summary>
        [SerializeField]
        private int m_cycles = 1;
        [SerializeField]
        private AnimationCurve m_sizeOverLifetime = AnimationCurve.Linear(0.0f, 1.0f, 1.0f, 1.0f);

        [SerializeField]
        private Gradient m_colorOverLifetime = new Gradient();

        public Material Material { get { return m_material; } }

        public float Length { get { return m_length; } }

        public float Width { get { return m_width; } }

        public GDVector2 AnimationFrames { get { return m_animationFrames; } }

        public bool RandomizeStartFrame { get { return m_randomizeStartFrame; } }

        public AnimationCurve FramesOverLifetime { get { return m_framesOverLifetime; } }

        public int Cycles { get { return m_cycles; } }

        public AnimationCurve SizeOverLifetime { get { return m_sizeOverLifetime; } }

        public Gradient ColorOverLifetime { get { return m_colorOverLifetime; } }

        public override GDProjectileRender CreateProjectileRender(GDProjectileGameplayData gameplayData)
        {
            return new GDProjectileRenderParticle(gameplayData, this);
        }

        public override GDProjectileRenderPool CreateProjectileRenderPool(GameObject rootObject, int projectileCount, int renderIndex)
        {
            return new GDProjectileRenderPoolParticle(rootObject, this, projectileCount, renderIndex);
        }

        /// <summary>
        /// Same mapping as the hit-scan data: frames run row by row from the top row. With 2x2
        /// frames, frame 2 lands at y = 0, x = 0, giving uvMin = (0, 0) and uvMax = (0.5, 0.5).
        /// Flipping swaps only the u bounds.
        /// </summary>
        public void CalculateFrameUVs(int frame, out Vector2 uvMin, out Vector2 uvMax)
        {
            int y = m_animationFrames.Y - 1 - (frame / m_animationFrames.X);
            int x = frame % m_animationFrames.X;

            float uMax = 1.0f / m_animationFrames.X;
            float vMax = 1.0f / m_animationFrames.Y;

            uvMin.x = x * uMax;
            uvMin.y = y * vMax;

            uvMax = uvMin + new Vector2(uMax, vMax);

            if (m_flipFramesHorizontally)
            {
                float tmp = uvMin.x;
                uvMin.x = uvMax.x;
                uvMax.x = tmp;
            }
        }
    }
}
