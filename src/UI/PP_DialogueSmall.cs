/*
 * Small dialogue popup with a title, body and up to three option buttons, filled from a PopupData
 * when triggered. Trigger shows or hides the two texts and activates a button for each valid
 * PopupData button. It wires each active button to OnActionOne, OnActionTwo or OnActionThree
 * through the page's first three actions and selects the first active one. Each frame, GameUpdate
 * lets the data's callbacks rewrite the texts and run custom logic. GameHandleInput either passes
 * input to the data's own handler or lets B dismiss the popup. Open and Close toggle the data's
 * TransitioningOff flag and the buttons' animator timing.
 */
using Engine;
using UI;
using Engine.UI;
using UnityEngine;

namespace UI
{
    public class PP_DialogueSmall : PopupPage
    {
        // Exposed in the UI editor.

        [ShowInUiEditor] public UiText m_titleText = null;
        [ShowInUiEditor] public UiText m_bodyText = null;
        [ShowInUiEditor] public UiButton m_option1Button = null;
        [ShowInUiEditor] public UiButton m_option2Button = null;
        [ShowInUiEditor] public UiButton m_option3Button = null;

        //======================================================================================================

        public static readonly int c_pageId = HashUtils.HashString("PP_DialogueSmall");
        public override int GetPageId()
        {
            return c_pageId;
        }

        //======================================================================================================

        public override void Open(UiPage originatorPage)
        {
            base.Open(originatorPage);

            // Unscaled time keeps the button animations playing while Time.timeScale is reduced,
            // for example at 0 when paused; Close sets them back to Normal.
            m_option1Button.animator.updateMode = AnimatorUpdateMode.UnscaledTime;
            m_option2Button.animator.updateMode = AnimatorUpdateMode.UnscaledTime;
            m_option3Button.animator.updateMode = AnimatorUpdateMode.UnscaledTime;

            if (Data != null)
            {
                // Cleared on open so ContentsCallback is told the popup is not closing.
                Data.TransitioningOff = false;
            }
        }

        public override void Close(UiPage causativePage, bool force = false)
        {
            if (Data != null)
            {
                // Raised before base.Close so any update during the close transition passes true
                // to ContentsCallback.
                Data.TransitioningOff = true;
            }

            m_option1Button.animator.updateMode = AnimatorUpdateMode.Normal;
            m_option2Button.animator.updateMode = AnimatorUpdateMode.Normal;
            m_option3Button.animator.updateMode = AnimatorUpdateMode.Normal;

            base.Close(causativePage, force);
        }

        //======================================================================================================

        public enum EConstants
        {
            /// <summary>
            /// Equals the number of option buttons wired in Trigger.
            /// </summary>
            MaxButtons = 3,
        };

        //======================================================================================================

        public override void GameHandleInput(Player.Persona persona)
        {
            // A custom input handler replaces all default handling, including the base call, and
            // runs only in eState_On.
            if (null != m_data && null != m_data.HandleInputCallback)
            {
                if (State == EState.eState_On)
                {
                    m_data.HandleInputCallback(this, m_data);
                }
            }
            else
            {
                base.GameHandleInput(persona);

                if (State == EState.eState_On)
                {
                    // Without a handler, B closes the popup only when the popup data carries the
                    // DismissableByButton flag.
                    if (null != m_data && (m_data.Flags & (int)PopupSystem.EFlags.DismissableByButton) > 0)
                    {
                        UiGamePad pad = GetInput(persona);
                        if (null != pad)
                        {
                            if (pad._GetButtonPressed(CommonGamePad.CommonButtons.BUTTON_B))
                            {
                                Close(null);
                            }
                        }
                    }
                }
            }
        }

        //======================================================================================================

        public override void GameUpdate(UiTimeDelta timeDelta)
        {
            base.GameUpdate(timeDelta);

            // ContentsCallback runs before UpdateCallback each frame and receives the two text
            // widgets plus whether the popup is closing.
            if (null != Data)
            {
                if (null != Data.ContentsCallback)
                {
                    Data.ContentsCallback(m_titleText, m_bodyText, Data.TransitioningOff);
                }
            }

            if (null != Data)
            {
                if (m_data.UpdateCallback != null)
                {
                    Data.UpdateCallback(this, m_data);
                }
            }
        }

        //======================================================================================================

