/*
 * Action that asks the menu system to go back to the serialized target page id, passing false as
 * the second argument, whatever the invoking page is.
 */
using UnityEngine;

namespace Engine.UI
{
    [System.Serializable]
    public class UiAction_MenuBack : UiAction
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
            MenuSystem.Instance().Back(m_targetPageId, false);
        }
    }
}
