using UnityEngine;

namespace Engine.UI
{
    /// <summary>
    /// A bar whose fill image moves towards the last progress set, from 0 (empty) to 1 (full), at
    /// m_fillSpeed per second each time UpdateProgress runs.
    /// </summary>
    public class UiProgressBar : UiControl
    {
        [ShowInUiEditor]
        public UiImage m_fill;

        /// <summary>
        /// Fill moved per second; 0 or less jumps straight to the target.
        /// </summary>
        [ShowInUiEditor]
        public float m_fillSpeed = 2.0f;

        private float m_targetProgress = 0.0f;
        private float m_currentProgress = 0.0f;

        /// <summary>
        /// Values outside 0..1 are clamped.
        /// </summary>
        public void SetProgress(float progress)
        {
            m_targetProgress = Mathf.Clamp01(progress);
        }

        public void UpdateProgress()
        {
            if (m_fillSpeed > 0.0f)
            {
                m_currentProgress = Mathf.MoveTowards(m_currentProgress, m_targetProgress, m_fillSpeed * Time.deltaTime);
            }
            else
            {
                m_currentProgress = m_targetProgress;
            }

            if (m_fill != null)
            {
                m_fill.fillAmount = m_currentProgress;
            }
        }
    }
}
