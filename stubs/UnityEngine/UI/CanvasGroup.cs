// Stand-in for the engine's CanvasGroup: settings shared by the UI elements below it. Each change
// sends OnCanvasGroupChanged to the scripts of its object and of the objects below, as the engine
// does.
namespace UnityEngine
{
    public sealed class CanvasGroup : Behaviour
    {
        private bool m_interactable = true;
        private bool m_ignoreParentGroups;

        private CanvasGroup()
        {
        }

        public bool interactable
        {
            get { return m_interactable; }
            set { m_interactable = value; Changed(); }
        }

        public bool ignoreParentGroups
        {
            get { return m_ignoreParentGroups; }
            set { m_ignoreParentGroups = value; Changed(); }
        }

        private void Changed()
        {
            if (m_gameObject == null)
                return;
            foreach (MonoBehaviour behaviour in m_gameObject.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (behaviour.isActiveAndEnabled)
                    EngineLoop.Send(behaviour, "OnCanvasGroupChanged");
            }
        }
    }
}
