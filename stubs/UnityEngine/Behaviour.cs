// Stand-in for the engine's Behaviour: a component that can be enabled and disabled.
namespace UnityEngine
{
    public partial class Behaviour : Component
    {
        internal bool m_enabled = true;

        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value)
                    return;
                bool wasActive = isActiveAndEnabled;
                m_enabled = value;
                EngineLoop.OnEnabledChanged(this, wasActive);
            }
        }

        public bool isActiveAndEnabled
        {
            get { return m_enabled && !m_destroyed && m_gameObject != null && m_gameObject.activeInHierarchy; }
        }
    }
}
