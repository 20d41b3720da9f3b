/*
 * A surface effect asset holding an audio switch and an optional texture that maps a surface
 * position to an audio parameter value.
 */
using UnityEngine;
using Engine;
using Engine.Audio;

namespace GameDesign
{
    [GameAsset(14, Category = "SurfaceFX", PrefixWithType = true, RemovePrefix = "GDSurfaceFX")]
    public class GDSurfaceFX : GDElement
    {
        [SerializeField] SoundSwitchId m_audioSoundSwitch;
        [SerializeField] Texture2D m_audioTexture;
        [SerializeField] GDRandomFloat m_audioTextureParameterValue  = new GDRandomFloat(0.0f, 1.0f);
        [SerializeField] Vector2 m_tilingScale = new Vector2(10.0f, 10.0f);
        [SerializeField] Vector3 m_offset = Vector3.zero;

        public SoundSwitchId AudioSoundSwitch { get { return m_audioSoundSwitch; } }
        public Vector2 TilingScale { get { return m_tilingScale; } }
        public Vector3 Offset { get { return m_offset; } }

        /// <summary>
        /// Converts position into referenceObject's local space, removes the x/z offset, samples
        /// the texture bilinearly at (z / TilingScale.x, x / TilingScale.y), and maps grayscale
        /// onto the Min–Max range; for example, Min 0.2, Max 1 and grayscale 0.5 give 0.6. Without
        /// a texture, defaultValue is returned.
        /// </summary>
        public float GetAudioTextureValue(GameObject referenceObject, Vector3 position, float defaultValue)
        {
            if (m_audioTexture != null)
            {
                Vector3 localPosition = referenceObject.transform.InverseTransformPoint(position);
                localPosition.x -= Offset.x;
                localPosition.z -= Offset.z;
                float min   = m_audioTextureParameterValue.Min;
                float range = m_audioTextureParameterValue.Max - min;

                Color c = m_audioTexture.GetPixelBilinear(localPosition.z/ TilingScale.x, localPosition.x/ TilingScale.y);
                return min + range * c.grayscale;
            }
            return defaultValue;
        }
    }
}
