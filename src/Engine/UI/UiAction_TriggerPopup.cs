/*
 * Action that hands its serialized popup trigger and the invoking page to the popup system; the
 * Trigger property reads and writes the same field.
 */
using UnityEngine;

namespace Engine.UI
{
    [System.Serializable]
    public class UiAction_TriggerPopup : UiAction
    {
        [SerializeField]
        private PopupTrigger m_popupTrigger;

        public PopupTrigger Trigger
        {
            get
            {
                return m_popupTrigger;
            }
            set
            {
                m_popupTrigger = value;
            }
        }

        public override void PerformAction(UiPage invokingPage)
        {
            UI.PopupSystem.Trigger(Trigger, invokingPage);
        }
    }
}
