namespace Engine
{
    using System;
    using System.Threading;
    using UI;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Serialized from the boot config; m_exceptions holds message prefixes whose popups are
    /// suppressed.
    /// </summary>
    [Serializable]
    public class ErrorHandlerOptions
    {
        [SerializeField] private bool m_popupOnAssert;
        [SerializeField] private bool m_popupOnError;
        [SerializeField] private bool m_popupOnException;
        [SerializeField] private bool m_popupOnWarning;
        [SerializeField] private bool m_canPass = true;
        [SerializeField] private bool m_canSuppress = true;
        [SerializeField] private bool m_pauseOnPopup = true;
        
        [SerializeField] private StringArray m_exceptions = new StringArray(0);

        #region Properties
        public bool CanPass { get { return m_canPass; } set { m_canPass = value; } }
        public bool CanSuppress { get { return m_canSuppress; } set { m_canSuppress = value; } }
        public bool PauseOnPopup { get { return m_pauseOnPopup; } set { m_pauseOnPopup = value; } }
        public bool PopupOnAssert { get { return m_popupOnAssert; } set { m_popupOnAssert = value; } }
        public bool PopupOnError { get { return m_popupOnError; } set { m_popupOnError = value; } }
        public bool PopupOnException { get { return m_popupOnException; } set { m_popupOnException = value; } }
        public bool PopupOnWarning { get { return m_popupOnWarning; } set { m_popupOnWarning = value; } }
        public StringArray Exceptions { get { return m_exceptions; } set { m_exceptions = value; } }
        #endregion
    }

    public class ErrorDescription
    {
        public LogType m_type;
        public string m_error;
        public string m_stackTrace;
        public string m_levelName;
        public string m_stateName;
    }

    /// <summary>
    /// Turns chosen Unity log types into a blocking popup with Continue and Suppress, pausing the
    /// editor if configured; only one error is shown at a time.
    /// </summary>
    public class ErrorHandler : GameModule
    {
        private bool m_blocking;
        private ErrorDescription m_errorDescription;
        private Thread m_mainThread;
        private ErrorHandlerOptions m_options;

        public ErrorHandlerOptions Options
        {
            get { return m_options; }
            set { m_options = value; }
        }

        private static ErrorHandler s_instance = null;

        public static ErrorHandler Instance() { return s_instance; }
        
        #region GameModule
        public override void Initialise()
        {
            s_instance = this;

            // Store main thread, this is required because Unity's Debug.Break() internally calls Internal_Break().
            // This is a very nasty function that will terminate anything not running on the main thread.
            m_mainThread = Thread.CurrentThread;

            LoadOptions();

            Application.logMessageReceivedThreaded += HandleLog;
        }

        public void LoadOptions()
        {
            BootConfig bootConfig = BootConfig.Instance;

            // IMPORTANT:
            // even if the platform, debug mode is disabled we still need to load the options (even if we do not use it),
            // because Assert/Check macros still rely on performing an exception. 

            m_options = bootConfig.ErrorHandlerOptions;
        }

        public override void OnGameManagerDestroy()
        {
            Application.logMessageReceivedThreaded -= HandleLog;
            s_instance = null;
        }

        public override void Update()
        {
            if (!m_blocking && m_errorDescription != null)
            {
                // If there is an unreported error, then block the game.
                Block(m_errorDescription);
            }
        }
        #endregion

        /// <summary>
        /// Continue needs CanPass, and Suppress needs both CanPass and CanSuppress; with CanPass
        /// off the popup has no button to dismiss it.
        /// </summary>
        public void Block(ErrorDescription error)
        {
            if (m_blocking) return;

            // format message for display purposes.
            string message = string.Format("[{0}] {1}\n\nCurrent State : {2}\nCurrent Level : {3}\n\nCall Stack :\n{4}",
                error.m_type, error.m_error, error.m_stateName, error.m_levelName, error.m_stackTrace);

            UiCommon.SimpleCallback continueCallback = null;
            UiCommon.SimpleCallback suppressCallback = null;
            if (m_options.CanPass)
            {
                continueCallback = CallbackContinue;
                if (m_options.CanSuppress)
                {
                    suppressCallback = CallbackSuppress;
                }
            }

            // trigger a popup
            PopupData popupData = new PopupData();
            popupData.Priority = 1000;
            popupData.PageId = global::UI.PP_PromptError.c_pageId;
            popupData.TextTitle = "Assert";
            popupData.TextBody = message;

            if (continueCallback != null)
                popupData.SetButton(0, "Continue", UiInput.EInputType.A, continueCallback);
            if (suppressCallback != null)
                popupData.SetButton(1, "Suppress", UiInput.EInputType.Y, suppressCallback);

            // Blocking only starts if the popup system accepted the popup; otherwise Update
            // retries every frame while m_errorDescription is set.
            if (PopupSystem.Trigger(popupData, null))
            {
                m_blocking = true;

                if (m_options.PauseOnPopup)
                {
                    // Must run on the main thread; see Initialise.
                    Debug.Break();
                }
            }
        }

        public void CallbackContinue()
        {
            Unblock();
        }

        public void CallbackSuppress()
        {
            // Suppression stores the message text, so later messages starting with it are ignored
            // until options are reloaded.
            AddException(m_errorDescription);
            Unblock();
        }

        public void AddException(ErrorDescription error)
        {
            // Existing prefixes already cover the message, so no duplicate is added.
            if (IsException(error))
                return;

            StringArray exceptions = m_options.Exceptions;

            int count = exceptions.Length;
            int length = count + 1;

            // The array grows by one on each call, copying the old entries, e.g. 3 entries become
            // 4 with the new message last.
            m_options.Exceptions = new StringArray(length);

            for (int n = 0; n < count; ++n)
            {
                m_options.Exceptions[n] = exceptions[n];
            }

            m_options.Exceptions[count] = error.m_error;
        }

