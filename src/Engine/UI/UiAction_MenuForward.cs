/*
 * Action that moves the menu system forward to the serialized target page; a target id of 0 means
 * unset, and the action then does nothing.
 */
using UnityEngine;

namespace Engine.UI
{
    [System.Serializable]
    public class UiAction_MenuForward : UiAction
    {
        [SerializeField]
        private int m_targetPageId;

        public int TargetPageId
        {
            get
            {
                return m_targetPageId;
            }
            set
            {
                m_targetPageId = value;
            }
        }

        public override void PerformAction(UiPage invokingPage)
        {
            if (m_targetPageId != 0)
            {
                MenuSystem.Instance().Forward(m_targetPageId, false);
            }
        }
    }
}
