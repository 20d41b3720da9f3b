/*
 * The base class for UI components. Awake caches the GameObject and registers with the nearest
 * UiPage found on this object or an ancestor, and OnDestroy unregisters. The underscore-prefixed
 * virtuals are empty hooks for subclasses. _SetActive toggles the object only when its own active
 * flag differs.
 */
namespace Engine.UI
{
    using UnityEngine;
	
    public class UiControl : MonoBehaviour
    {
        public GameObject CachedGameObject
        {
            get { return m_cachedGameObject; }
        }

        /// <summary>
        /// Stays null when no UiPage is found on this object or above it.
        /// </summary>
        protected UiPage m_ownerPage = null;
        protected GameObject m_cachedGameObject = null;

        public UiControl()
        {
        }

        public virtual void Awake()
        {
            m_cachedGameObject = gameObject;
            m_ownerPage = GetComponentInParent<UiPage>();
            if (m_ownerPage != null)
            {
                // Registration is matched by UnregisterControl in OnDestroy.
                m_ownerPage.RegisterControl(this);
            }
        }

        public virtual void OnDestroy()
        {
            if (m_ownerPage != null)
            {
                m_ownerPage.UnregisterControl(this);
                m_ownerPage = null;
            }
            // Cleared here; _SetActive caches the GameObject again if it is called later.
            m_cachedGameObject = null;
        }

        public virtual void _Initialise()
        {
            
        }

        public virtual void _Shutdown()
        {
           
        }

        public virtual void _Open()
        {
        }

        public virtual void _Close()
        {
        }

        public virtual void _Update()
        {
        }

        public virtual void _SetActive(bool active)
        {
            if (m_cachedGameObject == null)
            {
                // Caches again, so _SetActive also works before Awake or after OnDestroy.
                m_cachedGameObject = gameObject;
            }
            // This compares activeSelf, the object's own flag, so a child under an inactive parent
            // is still toggled when its own flag differs.
            if (m_cachedGameObject.activeSelf != active)
            {
                m_cachedGameObject.SetActive(active);
            }
        }
    }
}
