/*
 * Action that opens the serialized target page as an overlay from the invoking page; with a target
 * id of 0 nothing is opened.
 */
using UnityEngine;

namespace Engine.UI
{
    [System.Serializable]
    public class UiAction_OverlayOpen : UiAction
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
                OverlaySystem.Instance().Open(m_targetPageId, invokingPage);
            }
        }
    }
}
