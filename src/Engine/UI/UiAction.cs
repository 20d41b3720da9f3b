/*
 * Base for data assets that describe one UI action: a serialized id used to match input mappings,
 * an optional prompt text, and PerformAction, which each subclass implements and which receives
 * the page that triggered it.
 */
using UnityEngine;
using Engine.UiCommon;

namespace Engine.UI
{
    [System.Serializable]
    public abstract class UiAction : ScriptableObject
    {
        [SerializeField]
        private int m_actionId = 0;

        public int ActionId
        {
            get
            {
                return m_actionId;
            }

            set
            {
                m_actionId = value;
            }
        }

        [SerializeField]
        protected string m_promptText = null;

        public string PromptText
        {
            get
            {
                return m_promptText;
            }

            set
            {
                m_promptText = value;
            }
        }

        public abstract void PerformAction(UiPage invokingPage);
    }

}
