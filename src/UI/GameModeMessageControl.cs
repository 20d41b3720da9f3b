/*
 * Game-mode notification row that adds two things to the base text and index animation: it mirrors
 * the text into a second label and fires an Animator trigger for the message's colour state.
 * GameModeStateAnimator caches the last colour state so a trigger fires only on change.
 * ResetControl clears the extra label and the cached state before the base reset. UpdateMessage
 * applies both only for a valid GameModeMessage and leaves them untouched otherwise.
 */
using UnityEngine;
using Engine.UI;

namespace UI
{
    public class GameModeMessageControl : NotificationMessageControl
    {
        [SerializeField]
        protected UiText m_duplicatedText = null;

        public enum EColourState
        {
            Neutral,
            Friendly,
            Enemy,
            Elimination0,
            Elimination1,
            Elimination2,
            Elimination3,
            Elimination4,
            Elimination5
        }

        [System.Serializable]
        protected class GameModeStateAnimator
        {
            private const string c_parameterNeutral = "Neutral";
            private const string c_parameterFriendly = "Friendly";
            private const string c_parameterEnemy = "Enemy";
            private const string c_parameterElimination0 = "Elimination0";
            private const string c_parameterElimination1 = "Elimination1";
            private const string c_parameterElimination2 = "Elimination2";
            private const string c_parameterElimination3 = "Elimination3";
            private const string c_parameterElimination4 = "Elimination4";
            private const string c_parameterElimination5 = "Elimination5";

            [SerializeField]
            protected Animator m_animator = null;

            /// <summary>
            /// Last colour state triggered. It starts at Neutral, so an initial Neutral message
            /// fires nothing.
            /// </summary>
            private EColourState m_cachedColourState = EColourState.Neutral;

            public bool IsValid
            {
                get
                {
                    return (m_animator != null) && (m_animator.isInitialized);
                }
            }

            public void Reset()
            {
                // Only forgets the cache and sends no trigger. A Neutral message after a reset
                // therefore also fires nothing until another state has been shown.
                m_cachedColourState = EColourState.Neutral;
            }

            public void UpdateColourState(EColourState colourState)
            {
                // Triggers fire only on a change. Neutral has no case of its own and gets its name
                // through the default, as does any value outside the enum.
                if (m_cachedColourState != colourState)
                {
                    m_cachedColourState = colourState;

                    string parameterName = c_parameterNeutral;
                    switch (colourState)
                    {
                        case EColourState.Friendly:
                            parameterName = c_parameterFriendly;
                            break;
                        case EColourState.Enemy:
                            parameterName = c_parameterEnemy;
                            break;

                        case EColourState.Elimination0:
                            parameterName = c_parameterElimination0;
                            break;
                        case EColourState.Elimination1:
                            parameterName = c_parameterElimination1;
                            break;
                        case EColourState.Elimination2:
                            parameterName = c_parameterElimination2;
                            break;
                        case EColourState.Elimination3:
                            parameterName = c_parameterElimination3;
                            break;
                        case EColourState.Elimination4:
                            parameterName = c_parameterElimination4;
                            break;
                        case EColourState.Elimination5:
                            parameterName = c_parameterElimination5;
                            break;

                        default: break;
                    }

                    // Calls SetTrigger on m_animator directly; callers check IsValid first.
                    m_animator.SetTrigger(parameterName);
                }
            }
        }

        [SerializeField]
        private GameModeStateAnimator m_gameModeStateAnimator = new GameModeStateAnimator();

        public override void ResetControl()
        {
            // The cache is reset only when the animator is valid. base.ResetControl runs last,
            // after the subclass fields are cleared.
            if(m_gameModeStateAnimator.IsValid)
            {
                m_gameModeStateAnimator.Reset();
            }
            if (m_duplicatedText != null)
            {
                m_duplicatedText.text = string.Empty;
            }

            base.ResetControl();
        }

        public override void UpdateMessage(int index, NotificationMessage message)
        {
            base.UpdateMessage(index, message);

            // An invalid message, or one that is not a GameModeMessage, changes neither the colour
            // state nor the duplicated text.
            if(message != null && message.Valid)
            {
                GameModeMessage gmMessage = message as GameModeMessage;
                if(gmMessage != null)
                {
                    if(m_gameModeStateAnimator.IsValid)
                    {
                        m_gameModeStateAnimator.UpdateColourState(gmMessage.ColorState);
                    }
                    if (m_duplicatedText != null)
                    {
                        m_duplicatedText.text = message.Message;
                    }
                }
            }
        }
    }
}
