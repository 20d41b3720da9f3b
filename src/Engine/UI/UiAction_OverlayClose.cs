/*
 * Action that closes an overlay through the overlay system, passing the invoking page along. With
 * a target id of 0 it closes the invoking page's own overlay instead of a specific one.
 */
using UnityEngine;

namespace Engine.UI
{
    [System.Serializable]
    public class UiAction_OverlayClose : UiAction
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
                OverlaySystem.Instance().Close(m_targetPageId, invokingPage, false);
            }
            else
            {
                OverlaySystem.Instance().Close(invokingPage.GetPageId(), invokingPage, false);
            }
        }
    }
}
