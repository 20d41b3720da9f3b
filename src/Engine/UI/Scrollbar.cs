/*
 * Draws a list scrollbar by scaling a highlight image to one entry's share of a background track,
 * then moving it to the current entry. Setting NumEntries clamps the count to at least one,
 * re-clamps CurrentIndex against it, and recomputes both scale and position. Setting CurrentIndex
 * only clamps and repositions. Above m_maxEntries entries the highlight stops shrinking, and
 * UpdatePosition shortens the travel to fit the larger thumb.
 */
using Engine;
using Engine.UI;
using UnityEngine.Networking;
using UnityEngine;
using UnityEngine.UI;


namespace Engine.UI
{
    public class Scrollbar : UiControl
    {

        [ShowInUiEditor]
        public UiImage m_scrollbarBackground;
        [ShowInUiEditor]
        public UiImage m_scrollbarHighlight;
        private int m_numEntries = 0;
        private int m_currentIndex = 0;
        private float m_scaleY = 1.0f;
        private float m_correctedScaleY = 1.0f;
        /// <summary>
        /// Limits how small the highlight gets: beyond 25 entries it stays at 1/25 of its full
        /// height.
        /// </summary>
        private int m_maxEntries = 25;


        public int NumEntries
        {
            get
            {
                return m_numEntries;
            }
            set
            {
                // Counts of zero or less become 1, so the index range is never empty and the
                // 1/count scale never divides by zero.
                if (value <= 0)
                {
                    m_numEntries = 1;
                }
                else
                {
                    m_numEntries = value;
                }
                // Assigning through the setter re-clamps the index to the new count, e.g. index 9
                // becomes 4 when the count drops to 5.
                CurrentIndex = CurrentIndex;//clamp
                UpdateScale();
                UpdatePosition();
            }
        }

        public int CurrentIndex
        {
            get
            {
                return m_currentIndex;
            }
            set
            {
                if (value < 0)
                {
                    m_currentIndex = 0;
                }
                else if (value >= m_numEntries)
                {
                    m_currentIndex = m_numEntries - 1; 
                }
                else
                {
                    m_currentIndex = value;
                }
                UpdatePosition();
            }
        }

        private void UpdateScale()
        {
            if (m_numEntries > 0)
            {
                m_scaleY = (1.0f / (float)m_numEntries);

                if (m_numEntries > m_maxEntries)
                {
                    // Example with 50 entries: m_scaleY is 0.02 but the drawn scale is 0.04, and
                    // m_scaleY still sets the per-entry step in UpdatePosition.
                    m_correctedScaleY = 1.0f / m_maxEntries;
                }
                else
                {
                    m_correctedScaleY = m_scaleY;
                }
            }
            else
            {
                m_scaleY = 1.0f;
            }
            Vector3 newScale = new Vector3(m_scrollbarHighlight.rectTransform.localScale.x, m_correctedScaleY, m_scrollbarHighlight.rectTransform.localScale.z);
            m_scrollbarHighlight.rectTransform.localScale = newScale;

        }

        private void UpdatePosition()
        {
            // Half the background height plus its local y, which is the background's top edge when
            // its pivot is centred; the highlight is placed downward from here.
            float backgroundOffset = (m_scrollbarBackground.rectTransform.rect.height * 0.5f) + m_scrollbarBackground.rectTransform.localPosition.y;
            
            float highlightOffset = m_scrollbarHighlight.rectTransform.rect.height * m_correctedScaleY * 0.5f;
            float actualOffset = m_scrollbarHighlight.rectTransform.rect.height * m_scaleY * 0.5f;
            // Positive only when the highlight is drawn larger than its true share, and twice this
            // is taken off the track length. Example: 10 entries, both rects 200 high, index 3:
            // clampedOffset 0, highlightOffset 10, indexOffset 200*0.1*3 = 60, so yPos is 70 below
            // the top, covering the fourth tenth.
            float clampedOffset = (highlightOffset - actualOffset);
            float indexOffset = 0.0f;
            if (clampedOffset > 0)
            {
                indexOffset = ((m_scrollbarBackground.rectTransform.rect.height - (clampedOffset * 2.0f)) * m_scaleY) * CurrentIndex;
            }
            else
            {
                indexOffset = (m_scrollbarBackground.rectTransform.rect.height * m_scaleY) * CurrentIndex;
            }

            float yPos = backgroundOffset - (highlightOffset + indexOffset);
            Vector3 newPos = new Vector3(m_scrollbarHighlight.rectTransform.localPosition.x, yPos, m_scrollbarHighlight.rectTransform.localPosition.z);
            m_scrollbarHighlight.rectTransform.localPosition = newPos;
        }
    }
}
