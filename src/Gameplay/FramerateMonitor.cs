/*
 * Lowers the frame-rate target when the game cannot hold its frames. While the boot config enables
 * monitoring, frames are counted over 3-second windows. Two consecutive windows below 95% of the
 * expected count switch vSync from every frame to every second frame and stop checking. Entering
 * the Playing level state or starting to leave the level calls Reset, which restores vSync 1 and
 * restarts checking. Checking stays off until the first Reset.
 */
using UnityEngine;
using Gameplay;


namespace Gameplay
{
    public class FramerateMonitor : GameSubsystem
    {

        public FramerateMonitor()
        { 
        }

        public override void Initialise()
        {
            LevelFlowSystem levelFlowSystem = LevelFlowSystem.Instance();
            levelFlowSystem.OnEnterPlaying += Reset;

            GameStateLevel.Instance().OnAfterStartedDeactivating += Reset;
        }

        public override void OnDestroy()
        {
            LevelFlowSystem levelFlowSystem = LevelFlowSystem.Instance();
            levelFlowSystem.OnEnterPlaying -= Reset;

            GameStateLevel.Instance().OnAfterStartedDeactivating -= Reset;
        }

        public override void Update()
        {
            if (BootConfig.Instance.FramerateMonitorEnabled)
            {
                if (m_checkIsActive)
                {
                    m_timeUntilCheck -= Time.deltaTime;

                    m_frameCount += 1;
                    if (m_timeUntilCheck < 0.0f)
                    {
                        // 180 is 60 frames per second over the 3-second window. For example, 160
                        // frames gives 0.889, below 0.95, so that window counts as bad. The ratio
                        // only means a share of 60 fps while the window stays 3 seconds long.
                        float framesPerSecond = 180.0f;
                        float percentFramesAtOrOver60 = (1 / framesPerSecond) * m_frameCount;

                        if (percentFramesAtOrOver60 < c_percentFramesAtOrOver60Required)
                        {
                            m_numBadTicks += 1;
                            if (m_numBadTicks >= c_numBadTicksUntilDegrade)
                            {
                                ApplyLowQualitySettings();
                                m_checkIsActive = false;
                            }
                        }
                        else
                        {
                            // A good window clears the count, so only consecutive bad windows
                            // cause a downgrade.
                            m_numBadTicks = 0;
                        }

                        m_timeUntilCheck = m_timeUntilCheckMax;
                        m_frameCount = 0;
                    }
                }
            }
            else
            {
                // Disabling the monitor while degraded restores the high setting and re-arms
                // checking for when it is enabled again.
                if (m_isLimitedToLowSettings)
                {
                    Reset();
                }
            }
        }

        public override GameDesign.GDUpdateType GetRequiredUpdates()
        {
            return GameDesign.GDUpdateType.Update;
        }

        private void Reset()
        {
            m_checkIsActive = true;
            m_frameCount = 0;
            m_timeUntilCheck = m_timeUntilCheckMax;
            m_numBadTicks = 0;

            ApplyHighQualitySettings();
        }

        private void ApplyHighQualitySettings()
        {
            QualitySettings.vSyncCount = 1;
            m_isLimitedToLowSettings = false;
        }

        private void ApplyLowQualitySettings()
        {
            QualitySettings.vSyncCount = 2;
            m_isLimitedToLowSettings = true;
        }

        const float m_timeUntilCheckMax = 3f;
        const float c_percentFramesAtOrOver60Required = 0.95f;
        const int c_numBadTicksUntilDegrade = 2;

        bool m_checkIsActive = false;
        bool m_isLimitedToLowSettings = false;

        int m_frameCount = 0;
        int m_numBadTicks = 0;
        float m_timeUntilCheck = m_timeUntilCheckMax;
    }
}
