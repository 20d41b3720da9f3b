/*
 * Fades an Image between an off colour and a full colour through four states. Fade on and fade off
 * are settled states; fading on and fading off are in progress. The Trigger methods only change
 * state and the timer. GameUpdate must be called every frame to advance the fade and write the
 * colour. When a fade ends, the exact end colour is set, the timer is cleared and m_fadeDuration
 * returns to the default. Reversing mid-fade mirrors the timer so the colour continues from where
 * it was. The state starts as fade on, the enum's first value, so the first effective trigger is a
 * fade off.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Engine.UI
{
    public class UiFade : MonoBehaviour
    {
        enum EFadeState
        {
            eFadeOn,
            eFadingOff,
            eFadeOff,
            eFadingOn,
        }

        Image m_fadeImage;
        CanvasRenderer m_fadeImageRenderer;
        EFadeState m_fadeState;
        float m_fadeTimer;
        /// <summary>
        /// Any duration written to m_fadeDuration lasts for one fade only, because each completed
        /// fade resets it to this 0.5 s.
        /// </summary>
        float m_fadeDurationDefault = 0.5f;
        public float m_fadeDuration = 0.5f;
        /// <summary>
        /// The full and off colours are replaced in Awake from the Image. The Default fields stay
        /// opaque and transparent black, and the parameterless TriggerFadeOn uses them.
        /// </summary>
        Color m_fadeFullColour = new Color(0.0f, 0.0f, 0.0f, 1.0f);
        Color m_fadeFullColourDefault = new Color(0.0f, 0.0f, 0.0f, 1.0f);
        Color m_fadeOffColour = new Color(0.0f, 0.0f, 0.0f, 0.0f);
        Color m_fadeOffColourDefault = new Color(0.0f, 0.0f, 0.0f, 0.0f);

        bool m_useUnscaledTime = true;

        public bool UseUnscaledTime
        {
            get { return m_useUnscaledTime; }
            set { m_useUnscaledTime = value; }
        }

        /// <summary>
        /// The off colour becomes the Image's starting colour with alpha 0. The renderer is cached
        /// so culling can be switched at the ends of the fade.
        /// </summary>
        public void Awake()
        {
            m_fadeImage = GetComponent<Image>();

            if (m_fadeImage != null)
            {
                m_fadeFullColour = m_fadeImage.color;
                m_fadeOffColour = m_fadeFullColour;
                m_fadeOffColour.a = 0.0f;
                m_fadeImageRenderer = m_fadeImage.GetComponent<CanvasRenderer>();
            }
        }

        public void TriggerFadeOn(Color fadeColor, Color fadeFullColor)
        {
            m_fadeOffColour = fadeColor;
            m_fadeFullColour = fadeFullColor;

            DoFadeOn();
        }

        public void TriggerFadeOn()
        {
            m_fadeOffColour = m_fadeOffColourDefault;
            m_fadeFullColour = m_fadeFullColourDefault;

            DoFadeOn();
        }

        private void DoFadeOn()
        {
            // Only a settled-off or fading-off state starts a fade on. Calls while on or already
            // fading on are ignored.
            if (m_fadeState == EFadeState.eFadeOff)
            {
                m_fadeImage.color = m_fadeOffColour;
                // Culling is turned off so the image is drawn again while it fades in.
                m_fadeImageRenderer.cull = false;
                m_fadeState = EFadeState.eFadingOn;
                m_fadeTimer = 0.0f;
            }
            else if (m_fadeState == EFadeState.eFadingOff)
            {
                m_fadeState = EFadeState.eFadingOn;
                // Mirroring keeps the colour continuous. For example, with a 0.5 s duration, 0.2 s
                // into a fade off the colour is 60% full. The fade on then starts at timer 0.3,
                // and 0.3/0.5 also gives 60% full.
                m_fadeTimer = m_fadeDuration - m_fadeTimer;
            }
        }

        public void TriggerFadeOff()
        {
            // Uses whatever colours the last TriggerFadeOn set. Calls while already off or fading
            // off are ignored.
            if (m_fadeState == EFadeState.eFadeOn)
            {
                m_fadeState = EFadeState.eFadingOff;
                m_fadeTimer = 0.0f;
            }
            else if (m_fadeState == EFadeState.eFadingOn)
            {
                m_fadeState = EFadeState.eFadingOff;
                m_fadeTimer = m_fadeDuration - m_fadeTimer;
            }
        }

        public bool IsFading()
        {
            return m_fadeState == EFadeState.eFadingOff || m_fadeState == EFadeState.eFadingOn;
        }

        public bool IsFadeOn()
        {
            return m_fadeState == EFadeState.eFadeOn;
        }

        public bool IsFadeOff()
        {
            return m_fadeState == EFadeState.eFadeOff;
        }

        public void GameUpdate(UiTimeDelta timeDelta)
        {
            // Does nothing when Awake found no Image.
            if (m_fadeImage != null)
            {
                if (m_fadeState == EFadeState.eFadingOff)
                {
                    m_fadeTimer += GetTimeDelta();

                    if (m_fadeTimer >= m_fadeDuration)
                    {
                        m_fadeImage.color = m_fadeOffColour;
                        // Culling the fully transparent image stops it from being drawn until the
                        // next fade on.
                        m_fadeImageRenderer.cull = true;
                        m_fadeState = EFadeState.eFadeOff;
                        m_fadeTimer = 0.0f;
                        m_fadeDuration = m_fadeDurationDefault;
                    }
                    else
                    {
                        float param = m_fadeTimer / m_fadeDuration;
                        Color color = Color.Lerp(m_fadeFullColour, m_fadeOffColour, param);
                        m_fadeImage.color = color;
                    }
                }
                else if (m_fadeState == EFadeState.eFadingOn)
                {
                    m_fadeTimer += GetTimeDelta();

                    if (m_fadeTimer >= m_fadeDuration)
                    {
                        m_fadeImage.color = m_fadeFullColour;
                        m_fadeState = EFadeState.eFadeOn;
                        m_fadeTimer = 0.0f;
                        m_fadeDuration = m_fadeDurationDefault;
                    }
                    else
                    {
                        // RGB moves linearly, but alpha follows a quadratic ease-out. For example,
                        // at raw 0.5, inv is 0.5 and easingA is 0.75. With an off alpha of 0 and a
                        // full alpha of 1, the alpha is 0.75 while the RGB is halfway.
                        float raw = m_fadeTimer / m_fadeDuration;
                        float inv = 1.0f - raw;
                        float easingA = 1.0f - (inv * inv);
                        float easingB = 1.0f - easingA;
                        Color color = Color.Lerp(m_fadeOffColour, m_fadeFullColour, raw);
                        color.a = m_fadeOffColour.a * easingB + m_fadeFullColour.a * easingA;
                        m_fadeImage.color = color;
                    }
                }
            }
        }

        /// <summary>
        /// Each frame advances the fade by at most 1/30 s, so a long frame does not jump ahead. A
        /// 0.2 s hitch counts as about 0.033 s. Unscaled time is the default, so fades still run
        /// when Time.timeScale is 0.
        /// </summary>
        float GetTimeDelta()
        {
            float delta = (m_useUnscaledTime) ? Time.unscaledDeltaTime : Time.deltaTime;
            const float c_delta30Fps = 1.0f / 30.0f;
            if (delta > c_delta30Fps) delta = c_delta30Fps;
            return delta;
        }
    }
}
