/*
 * Shows the emote picker overlay for a registered GDOsdEmotesComponent. _Update runs a fade
 * machine through Off, TransitionOn, On and TransitionOff that follows the component's
 * ShouldBeDisplayed, easing alpha along a quarter sine wave over m_fadeDuration. Leaving Off fills
 * the title and the four emote slots from the component. The canvas is shown by moving its
 * GameObject to the OSD layer and hidden by moving it to the hidden-objects layer. It is hidden
 * whenever the control is inactive or no component is registered.
 */
using UnityEngine;

using Engine.UI;
using Player;

using GameDesign;

namespace UI
{
    public class UiEmotesMenu : UiControl
    {
        /// <summary>
        /// Slot i maps to PlayerInputEmotesZone value i, so the three arrays need this many
        /// elements.
        /// </summary>
        private const int c_emoteCount = 4;

        [SerializeField] private UiCanvas        m_canvas;
        [SerializeField] private UiAlphaScale    m_alphaScalar;
        [SerializeField] private UiText          m_titleText;

        [SerializeField] private float      m_fadeDuration = 0.2f;
        [SerializeField] private UITextArray         m_emotesLoctags = new UITextArray(c_emoteCount);
        [SerializeField] private ImageArray          m_emotesButtonSprites = new ImageArray(c_emoteCount); // Would use our sprite control, except it requires a grid profile
        [SerializeField] private UITextArray         m_emotesButtonTexts = new UITextArray(c_emoteCount);

        /// <summary>
        /// Set by the _SetActive override, which stores the flag and does not call the base
        /// version.
        /// </summary>
        private bool m_active;

        private GDOsdEmotesComponent            m_emotesComponent = null;

        private enum EState
        {
            Off,
            TransitionOn,
            On,
            TransitionOff,
        }

        private EState				m_state;
        private float				m_stateTimer;

        // Only apply visibility changes if they are not redundant
        private bool m_canvasIsVisible = true;

        /// <summary>
        /// Registering resets the machine to Off, so the menu starts faded out.
        /// </summary>
        public void RegisterOsdEmotesComponent (GDOsdEmotesComponent osdEmotesComponent)
        {
            m_state = EState.Off;
            m_stateTimer = 0.0f;

            m_emotesComponent = osdEmotesComponent;
        }


        public void UnregisterEmotesComponent(GDOsdEmotesComponent osdEmotesComponent)
        {
            m_state = EState.Off;
            m_stateTimer = 0.0f;

            // The state resets even when a different component is passed, but the reference is
            // cleared only for the registered one.
            if (m_emotesComponent == osdEmotesComponent)
            {
                m_emotesComponent = null;
            }
        }
        

        public override void _SetActive(bool active)
        {
            m_active = active;
        }

        public override void _Update()
        {
            base._Update();

            bool canvasVisible = false;

            if (m_emotesComponent != null && m_active)
            {
                // Default used by On, which shows the menu fully.
                float menuAlpha = 1.0f;
                canvasVisible = true;

                switch (m_state)
                {
                    case EState.Off:
                        // Alpha stays 0 on the frame that leaves Off; the fade starts on the next
                        // frame.
                        menuAlpha = 0.0f;

                        if (m_emotesComponent.ShouldBeDisplayed())
                        {
                            m_stateTimer = 0.0f;
                            // A fade duration of zero or less skips straight to On.
                            m_state = m_fadeDuration > 0.0f ? EState.TransitionOn : EState.On ;

                            if (m_titleText != null)
                            {
                                string zoneLoctag = m_emotesComponent.GetZoneLoctag();
                                m_titleText.text = zoneLoctag;
                            }

							for (int i = 0; i < c_emoteCount; ++i)
							{
								PlayerInputEmotesZone emoteZone = (PlayerInputEmotesZone)i;

                                string emoiteLoctag = m_emotesComponent.GetEmoteLoctag(emoteZone);
                                m_emotesLoctags[i].text = emoiteLoctag;

                                Engine.UI.UiKeyIconData buttonIcon = m_emotesComponent.GetEmoteButtonIcon(emoteZone);

                                // Without an icon, the slot's sprite and button text are cleared.
                                if (buttonIcon != null)
                                {
                                    UnityEngine.Sprite sprite = buttonIcon.IconSprite;
                                    m_emotesButtonSprites[i].sprite = sprite;

                                    string buttonName = buttonIcon.ButtonString;
                                    m_emotesButtonTexts[i].text = buttonName;
                                }
                                else
                                {
                                    m_emotesButtonTexts[i].text = string.Empty;
                                    m_emotesButtonSprites[i].sprite = null;
                                }
							}
                        }
                        break;

                    case EState.On:
                        if (!m_emotesComponent.ShouldBeDisplayed())
                        {
                            m_stateTimer = 0.0f;
                            m_state = m_fadeDuration > 0.0f ? EState.TransitionOff : EState.Off;
                        }
                        break;

                    case EState.TransitionOn:
                        m_stateTimer += Time.deltaTime;

                        float fraction = (m_stateTimer / m_fadeDuration);
                        // Quarter sine ease: a fraction of 0.5 gives sin(π/4), about 0.71.
                        menuAlpha = Mathf.Sin(fraction * 0.5f * Mathf.PI);

                        if (fraction >= 1.0f)
                        {
                            m_state = EState.On;
                            m_stateTimer = 0.0f;
                        }
                        else if (!m_emotesComponent.ShouldBeDisplayed())
                        {
                            m_state = EState.TransitionOff;
                            // Mirroring the timer keeps alpha continuous. With a 0.2 duration,
                            // turning back at 0.05 into the fade-in sets the fade-out timer to
                            // 0.15, and 1 − 0.15/0.2 = 0.25 matches the 0.05/0.2 reached on the
                            // way in.
                            m_stateTimer = m_fadeDuration - m_stateTimer;
                        }
                        break;

                    case EState.TransitionOff:
                        m_stateTimer += Time.deltaTime;
                        
                        float anotherFraction = (m_stateTimer / m_fadeDuration);
                        menuAlpha = Mathf.Sin(((1.0f - anotherFraction) * 0.5f * Mathf.PI));

                        if (anotherFraction >= 1.0f)
                        {
                            m_state = EState.Off;
                            m_stateTimer = 0.0f;
                        }
                        else if (m_emotesComponent.ShouldBeDisplayed())
                        {
                            m_state = EState.TransitionOn;
                            // Same mirroring, in the other direction.
                            m_stateTimer = m_fadeDuration - m_stateTimer;
                        }
                        break;
                }


                m_alphaScalar.SetAlphaScale(menuAlpha);
            }

            // While inactive or unregistered the machine does not run, so it resumes from the
            // state it was in.
            SetCanvasVisible (canvasVisible);
        }


        public override void Awake ()
        {
            base.Awake ();
        }


        private void SetCanvasVisible(bool visible)
        {
            if(m_canvasIsVisible != visible)
            {
                m_canvasIsVisible = visible;
                // Visibility is switched by layer rather than by activating the object.
                int layer = visible ? GDConstants.OsdLayer : GDConstants.HiddenObjectsLayer;

                if(m_canvas.gameObject.layer != layer)
                {
                    m_canvas.gameObject.layer = layer;
                }
            }
        }
    }
}
