using UnityEngine;
using UnityEngine.UI;

namespace Engine.UI
{
    /// <summary>
    /// Image registered with its owner page and scaled in alpha by the nearest UiAlphaScale above
    /// it, in the same way as UiText.
    /// </summary>
    public class UiImage : Image
    {
        protected UiPage m_ownerPage = null;

        protected GameObject m_cachedGameObject = null;

        /// <summary>
        /// The alpha the image was authored with; SetAlphaScale multiplies this, so repeated
        /// scaling does not compound.
        /// </summary>
        protected float m_baseAlpha = 1.0f;

        protected override void Awake()
        {
            base.Awake();

            m_cachedGameObject = gameObject;
            m_baseAlpha = color.a;
            m_ownerPage = GetComponentInParent<UiPage>();

            if (m_ownerPage != null)
            {
                m_ownerPage.RegisterImage(this);
            }

            UiAlphaScale.Attach(gameObject.transform, this);
        }

        protected override void OnDestroy()
        {
            if (m_ownerPage != null)
            {
                m_ownerPage.UnregisterImage(this);
                m_ownerPage = null;
            }
        }

        /// <summary>
        /// Base 1 and scale 0.5 give alpha 0.5. The colour is only written when alpha moves by more
        /// than Epsilon, so an unchanged scale does not dirty the graphic.
        /// </summary>
        public void SetAlphaScale(float scale)
        {
            float target = m_baseAlpha * scale;

            if (color.a > (target + Mathf.Epsilon) ||
                color.a < (target - Mathf.Epsilon))
            {
                Color col = color;
                col.a = target;
                color = col;
            }
        }

        virtual public void _SetActive(bool active)
        {
            // The object is cached here in case this runs before Awake.
            if (m_cachedGameObject == null)
            {
                m_cachedGameObject = gameObject;
            }

            if (m_cachedGameObject.activeSelf != active)
            {
                m_cachedGameObject.SetActive(active);
            }
        }
    }
}