        public override bool Trigger(PopupData data)
        {
            // Everything below reads m_data, not the data parameter.
            base.Trigger(data);

            // Set up title
            if (m_data.TextTitle == null)
            {
                // Only TextTitle is tested; TagTitle is copied as the raw text whenever TextTitle
                // is set.
                m_titleText._SetActive(false);
            }
            else
            {
                m_titleText.rawText = m_data.TagTitle;
                m_titleText.SetTranslation(m_data.TextTitle);
                m_titleText._SetActive(true);
            }

            // Set up body
            if (m_data.TextBody == null)
            {
                m_bodyText._SetActive(false);
            }
            else
            {
                m_bodyText.rawText = m_data.TagBody;
                m_bodyText.SetTranslation(m_data.TextBody);
                m_bodyText._SetActive(true);
            }

            bool bFirstSelection = false;
            // Loop slot i reads PopupData button orderedIndexList[i]; with 0, 1, 2, each slot
            // reads its own option.
            int[] orderedIndexList = new int[] { 0, 1, 2 };
            UiButton[] buttonList = new UiButton[] { m_option1Button, m_option2Button, m_option3Button };
            // PageActions must hold at least three entries, or this indexing throws.
            UiAction[] actionList = new UiAction[] { PageActions[0], PageActions[1], PageActions[2] };
            Engine.UiCommon.SimpleCallback[] callbackList = new Engine.UiCommon.SimpleCallback[] { OnActionOne, OnActionTwo, OnActionThree };

            for (int i = 0; i < 3; ++i)
            {
                int currStage = orderedIndexList[i];
                UiButton currButton = buttonList[i];
                UiAction currAction = actionList[i];
                Engine.UiCommon.SimpleCallback currCallback = callbackList[i];

                // Invalid buttons are hidden, so with only options 1 and 3 valid, buttons one and
                // three show and the middle one stays inactive.
                if (m_data.GetButton(currStage).IsValid)
                {
                    PopupButton currOption = m_data.GetButton(currStage);
                    currButton._SetActive(true);
                    currButton.SetTitleTextTranslated(currOption.Text);


                    // Only a UiAction_DynamicCallback action gets the prompt text and the handler;
                    // other action types are bound to A unchanged.
                    UiAction_DynamicCallback cb = currAction as UiAction_DynamicCallback;
                    if (cb != null)
                    {
                        cb.PromptText = "lng_select";
                        cb.Callback = currCallback;
                    }

                    currButton.SetInputAction(UiInput.EInputType.A, currAction);

                    // Focus goes to the first valid button in slot order; if no button is valid,
                    // nothing is selected.
                    if (bFirstSelection == false)
                    {
                        SetSelected(currButton, false);
                        bFirstSelection = true;
                    }
                }
                else
                {
                    currButton._SetActive(false);
                }
            }

            return true;
        }

        /// <summary>
        /// Runs when option 1's bound action fires. The button's Action takes precedence over its
        /// Callback, and the button's own DismissableByButton flag, not the popup's, decides
        /// whether the popup closes afterwards. OnActionTwo and OnActionThree do the same for
        /// options 2 and 3.
        /// </summary>
        private void OnActionOne()
        {
            PopupButton currOption = m_data.GetButton((int)PopupData.EPopupDataButton.ePopupDataButton_Option1);
            if (null != currOption.Action)
            {
                currOption.Action.PerformAction(this);
            }
            else
            {
                if (null != currOption.Callback)
                {
                    currOption.Callback();
                }
            }

            // Checked even when neither Action nor Callback is set, so a flagged button with no
            // handler still closes the popup.
            if ((currOption.Flags & (int)PopupSystem.EFlags.DismissableByButton) > 0)
            {
                Close(null);
            }
        }

        private void OnActionTwo()
        {
            PopupButton currOption = m_data.GetButton((int)PopupData.EPopupDataButton.ePopupDataButton_Option2);
            if (null != currOption.Action)
            {
                currOption.Action.PerformAction(this);
            }
            else
            {
                if (null != currOption.Callback)
                {
                    currOption.Callback();
                }
            }

            if ((currOption.Flags & (int)PopupSystem.EFlags.DismissableByButton) > 0)
            {
                Close(null);
            }
        }

        private void OnActionThree()
        {
            PopupButton currOption = m_data.GetButton((int)PopupData.EPopupDataButton.ePopupDataButton_Option3);
            if (null != currOption.Action)
            {
                currOption.Action.PerformAction(this);
            }
            else
            {
                if (null != currOption.Callback)
                {
                    currOption.Callback();
                }
            }

            if ((currOption.Flags & (int)PopupSystem.EFlags.DismissableByButton) > 0)
            {
                Close(null);
            }
        }

        //======================================================================================================

    }
}
