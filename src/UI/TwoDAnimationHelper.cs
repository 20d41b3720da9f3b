/*
 * Steps through a sprite sheet laid out as a grid and reports the current cell as a rectangle in
 * 0–1 coordinates. resetAnimation starts at column 0 of the row with the largest y. UpdateFrame
 * adds the frame time and advances at most one cell per call, running columns left to right, then
 * one row down in y, and wrapping back to the top row. Reading CurrentFrameRect runs the same
 * step, so it can also advance the frame.
 */
using UnityEngine;

namespace UI
{
    public class TwoDAnimationHelper
    {
        private Rect m_currentFrameRect = new Rect(0, 0, 0, 0);
        public Rect CurrentFrameRect { get { this.CalculateFrame(); return m_currentFrameRect; } }

        public void resetAnimation(int frameXMax, int frameYMax, float totalTime)
        {
            m_frameXMax = frameXMax;
            m_frameYMax = frameYMax;
            m_totalTime = totalTime;
            // Example: a 4 by 2 grid over 2 seconds gives 0.25 seconds per cell, each cell 0.25
            // wide and 0.5 high.
            m_timerPerFrame = m_totalTime / (m_frameXMax * m_frameYMax);
            m_frameX = 0;
            m_frameY = frameYMax - 1;
            m_timer = 0.0f;
            m_currentFrameRect.x = 0;
            m_currentFrameRect.y = 0;
            m_currentFrameRect.width = 1f/m_frameXMax;
            m_currentFrameRect.height = 1f/m_frameYMax;
        }

        public void setAnimation(int frameXMax, int frameYMax, float totalTime)
        {
            m_frameXMax = frameXMax;
            m_frameYMax = frameYMax;
            m_totalTime = totalTime;
            m_timerPerFrame = m_totalTime / (m_frameXMax * m_frameYMax);
            m_currentFrameRect.width = 1f/m_frameXMax;
            m_currentFrameRect.height = 1f/m_frameYMax;
            this.CalculateFrame();
        }

        public void UpdateFrame() {
            m_timer += Time.deltaTime;
            this.CalculateFrame();
        }
        
        private void CalculateFrame() {
            // The equality holds for a single-cell grid, where every call steps. Resetting the
            // timer to zero drops any surplus time.
            if (m_totalTime == m_timerPerFrame || m_timer > m_timerPerFrame) {
                m_frameX++;
                if (m_frameX >= m_frameXMax) {
                    m_frameX = 0;
                    m_frameY--;
                    if (m_frameY < 0) {
                        m_frameY = m_frameYMax -1;
                    }
                }
                m_timer = 0.0f;
            }
            m_currentFrameRect.x = (float)m_frameX/(float)m_frameXMax;
            m_currentFrameRect.y = (float)m_frameY/(float)m_frameYMax;
        }

        int m_frameXMax;
        int m_frameYMax;
        float m_totalTime;
        int m_frameX;
        int m_frameY;
        float m_timerPerFrame;
        float m_timer;
    }
}
