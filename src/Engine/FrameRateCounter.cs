/*
 * Measures the time between successive Update calls with a stopwatch and turns it into a smoothed
 * average FPS. It also tracks a minimum and a maximum FPS, each held for five seconds before being
 * re-seeded. Start and Stop switch measurement on and off, and Update is meant to run once per
 * frame while active.
 */
using UnityEngine;
using System.Diagnostics;
using Engine;

namespace Engine
{
    // Uses an exponential moving average to track the framerate
    public class FramerateCounter
    {
        private Stopwatch m_stopwatch;
        private double    m_resetMaxCountdownTimer;
        private double    m_resetMinCountdownTimer;

        /// <summary>
        /// The time constant of the exponential average, in seconds.
        /// </summary>
        private double    m_averageWidth;
        private double    m_averageFrameTime;
        private double    m_minFrameTime;
        private double    m_maxFrameTime;

        private float     m_minFPS;
        private float     m_maxFPS;
        private float     m_averageFPS;

        private bool      m_isActive;

        public float MinFPS { get {return m_minFPS;} }
        public float MaxFPS { get { return m_maxFPS;} }
        public float AverageFPS { get{ return m_averageFPS;} }

        public FramerateCounter( float averageWidthInSeconds )
        {
            m_stopwatch           = new Stopwatch();
            m_averageWidth        = averageWidthInSeconds;
            m_minFrameTime        = 0;
            // Max and average frame times start at one second and both countdowns start at zero,
            // so the first Update re-seeds min and max with that frame's time. No frame is shorter
            // than the initial min of 0, and a 0.016 s frame drives the max countdown to -0.016,
            // which resets it.
            m_maxFrameTime        = 1;
            m_averageFrameTime    = 1;
            m_resetMinCountdownTimer = 0;
            m_resetMaxCountdownTimer = 0;
        }

        public void Start()
        {
            m_isActive = true;
            // The stopwatch resumes without being reset. After Stop and then Start, the next frame
            // time therefore also includes time measured before Stop.
            m_stopwatch.Start();
        }
        
        public void Stop()
        {
            m_isActive = false;
            m_stopwatch.Stop();
        }

        public void Update()
        {
            if( m_isActive )
            {
                m_stopwatch.Stop();
                double frameTime = m_stopwatch.Elapsed.TotalSeconds;
                m_stopwatch.Reset();
                m_stopwatch.Start();

                // A longer frame becomes the new maximum and holds for 5 seconds. Otherwise the
                // hold drains by each frame's time, and when it runs out the maximum drops to the
                // current frame's time. The minimum below works the same way in mirror image.
                if (frameTime > m_maxFrameTime)
                {
                    m_maxFrameTime = frameTime;
                    m_resetMaxCountdownTimer = 5.0;
                }
                else
                {
                    m_resetMaxCountdownTimer -= frameTime;
                    if (m_resetMaxCountdownTimer <= 0.0)
                    {
                        m_resetMaxCountdownTimer = 5.0;
                        m_maxFrameTime = frameTime;
                    }
                }

                if (frameTime < m_minFrameTime)
                {
                    m_minFrameTime = frameTime;
                    m_resetMinCountdownTimer = 5.0;
                }
                else
                {
                    m_resetMinCountdownTimer -= frameTime;
                    if (m_resetMinCountdownTimer <= 0.0)
                    {
                        m_resetMinCountdownTimer = 5.0;
                        m_minFrameTime = frameTime;
                    }
                }

                // This is a time-weighted exponential average. With a 1 s width and a 0.016 s
                // frame the weight is about 0.0159, so longer frames count for more and the result
                // follows roughly the last second.
                double weight = 1.0 - System.Math.Exp(-frameTime / m_averageWidth);
                m_averageFrameTime = weight * frameTime + (1.0 - weight) * m_averageFrameTime;

                // The slowest frame gives the minimum FPS and the fastest frame gives the maximum.
                // The positive checks skip the division for a zero frame time.
                if( m_maxFrameTime > 0 )
                { 
                    m_minFPS = (float)(1.0 / m_maxFrameTime);
                }
                if( m_minFrameTime > 0)
                { 
                    m_maxFPS = (float)(1.0 / m_minFrameTime);
                }
                if( m_averageFrameTime > 0)
                { 
                    m_averageFPS = (float)(1.0 / m_averageFrameTime);
                }                
            }
        }
    }
}
