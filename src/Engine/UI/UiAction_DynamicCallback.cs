/*
 * Action that calls a delegate assigned at runtime; the delegate is not serialized, so it must be
 * set through Callback before PerformAction, which ignores the invoking page.
 */
using UnityEngine;
using Engine.UiCommon;

namespace Engine.UI
{
    [System.Serializable]
    public class UiAction_DynamicCallback : UiAction
    {
        private SimpleCallback m_callback;

        public SimpleCallback Callback
        {
            get
            {
                return m_callback;
            }
            set
            {
                m_callback = value;
            }
        }

        public override void PerformAction(UiPage invokingPage)
        {
            m_callback();
        }
    }
}
