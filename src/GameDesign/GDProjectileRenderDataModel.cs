/*
 * Holds the designer-set look of a projectile drawn as an instance of a model prefab: the prefab,
 * a height offset, a rotation mode, a rotation speed in degrees per second and a size curve over
 * the projectile's life. CreateProjectileRender gives each projectile its own
 * GDProjectileRenderModel, which instantiates the prefab and applies these settings.
 */
using Engine;
using System;
using UnityEngine;

namespace GameDesign
{
    [Serializable]
    public class GDProjectileRenderDataModel : GDProjectileRenderDataBase
    {
        /// <summary>
        /// Start, Update and OnProjectileBounced in GDProjectileRenderModel branch on these values.
        /// RotateAroundY has no branch of its own: it gets the random-yaw, vertical-axis setup in
        /// Start and the axis spin in Update.
        /// </summary>
        public enum ERotationMode
        {
            AlignToVelocity = 0,
            AlignHorizontallyToVelocity,
            RotateRandomly,
            RotateIntoRoll,
            RotateRandomBounce,
            RotateAroundY,
        }

        [SerializeField]
        private GameObject m_modelPrefab;

        [SerializeField]
        private float m_heightOffset;

        [SerializeField]
        private ERotationMode m_rotationMode = ERotationMode.RotateRandomly;

        [Tooltip("In degrees/s")]
        [SerializeField]
        private GDRandomFloat m_rotationSpeed = new GDRandomFloat(0.0f, 360.0f);

        [SerializeField]
        private AnimationCurve m_sizeOverLifetime = AnimationCurve.Linear(0.0f, 1.0f, 1.0f, 1.0f);

        public GameObject ModelPrefab { get { return m_modelPrefab; } }

        public ERotationMode RotationMode { get { return m_rotationMode; } }

        public float RotationSpeed { get { return m_rotationSpeed.GetValue(); } }

        public AnimationCurve SizeOverLifetime { get { return m_sizeOverLifetime; } }

        public float HeightOffset { get { return m_heightOffset; } }

        public override GDProjectileRender CreateProjectileRender(GDProjectileGameplayData gameplayData)
        {
            return new GDProjectileRenderModel(gameplayData, this);
        }
    }
}
