/*
 * Action that invokes a UnityEvent configured in the inspector, so any listeners wired there run
 * when the action is performed; a null event, possible through the setter, is skipped.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Engine.UI
{
    [System.Serializable]
    public class UiAction_ScriptFunction : UiAction
    {
        [SerializeField]
        private UnityEvent m_eventTrigger = new UnityEvent();

        public UnityEvent EventTrigger
        {
            get
            {
                return m_eventTrigger;
            }
            set
            {
                m_eventTrigger = value;
            }
        }

        public override void PerformAction(UiPage invokingPage)
        {
            if (m_eventTrigger != null)
            {
                m_eventTrigger.Invoke(); 
            }
        }
    }
}
