/*
 * Plays a post-process screen effect on each selected object, using a delay and play speed from a
 * small serializable options struct. With no effect asset, the objects are still selected and
 * released, but nothing plays.
 */
using UnityEngine;

namespace GameDesign
{
    [System.Serializable]
    public struct PostProcessScreenEffectProperties
    {
        public float Delay;
        public float PlaySpeed;

        /// <summary>
        /// Gives no delay and play speed 1, and each read returns a new value that fields copy as
        /// their starting options.
        /// </summary>
        public static PostProcessScreenEffectProperties Default
        {
            get
            {
                PostProcessScreenEffectProperties properties;
                properties.Delay = 0.0f;
                properties.PlaySpeed = 1.0f;
                return properties;
            }
        }
    }

    /// <summary>
    /// Plays a camera post process picture effect
    /// </summary>
    public class GDActionPlayPostProcessScreenEffect : GDAction
    {
        [Tooltip("The object to play the FX on")]
        [SerializeField]
        protected GDObjectSelectorAny m_onObject;

        [SerializeField]
        protected Game.PostProcessScreenEffect m_postProcessScreenEffect;

        [SerializeField]
        protected PostProcessScreenEffectProperties m_postProcessScreenEffectOptions = PostProcessScreenEffectProperties.Default;

        public override void Execute(ref GDContext context)
        {
            var objects = context.SelectObjects(m_onObject);

            if (m_postProcessScreenEffect != null)
            {
                for (int i = 0; i < objects.Count; ++i)
                {
                    // Only delay and speed are passed; unlike the motion effects, there is no
                    // amplitude.
                    objects[i].PlayPostProcessScreenEffect(m_postProcessScreenEffect, m_postProcessScreenEffectOptions.Delay, m_postProcessScreenEffectOptions.PlaySpeed, ref context);
                }
            }

            context.ReleaseSelectedObjects(objects);
        }
    }
}
