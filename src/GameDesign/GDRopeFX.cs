using Engine;
using UnityEngine;

namespace GameDesign
{
    /// <summary>
    /// A rope stretched between two ends, such as a grapple and what it holds: the FX's object is
    /// placed halfway, turned from the first end towards the second and scaled along its forward
    /// axis to their distance, so a rope model one unit long spans the gap.
    /// </summary>
    public class GDRopeFX : GDFX
    {
        private bool m_isPlaying;

        public override bool IsPlaying
        {
            get { return m_isPlaying; }
        }

        public override void Awake()
        {
            if (!PlayOnAwake)
            {
                gameObject.SetActive(false);
            }
            base.Awake();
        }

        public override void Play()
        {
            gameObject.SetActive(true);
            base.Play();
            m_isPlaying = true;
        }

        public override void Stop()
        {
            base.Stop();
            m_isPlaying = false;
            gameObject.SetActive(false);
        }

        public void SetEndpoints(GenericTransform endA, GenericTransform endB)
        {
            Vector3 span = endB.Position - endA.Position;
            float length = span.magnitude;

            Transform ropeTransform = transform;
            ropeTransform.position = endA.Position + span * 0.5f;
            if (length > 0.0f)
            {
                ropeTransform.rotation = Quaternion.LookRotation(span / length);
            }

            Vector3 scale = ropeTransform.localScale;
            scale.z = length;
            ropeTransform.localScale = scale;
        }
    }
}
