using Engine.UiCommon;

namespace Engine.UI
{
    /// <summary>
    /// What one popup shows and does: the page it opens on, its priority in the popup queue, its
    /// texts, up to three buttons and the callbacks its page calls while it is up. Flags holds
    /// PopupSystem.EFlags bits as an int.
    /// </summary>
    public class PopupData
    {
        public enum EPopupDataButton
        {
            ePopupDataButton_Option1,
            ePopupDataButton_Option2,
            ePopupDataButton_Option3,
            ePopupDataButton_Count,
        }

        /// <summary>
        /// The close rules of a popup that blocks its page, in PopupSystem.EFlags bits: Quit closes
        /// it when the game goes back to the press start screen, Blocking when it goes into the
        /// game.
        /// </summary>
        public enum EPopupFlags
        {
            Quit = (int)PopupSystem.EFlags.CloseOnEnterPressStart,
            Blocking = (int)PopupSystem.EFlags.CloseOnTransitionToGame,
        }

        /// <summary>
        /// Closure lets the back button close the popup, as PopupSystem.EFlags.DismissableByButton.
        /// </summary>
        public enum ButtonFlags
        {
            Closure = (int)PopupSystem.EFlags.DismissableByButton,
        }

        /// <summary>
        /// Called every frame the popup is updated, with its title and body texts, so they can
        /// change while it is up.
        /// </summary>
        public delegate void TextCallback(UiText title, UiText body, bool transitioningOff);

        /// <summary>
        /// Called with the popup page showing this data and the data itself.
        /// </summary>
        public delegate void PageCallback(PopupPage page, PopupData data);

        private PopupTrigger m_trigger = null;
        private UiPage m_triggeredPage = null;
        private Player.Persona m_triggeredPersona = null;
        private int m_priority = 0;
        /// <summary>
        /// Popups made without a trigger (errors, a removed pad) show on the small prompt page,
        /// the one with a spinner and an input callback, unless the caller names another.
        /// </summary>
        private int m_pageId = global::UI.PP_PromptSmall.c_pageId;
        private EErrorId m_errorId = EErrorId.Invalid;
        private int m_flags = 0;
        private string m_textTitle = null;
        private string m_tagTitle = null;
        private string m_textBody = null;
        private string m_tagBody = null;
        private bool m_transitioningOff = false;
        private Progression.UnlockDescription m_unlockData = null;
        private TextCallback m_contentsCallback = null;
        private PageCallback m_updateCallback = null;
        private PageCallback m_handleInputCallback = null;
        private PopupButton[] m_buttons = new PopupButton[(int)EPopupDataButton.ePopupDataButton_Count];

        public PopupData()
        {
            for (int i = 0; i < m_buttons.Length; ++i)
            {
                m_buttons[i] = new PopupButton();
            }
        }

        /// <summary>
        /// Takes the page, priority and, for the dialogue and message triggers, the translated texts
        /// and buttons of the trigger asset. Every button built here closes the popup once pressed.
        /// </summary>
        public PopupData(PopupTrigger trigger) : this()
        {
            m_trigger = trigger;

            if (trigger != null)
            {
                m_priority = trigger.Priority;
                m_pageId = trigger.PopupId;

                global::UI.PT_Dialogue dialogue = trigger as global::UI.PT_Dialogue;
                PT_BasicMessage message = trigger as PT_BasicMessage;
                if (dialogue != null)
                {
                    SetTexts(dialogue.TitleText, dialogue.BodyText);
                    SetTriggerButton(0, dialogue.Option1Text, UiInput.EInputType.A, dialogue.OnOption1Event, null);
                    SetTriggerButton(1, dialogue.Option2Text, UiInput.EInputType.B, dialogue.OnOption2Event, null);
                    SetTriggerButton(2, dialogue.Option3Text, UiInput.EInputType.X, dialogue.OnOption3Event, null);
                }
                else if (message != null)
                {
                    SetTexts(message.TitleText, message.BodyText);
                    SetTriggerButton(0, message.ButtonText, UiInput.EInputType.A, null, new SimpleCallback(trigger.OnSimpleDismiss));
                }
            }
        }

        #region Accessors

        public PopupTrigger Trigger
        {
            get { return m_trigger; }
            set { m_trigger = value; }
        }

