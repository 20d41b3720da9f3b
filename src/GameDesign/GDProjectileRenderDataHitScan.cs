/*
 * Holds the designer-set look of a hit-scan beam: material, lifetime, width, sprite-sheet frames,
 * and curves for frame, width and colour over the beam's life. It also builds the per-shot
 * GDProjectileRenderHitScan and the shared GDProjectileRenderPoolHitScan that read these settings.
 * The pool takes the material for its single mesh renderer. Each per-shot render reads the
 * lifetime, width, frame layout and curves, and calls CalculateFrameUVs to turn a frame index into
 * texture coordinates.
 */
using Engine;
using System;
using UnityEngine;

namespace GameDesign
{
    [Serializable]
    public class GDProjectileRenderDataHitScan : GDProjectileRenderDataBase
    {
        [SerializeField]
        private Material m_material;

        [SerializeField]
        private GDRandomFloat m_lifeTime = new GDRandomFloat(0.5f, 0.5f);
        [SerializeField]
        private float m_width = 1.0f;
        [SerializeField]
        private GDVector2 m_animationFrames = new GDVector2(1, 1);
        [SerializeField]
        private bool m_flipFramesHorizontally;
        [SerializeField]
        private bool m_randomizeStartFrame;
        [SerializeField]
        private bool m_useYFramesAsSeparateAnims;
        [SerializeField]
        private AnimationCurve m_framesOverLifetime = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, 1.0f);
        [SerializeField]
        private AnimationCurve m_widthOverLifetime = AnimationCurve.Linear(0.0f, 1.0f, 1.0f, 1.0f);

        [SerializeField]
        private Gradient m_colorOverLifetime = new Gradient();

        public Material Material { get { return m_material; } }

        /// <summary>
        /// Returns m_lifeTime.GetValue() on each read; GDProjectileRenderHitScan.Start reads it
        /// once per shot and keeps that value.
        /// </summary>
        public float LifeTime { get { return m_lifeTime.GetValue(); } }

        public float Width { get { return m_width; } }

        public GDVector2 AnimationFrames { get { return m_animationFrames; } }

        public bool RandomizeStartFrame { get { return m_randomizeStartFrame; } }

        public bool UseYFramesAsSeparateAnims { get { return m_useYFramesAsSeparateAnims; } }

        public AnimationCurve FramesOverLifetime { get { return m_framesOverLifetime; } }

        public AnimationCurve WidthOverLifetime { get { return m_widthOverLifetime; } }

        public Gradient ColorOverLifetime { get { return m_colorOverLifetime; } }

        public override GDProjectileRender CreateProjectileRender(GDProjectileGameplayData gameplayData)
        {
            return new GDProjectileRenderHitScan(gameplayData, this);
        }

        public override GDProjectileRenderPool CreateProjectileRenderPool(GameObject rootObject, int projectileCount, int renderIndex)
        {
            return new GDProjectileRenderPoolHitScan(rootObject, this, projectileCount, renderIndex);
        }

        /// <summary>
        /// Frames are numbered row by row from the top row of the sheet, while v grows upward,
        /// hence the Y - 1 flip. Example with 4x2 frames and frame 5: y = 2 - 1 - 1 = 0 and x = 1,
        /// so uvMin = (0.25, 0) and uvMax = (0.5, 0.5). Callers in this code keep frame below X *
        /// Y; a larger frame would give a negative row.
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
            
            // Only the u bounds are swapped, so uvMin.x ends up greater than uvMax.x and the frame
            // is read right to left.
            if (m_flipFramesHorizontally)
            {
                float tmp = uvMin.x;
                uvMin.x = uvMax.x;
                uvMax.x = tmp;
            }
        }
    }
}
