/*
 * Error prompt popup showing a title, body and either a single prompt or a left and right pair,
 * chosen by how many buttons the PopupData holds. Trigger configures the prompts. While the page
 * is on, GameHandleInput polls input and runs the Action or Callback of each valid prompt whose
 * button was pressed. It closes the popup when a fired prompt is dismissable, or when B is pressed
 * and the popup itself is dismissable. GameUpdate forwards each frame to the data's contents and
 * update callbacks, and Open and Close keep the data's TransitioningOff flag in step.
 */
using Engine;
using UI;
using Engine.UI;
using UnityEngine;

namespace UI
{
    public class PP_PromptError : PopupPage
    {
        // Exposed in the UI editor.

        [ShowInUiEditor] public UiText      m_titleText = null;
        [ShowInUiEditor] public UiText      m_bodyText = null;
        [ShowInUiEditor] public UiSimpleButtonPrompt m_singlePrompt = null;
        [ShowInUiEditor] public UiSimpleButtonPrompt m_leftPrompt = null;
        [ShowInUiEditor] public UiSimpleButtonPrompt m_rightPrompt = null;

        //======================================================================================================

        public static readonly int c_pageId = HashUtils.HashString("PP_PromptError");
        public override int GetPageId()
        {
            return c_pageId;
        }

        //======================================================================================================

        public override void Open(UiPage originatorPage)
        {
            base.Open(originatorPage);

            if (Data != null)
            {
                Data.TransitioningOff = false;
            }
        }

        public override void Close(UiPage causativePage, bool force = false)
        {
            if (Data != null)
            {
                // Raised before base.Close so updates during the closing transition pass true to
                // ContentsCallback.
                Data.TransitioningOff = true;
            }
            
            base.Close(causativePage, force);
        }

        //======================================================================================================

