using Engine.UiCommon;

namespace Engine.UI
{
    /// <summary>
    /// One choice on a popup: the translated text shown, the pad button that answers it, and what
    /// it does, an action (tried first) or a callback. Flags holds PopupSystem.EFlags bits; a button
    /// with DismissableByButton closes the popup once pressed.
    /// </summary>
    public class PopupButton
    {
        private bool m_isValid = false;
        private string m_text = null;
        private UiInput.EInputType m_button = UiInput.EInputType.A;
        private UiAction m_action = null;
        private SimpleCallback m_callback = null;
        private int m_flags = 0;

        public bool IsValid
        {
            get { return m_isValid; }
        }

        public string Text
        {
            get { return m_text; }
        }

        public UiInput.EInputType Button
        {
            get { return m_button; }
        }

        public UiAction Action
        {
            get { return m_action; }
        }

        public SimpleCallback Callback
        {
            get { return m_callback; }
        }

        public int Flags
        {
            get { return m_flags; }
            set { m_flags = value; }
        }

        public void Set(string text, UiInput.EInputType button, UiAction action, SimpleCallback callback, int flags)
        {
            m_isValid = true;
            m_text = text;
            m_button = button;
            m_action = action;
            m_callback = callback;
            m_flags = flags;
        }
    }
}