        public bool IsException(ErrorDescription error)
        {
            StringArray exceptions = m_options.Exceptions;

            int count = exceptions.Length;

            // Matches a stored entry as a prefix of the error: only the first exceptions[n].Length
            // characters are compared, so an empty entry matches every error.
            for (int n = 0; n < count; ++n)
            {
                int length = exceptions[n].Length;
                bool match = string.Compare(exceptions[n], 0, error.m_error, 0, length) == 0;

                if (match)
                    return true;
            }

            return false;
        }

        public void Unblock()
        {
            if (m_blocking)
            {
                PopupSystem.Instance().Close = true;
                m_errorDescription = null;
                m_blocking = false;
            }
        }

        /// <summary>
        /// Strips "&lt;c...&gt;" and "&lt;/c...&gt;" tag pairs, the colour markup added around log
        /// text, one opening and one closing per pass, e.g. "&lt;color=#fff&gt;Foo&lt;/color&gt;x"
        /// gives "Foox".
        /// </summary>
        public string ImproveLogString(string logString)
        {
            string ret = logString;

            while (true)
            {
                if (string.IsNullOrEmpty(ret))
                    break;

                int startOffset = ret.IndexOf("<c");
                if (startOffset < 0)
                    break;

                int endOffset = ret.IndexOf(">", startOffset);
                if (endOffset <= 0)
                    break;

                ret = ret.Remove(startOffset, endOffset - startOffset + 1);

                startOffset = ret.IndexOf("</c");
                if (startOffset < 0)
                    break;

                endOffset = ret.IndexOf(">", startOffset);
                if (endOffset <= 0)
                    break;

                ret = ret.Remove(startOffset, endOffset - startOffset + 1);
            }

            return ret;
        }

        public string ImproveCallStack(string stackTrace)
        {
            // Here we do various things in order to improve the readability of the stack trace before displaying it.
            // At the moment we simply extract the filename and concatenate it with the sorce line number.
            // Example :
            // '... at (wherever)/filename.ext (50201,123)' becomes '... at (wherever) [ filename.ext (50201,123) ]'

            string remaining = stackTrace;
            string ret = string.Empty;

            while (true)
            {
                int indexEndOfline = remaining.IndexOf("\n");
                // A trailing fragment with no newline is dropped, as is everything after an empty
                // line, because an index of 0 also stops the loop.
                if (indexEndOfline <= 0)
                    break;

                string line = remaining.Substring(0, indexEndOfline);

                int lineInfoIndex = line.IndexOf("(at ");
                if (lineInfoIndex == -1)
                {
                    ret = string.Format("{0}{1}\n", ret, line);
                }
                else
                {
                    // remove file prefix, which is a waste of horizontal screen real estate and otherwise meaningless - if we really needed it we can always derive the name
                    // from the call-stack.
                    int lastSurroundSlash = line.LastIndexOf("/");

                    // Keeps the text before "(at ", minus the space in front of it.
                    string prefix = line.Substring(0, lineInfoIndex - 1);
                    string filenameAndLine = line.Substring(lastSurroundSlash + 1, line.Length - lastSurroundSlash + 1 - 3);
                    
                    ret = string.Format("{0}{1}   [ {2} ]\n", ret, prefix, filenameAndLine);
                }

                if (indexEndOfline + 1 >= remaining.Length)
                    break;

                remaining = remaining.Substring(indexEndOfline + 1);
            }


            return ret;
        }

        private void HandleLog(string logString, string stackTrace, LogType type)
        {
            // Only one error is held at a time; later logs are ignored until the current one is
            // continued or suppressed.
            if (m_blocking || m_errorDescription != null)
                return;

            bool popup = false;
            switch (type)
            {
                case LogType.Error:
                    popup = m_options.PopupOnError;
                    break;
                case LogType.Exception:
                    popup = m_options.PopupOnException;
                    break;
                case LogType.Assert:
                    popup = m_options.PopupOnAssert;
                    break;
                case LogType.Warning:
                    popup = m_options.PopupOnWarning;
                    break;
            }

            if (popup)
            {
                ErrorDescription description = new ErrorDescription();
                description.m_type = type;
                // Level and state are read from whatever thread logged, which may not be the main
                // thread.
                description.m_stackTrace = ImproveCallStack(stackTrace);
                description.m_error = ImproveLogString(logString);
                description.m_levelName = LevelLoadingContext.Instance().LevelName;
                description.m_stateName = GameStateManager.Instance().GetCurrentGameState().GetType().ToString();

                if (!IsException(description))
                {
                    // defer this task until update
                    m_errorDescription = description;

                    // When in deferred mode, the handler simply updates m_errorDescription with what it expects to display.
                    // Until m_errorDescription is null it cannot be overwritten, this is so we can still call the handler directly in
                    // cases where we do not want to defer (in Update() above we check for null and blocks the game if an error has elapsed).

                    // Why defer? Threads. If a log is called from a physics thread, then our call to Debug.Break will be called from that thread providing undefined behaviour
                    // in the best case, or a crash in the worst case (Unity now checks for this).

                    // similarily, could occur in our own threads, though Debug.Break would likely not be called (this would occur if the programmer has paused the game
                    // knowing that an assert would be triggered.

                    if (m_mainThread.Equals(Thread.CurrentThread))
                    {
                        // Not deferred - in this case we can assume we are running on the main thread (the thread that the assert handler was initialised from) to be safe.
                        Block(description);
                    }
                }
            }
        }
    }
}
