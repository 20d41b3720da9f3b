/*
 * Base control for one notification row. It writes the message text into a UiText and drives an
 * Animator's Index and Visible parameters through StateAnimator, which caches both so the animator
 * is only touched on a change. UpdateMessage marks the control as needing a reset, and
 * ResetControl clears the text, the animator and that mark.
 */
using Engine.UI;
using UnityEngine;

namespace UI
{
    public class NotificationMessageControl : UiControl
    {
        [System.Serializable]
        protected class StateAnimator
        {
            private const string c_parameterIndex = "Index";
            private const string c_parameterVisible = "Visible";

            [SerializeField]
            private Animator        m_animator = null;

            private bool            m_cachedVisible = false;
            /// <summary>
            /// -1 never matches a real index, so the first UpdateIndex always sends its value.
            /// </summary>
            private int             m_cachedIndex = -1;

            public bool IsValid
            {
                get
                {
                    return (m_animator != null) && (m_animator.isInitialized);
                }
            }

            public void Reset()
            {
                // Sends Index 0, then sets the cache back to -1 so that the next UpdateIndex is
                // sent even if it is 0 again.
                UpdateIndex(0);
                m_cachedIndex = -1;

                UpdateVisibility(false);

                // Runs after the parameter updates. IsValid is checked by the caller, not here.
                m_animator.Rebind();
            }

            public void UpdateIndex(int index)
            {
                if(m_cachedIndex != index)
                {
                    m_cachedIndex = index;
                    m_animator.SetInteger(c_parameterIndex, index);
                }
            }

            public void UpdateVisibility(bool visible)
            {
                if(m_cachedVisible != visible)
                {
                    m_cachedVisible = visible;
                    m_animator.SetBool(c_parameterVisible, visible);
                }
            }
        }

        [SerializeField]
        protected StateAnimator m_stateAnimator = default(StateAnimator);

        [SerializeField]
        protected UiText m_textControl = null;

        /// <summary>
        /// True from the first UpdateMessage until the next ResetControl, including for null or
        /// invalid messages.
        /// </summary>
        private bool m_requiresReset = false;
        public bool RequiresReset { get { return m_requiresReset; } }

        public virtual void ResetControl()
        {
            m_requiresReset = false;

            if (m_textControl != null)
            {
                m_textControl.text = string.Empty;
            }
            if (m_stateAnimator.IsValid)
            {
                m_stateAnimator.Reset();
            }
        }

        public virtual void UpdateMessage(int index, NotificationMessage message)
        {
            m_requiresReset = true;

            // A null or invalid message only sets the flag; text and animator keep their previous
            // values.
            if(message != null && message.Valid)
            {
                if(m_stateAnimator.IsValid)
                {
                    m_stateAnimator.UpdateIndex(index);
                    m_stateAnimator.UpdateVisibility(message.MessageVisible);
                }
                
                if(m_textControl != null)
                {
                    m_textControl.text = message.Message;
                }
            }
        }
    }
}
