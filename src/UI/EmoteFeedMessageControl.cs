/*
 * Tints a notification row with the message's team colour. For an EmoteFeedMessage every image in
 * m_colouredElements is shown and recoloured; for any other message type they are all hidden.
 */
using UnityEngine;
using Engine.UI;

namespace UI
{
    public class EmoteFeedMessageControl : NotificationMessageControl
    {
        [SerializeField]
        private UiImageArray m_colouredElements = default(UiImageArray);

        public override void UpdateMessage(int index, NotificationMessage message)
        {
            // The base update runs first, so index, visibility and text are set before the tint.
            base.UpdateMessage(index, message);

            EmoteFeedMessage feedMessage = message as EmoteFeedMessage;
            if (feedMessage != null)
            {
                if (m_colouredElements != null)
                {
                    int numElements = m_colouredElements.Length;
                    for (int i = 0; i < numElements; i++)
                    {
                        UiImage element = m_colouredElements[i];
                        element._SetActive(true);

                        // The team colour takes the element's own alpha, so faded elements stay
                        // faded. The colour is only assigned when it differs.
                        float elementAlpha = element.color.a;
                        Color teamColor = feedMessage.TeamColor;
                        teamColor.a = elementAlpha;

                        if (element.color != teamColor)
                        {
                            element.color = teamColor;
                        }
                    }
                }
            }
            else
            {
                if (m_colouredElements != null)
                {
                    int numElements = m_colouredElements.Length;
                    for (int i = 0; i < numElements; i++)
                    {
                        UiImage element = m_colouredElements[i];
                        element._SetActive(false);
                    }
                }
            }
        }
    }
}
