/*
 * Turns a Light on and off through its LightQuality wrapper while also activating or deactivating
 * the GameObject. IsPlaying reads the wrapper's enabled flag. Awake binds the wrapper to the Light
 * and OnDestroy shuts it down.
 */
namespace GameDesign
{
    using UnityEngine;
    using Engine.Graphics;

    [RequireComponent(typeof(Light))]
    public class GDLightFX : GDFX, ILightQualityOwner
    {
        protected Light m_light;
        [SerializeField]
        protected LightQuality m_lightQuality;

        public override bool IsPlaying
        {
            get { return m_lightQuality.LightEnabled; }
        }

        public Light Light
        {
            get { return m_light; }
        }

        public LightQuality GetLightQuality()
        {
            return m_lightQuality;
        }

        public override void Play()
        {
            // The object is activated before base.Play and the light is enabled last. Stop
            // reverses this order.
            gameObject.SetActive(true);
            base.Play();
            m_lightQuality.LightEnabled = true;
        }

        public override void Stop()
        {
            base.Stop();
            m_lightQuality.LightEnabled = false;
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Emitting a count just plays the light, and the count is ignored.
        /// </summary>
        public override void Emit(int count)
        {
            Play();
        }

        public override void Emit(ParticleSystem.EmitParams parameters, int count)
        {
            // do nothing
        }

        public override void Awake()
        {
            // exclude lights from effects layers
            gameObject.layer = GDConstants.DefaultLayer;
            m_light = GetComponent<Light>();
            m_lightQuality.Initialise(m_light);
            // Unless the FX plays on awake, the object stays hidden until Play.
            if (!PlayOnAwake)
            {
                gameObject.SetActive(false);
            }
            base.Awake();
        }

        public override void OnDestroy()
        {
            m_lightQuality.Shutdown();
            base.OnDestroy();
        }

        public override void ResetFX()
        {
            Stop();
            base.ResetFX();
        }
    }
}