        public UiPage TriggeredPage
        {
            get { return m_triggeredPage; }
            set { m_triggeredPage = value; }
        }

        public Player.Persona TriggeredPersona
        {
            get { return m_triggeredPersona; }
            set { m_triggeredPersona = value; }
        }

        public int Priority
        {
            get { return m_priority; }
            set { m_priority = value; }
        }

        public int PageId
        {
            get { return m_pageId; }
            set { m_pageId = value; }
        }

        public EErrorId ErrorId
        {
            get { return m_errorId; }
            set { m_errorId = value; }
        }

        public int Flags
        {
            get { return m_flags; }
            set { m_flags = value; }
        }

        public string TextTitle
        {
            get { return m_textTitle; }
            set { m_textTitle = value; }
        }

        public string TagTitle
        {
            get { return m_tagTitle; }
            set { m_tagTitle = value; }
        }

        public string TextBody
        {
            get { return m_textBody; }
            set { m_textBody = value; }
        }

        public string TagBody
        {
            get { return m_tagBody; }
            set { m_tagBody = value; }
        }

        public bool TransitioningOff
        {
            get { return m_transitioningOff; }
            set { m_transitioningOff = value; }
        }

        public Progression.UnlockDescription UnlockData
        {
            get { return m_unlockData; }
            set { m_unlockData = value; }
        }

        public TextCallback ContentsCallback
        {
            get { return m_contentsCallback; }
            set { m_contentsCallback = value; }
        }

        public PageCallback UpdateCallback
        {
            get { return m_updateCallback; }
            set { m_updateCallback = value; }
        }

        /// <summary>
        /// When set, the popup page hands its input to this instead of its own button handling.
        /// </summary>
        public PageCallback HandleInputCallback
        {
            get { return m_handleInputCallback; }
            set { m_handleInputCallback = value; }
        }

        #endregion

        #region Buttons

        /// <summary>
        /// The text is a localisation tag, translated here. The button closes the popup once its
        /// callback has run.
        /// </summary>
        public void SetButton(int index, string text, UiInput.EInputType button, SimpleCallback callback)
        {
            m_buttons[index].Set(text != null ? Localisation.GetTranslation(text) : null, button, null, callback, (int)PopupSystem.EFlags.DismissableByButton);
        }

        public PopupButton GetButton(int index)
        {
            return m_buttons[index];
        }

        /// <summary>
        /// Counts the buttons that were set, wherever they sit.
        /// </summary>
        public int GetNumButtons()
        {
            int count = 0;
            for (int i = 0; i < m_buttons.Length; ++i)
            {
                if (m_buttons[i].IsValid)
                {
                    ++count;
                }
            }
            return count;
        }

        #endregion

        #region Flags

        public void AddFlags(PopupSystem.EFlags flags)
        {
            m_flags |= (int)flags;
        }

        /// <summary>
        /// Replaces every flag with the PopupSystem.EFlags bits given.
        /// </summary>
        public void SetFlags(int flags)
        {
            m_flags = flags;
        }

        public void SetFlags(EPopupFlags flags)
        {
            m_flags = (int)flags;
        }

        public bool HasFlag(PopupSystem.EFlags flag)
        {
            return (m_flags & (int)flag) != 0;
        }

        #endregion

        /// <summary>
        /// The tags are kept beside their translations, as GetError does. An empty tag leaves the
        /// text null, which hides it on the page.
        /// </summary>
        private void SetTexts(string titleTag, string bodyTag)
        {
            m_tagTitle = titleTag;
            m_textTitle = string.IsNullOrEmpty(titleTag) ? null : Localisation.GetTranslation(titleTag);
            m_tagBody = bodyTag;
            m_textBody = string.IsNullOrEmpty(bodyTag) ? null : Localisation.GetTranslation(bodyTag);
        }

        /// <summary>
        /// An option without text is left unset, so the page hides it.
        /// </summary>
        private void SetTriggerButton(int index, string textTag, UiInput.EInputType button, UiAction action, SimpleCallback callback)
        {
            if (!string.IsNullOrEmpty(textTag))
            {
                m_buttons[index].Set(Localisation.GetTranslation(textTag), button, action, callback, (int)PopupSystem.EFlags.DismissableByButton);
            }
        }
    }
}
