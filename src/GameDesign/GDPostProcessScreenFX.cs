/*
 * Forwards Play and Stop of one post-processing screen effect to the owner object, together with
 * the delay and play speed from the serialized options. Nothing happens when there is no owner.
 * IsPlaying is always false, so callers cannot wait on this FX.
 */
namespace GameDesign
{
    using UnityEngine;
    using Game;

    /// <summary>
    /// Coordinated post-processing screen fx (see PostProcessManager)
    /// </summary>
    public class GDPostProcessScreenFX : GDFX
    {
        [SerializeField]
        protected PostProcessScreenEffect m_postProcessScreenEffect;

        //defines the options to use when playing screen post processing FX
        [SerializeField]
        protected PostProcessScreenEffectProperties m_postProcessScreenEffectOptions = PostProcessScreenEffectProperties.Default;

        public override bool IsPlaying
        {
            get { return false; }
        }

        public override void Play()
        {
            base.Play();

            if (m_ownerObject != null)
            {
                // The context is passed by ref, which needs a variable, so it is read into a local
                // first.
                GDContext ctx = m_ownerObject.Context;
                m_ownerObject.PlayPostProcessScreenEffect(m_postProcessScreenEffect, m_postProcessScreenEffectOptions.Delay, m_postProcessScreenEffectOptions.PlaySpeed, ref ctx);
            }
        }

        public override void Stop()
        {
            base.Stop();

            if (m_ownerObject != null)
            {
                GDContext ctx = m_ownerObject.Context;
                m_ownerObject.StopPostProcessScreenEffect(m_postProcessScreenEffect, ref ctx);
            }
        }
    }
}