        public override void GameHandleInput(Player.Persona persona)
        {
            // Input is read only in eState_On; in any other state the method does nothing.
            if (State == EState.eState_On)
            {
                // Uses the pad from GetAnyInput and ignores the persona argument.
                UiGamePad input = GameInputModule.Instance().GetAnyInput().UiGamePad;
                if (null != input)
                {
                    bool bClose = false;

                    if (m_singlePrompt.Valid)
                    {
                        // UiInput.c_inputButtonId turns the prompt's input ID into a gamepad
                        // button ID, where -1 means there is no gamepad button.
                        int singleID = UiInput.c_inputButtonId[(int)m_singlePrompt.InputId];
                        bool bFailed = false;

                        // The -1 test comes first, so an unmapped ID is never cast and passed to
                        // _GetButtonPressed, and that prompt cannot fire from the pad.
                        if ((singleID != -1) && (input._GetButtonPressed((CommonGamePad.CommonButtons)singleID)))
                        {
                            // bFailed here means the mapped button was pressed this frame.
                            bFailed = true;
                        }

                        if (bFailed)
                        {
                            if (null != m_singlePrompt.Action)
                            {
                                // PerformAction is passed null rather than this page.
                                m_singlePrompt.Action.PerformAction(null);
                                // bClose is set only after a handler ran; a prompt with neither
                                // Action nor Callback leaves the popup open.
                                bClose = ((m_singlePrompt.Flags & (int)PopupSystem.EFlags.DismissableByButton) != 0);
                            }
                            else
                            {
                                if (null != m_singlePrompt.Callback)
                                {
                                    m_singlePrompt.Callback();
                                    bClose = ((m_singlePrompt.Flags & (int)PopupSystem.EFlags.DismissableByButton) != 0);
                                }
                            }
                        }
                    }

                    // Prompts are checked single, then left, then right; if several fire in the
                    // same frame, the last one to run decides bClose.
                    if (m_leftPrompt.Valid)
                    {
                        int currLeftID = UiInput.c_inputButtonId[(int)m_leftPrompt.InputId];
                        bool bLeftFailed = false;

                        if ((currLeftID != -1) && (input._GetButtonPressed((CommonGamePad.CommonButtons)currLeftID)))
                        {
                            bLeftFailed = true;
                        }

                        if (bLeftFailed)
                        {
                            if (null != m_leftPrompt.Action)
                            {
                                m_leftPrompt.Action.PerformAction(null);
                                bClose = ((m_leftPrompt.Flags & (int)PopupSystem.EFlags.DismissableByButton) != 0);
                            }
                            else
                            {
                                if (null != m_leftPrompt.Callback)
                                {
                                    m_leftPrompt.Callback();
                                    bClose = ((m_leftPrompt.Flags & (int)PopupSystem.EFlags.DismissableByButton) != 0);
                                }
                            }
                        }
                    }

                    if (m_rightPrompt.Valid)
                    {
                        int currRightID = UiInput.c_inputButtonId[(int)m_rightPrompt.InputId];
                        bool bRightFailed = false;

                        if ((currRightID != -1) && (input._GetButtonPressed((CommonGamePad.CommonButtons)currRightID)))
                        {
                            bRightFailed = true;
                        }

                        if (bRightFailed)
                        {
                            if (null != m_rightPrompt.Action)
                            {
                                m_rightPrompt.Action.PerformAction(null);
                                bClose = ((m_rightPrompt.Flags & (int)PopupSystem.EFlags.DismissableByButton) != 0);
                            }
                            else
                            {
                                if (null != m_rightPrompt.Callback)
                                {
                                    m_rightPrompt.Callback();
                                    bClose = ((m_rightPrompt.Flags & (int)PopupSystem.EFlags.DismissableByButton) != 0);
                                }
                            }
                        }
                    }

                    if (true == bClose)
                    {
                        // Closing waits until all three prompts were checked, so every pressed
                        // prompt's handler runs before the popup closes.
                        Close(null);
                    }

                    // Separate from the prompt flags: the popup's own DismissableByButton flag
                    // lets B close it.
                    if (null != m_data && (m_data.Flags & (int)PopupSystem.EFlags.DismissableByButton) > 0)
                    {
                        if (input._GetButtonPressed(CommonGamePad.CommonButtons.BUTTON_B))
                        {
                            Close(null);
                        }
                    }
                }
            }
        }

        //======================================================================================================

        public override void GameUpdate(UiTimeDelta timeDelta)
        {
            base.GameUpdate(timeDelta);

            // ContentsCallback receives the two text widgets and the closing flag before
            // UpdateCallback runs.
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
            base.Trigger(data);

            // Set up title
            if (m_data.TextTitle == null)
            {
                // A null TextTitle hides the widget even if TagTitle is set.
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

            
            // Set up buttons
            int numButtons = m_data.GetNumButtons();

            // A count of 0 resets all prompts, 1 gives option 1 to the single prompt, and 2 puts
            // option 1 left and option 2 right; a count above 2 matches no case and leaves the
            // prompts as they were.
            switch(numButtons)
            {
                case 0:
                    m_singlePrompt.Set();
                    m_leftPrompt.Set();
                    m_rightPrompt.Set();
                    break;
                
                case 1:
                    m_leftPrompt.Set();
                    m_rightPrompt.Set();          

                    // The persona comes from the data parameter, while the button comes from
                    // m_data.
                    m_singlePrompt.Set(m_data.GetButton((int)PopupData.EPopupDataButton.ePopupDataButton_Option1), data.TriggeredPersona);
                    break;
                
                case 2:
                    m_singlePrompt.Set();

                    m_leftPrompt.Set(m_data.GetButton((int)PopupData.EPopupDataButton.ePopupDataButton_Option1), data.TriggeredPersona);
                    m_rightPrompt.Set(m_data.GetButton((int)PopupData.EPopupDataButton.ePopupDataButton_Option2), data.TriggeredPersona);
                    break;          
            }
                     
            // Returns true for every button count.
            return true;
        }
    }
}
