/*
 * Displays the engine's networked game clock: a label naming the time authority, the elapsed time
 * formatted by TimeFormatter, and a background colour. The colour shows whether GameTime has
 * received enough reliable entries. _Update does this every frame while a GameTime instance
 * exists, and each part runs only when its reference is assigned.
 */
using UnityEngine;
using UnityEngine.UI;

using Engine.UI;
using Engine.UiCommon;

namespace UI
{
    public class UiNetworkTime : UiControl
    {
        [SerializeField]
        private UiText m_timeText;
        [SerializeField]
        private Image m_textBackground;
        [SerializeField]
        private Color m_validTimeColor;
        [SerializeField]
        private Color m_invalidTimeColor;

        // We need to pre-allocate this
        private System.Text.StringBuilder m_timeTextBuilder = new System.Text.StringBuilder(128);

        public override void Awake()
        {
            base.Awake();
        }

        public override void _Update()
        {
            base._Update();

            Engine.GameTime gameTime = Engine.GameTime.Instance();
            if(gameTime != null)
            {
                if(m_timeText != null)
                {
                    UpdateNetworkTime();
                }

                if(m_textBackground != null)
                {
                    UpdateBackgroundColour();
                }
            }
        }


        private void UpdateNetworkTime()
        {
            // Clear the textBuilder
            m_timeTextBuilder.Length = 0;

            // Allow it to be configurable as to whether we show LOCAL or HOST time
            switch(Engine.GameTime.CurrentTimeAuthority)
            {
                // Only Local gets the local label; every other authority value is shown as host
                // time.
                case Engine.GameTime.ECurrentTimeAuthority.Local:
                    m_timeTextBuilder.Append("Local Time: ");
                    break;

                default:
                    m_timeTextBuilder.Append("Host Time: ");
                    break;
            }

            // Get the current elapsed time in seconds
            double elapsedTime = Engine.GameTime.Time;

            // Format the time as a string
            TimeFormatter formatter = new Engine.UiCommon.TimeFormatter();
            // A new formatter is created on each call. These flags ask for two-digit minutes,
            // seconds and milliseconds and the standard divider.
            TimeFormatter.TimeFormatterFlags flags = TimeFormatter.TimeFormatterFlags.ForceTwoDigitMinutes
                | TimeFormatter.TimeFormatterFlags.ForceTwoDigitSeconds
                | TimeFormatter.TimeFormatterFlags.ForceTwoDigitMilliseconds
                | TimeFormatter.TimeFormatterFlags.DividerSymbolStandard;
            
            // Appends after the label already in the builder.
            formatter.SecondsToHHMM(elapsedTime, flags, m_timeTextBuilder);

            // Display the text on the UiText
            m_timeText.text = m_timeTextBuilder.ToString();
        }

        private void UpdateBackgroundColour()
        {
            // Valid colour once enough reliable entries have arrived, invalid colour until then.
            if(Engine.GameTime.HaveReceivedEnoughReliableEntries)
            {
                m_textBackground.color = m_validTimeColor;
            }
            else
            {
                m_textBackground.color = m_invalidTimeColor;
            }
        }
    }
}
