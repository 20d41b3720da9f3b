/*
 * Shows input prompts, each a button icon plus text, for whichever UI element has focus, and
 * defines two prompt widgets. ButtonPromptController walks the input-handling pages on each
 * update. It rebuilds its input-type-to-text map only when the focused object changes, then lays
 * out a fixed pool of ButtonPromptInstance children from right to left. ButtonPromptInstance only
 * pushes a sprite and a string into its Image and Text. UiSimpleButtonPrompt holds one prompt
 * copied from a PopupButton and keeps either its action or its callback.
 */
using Engine.UI;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Player;

namespace UI
{
    public class ButtonPromptController : UiControl
    {
        // Data to render
        protected static readonly uint MaxPrompts = 5;
        [ShowInUiEditor]
        public float BufferWidth = 0.0f;
        [ShowInUiEditor]
        public ButtonPromptInstance InstancePrefab;
        /// <summary>
        /// Pool of prompt widgets, filled once in Awake and reused. Index order is layout order,
        /// starting from the right edge.
        /// </summary>
        protected List<ButtonPromptInstance> m_prompts = new List<ButtonPromptInstance>();

        /// <summary>
        /// Object whose prompts are currently shown: the focused selectable, or the page itself
        /// when it has no usable selectable. Comparing against it is what skips the rebuild on
        /// unchanged frames.
        /// </summary>
        protected GameObject m_cachedSelectedObject = null;

        /// <summary>
        /// Prompt text for each input type, collected from the focused button and from every page.
        /// The first writer wins.
        /// </summary>
        protected Dictionary<UiInput.EInputType, string> m_promptData = new Dictionary<UiInput.EInputType, string>();

        public override void Awake()
        {
            base.Awake();

            // Without a prefab no pool is built, so m_prompts stays empty.
            if (InstancePrefab == null)
            {
                return;
            }

            for (uint i = 0; i < MaxPrompts; i++)
            {
                ButtonPromptInstance prompt = Instantiate<ButtonPromptInstance>(InstancePrefab);
                // Passing false keeps the prefab's local layout instead of preserving its world
                // position. Zero scale hides the widget until it is first shown.
                prompt.transform.SetParent(this.transform, false);
                prompt.transform.localScale = Vector3.zero;
                m_prompts.Add(prompt);
            }
        }

        public override void _Update()
        {
            base._Update();

            UiPage page = EngineUiModule.Instance().GetHighestPriorityPageWithInputHandling();
            // bHasSelectable means focus changed this frame and the prompt data must be rebuilt;
            // bAlreadySelected means focus is unchanged. Exactly one of them is set after the
            // first page, so only the highest-priority page decides.
            bool bHasSelectable = false, bAlreadySelected = false;

            while (page != null)
            {
                // This block runs only for the first page, because after it one flag is always
                // true.
                if ((bHasSelectable == false) && (bAlreadySelected == false))
                {
                    if ((page.CurrentSelectable != null) && (page.CurrentSelectable.IsInteractable()) && (page.CurrentSelectable.IsActive()))
                    {
                        if (page.CurrentSelectable.gameObject != m_cachedSelectedObject)
                        {
                            m_cachedSelectedObject = page.CurrentSelectable.gameObject;
                            m_promptData.Clear();
                            bHasSelectable = true;
                        }
                        else bAlreadySelected = true;
                    }
                    else if (page.gameObject != m_cachedSelectedObject)
                    {
                        m_cachedSelectedObject = page.gameObject;
                        m_promptData.Clear();
                        bHasSelectable = true;
                    }
                    else bAlreadySelected = true;
                }

                // During a rebuild every page in the chain adds prompts, the focused button's
                // before its page's. Because processButtonHandler never overwrites,
                // higher-priority pages take precedence.
                if (bHasSelectable == true)
                {
                    if (page.CurrentSelectable != null)
                    {
                        UiButton button = page.CurrentSelectable.GetComponent<UiButton>();
                        if (button != null)
                        {
                            processButtonHandler(button.GetActions());
                        }
                    }

                    processButtonHandler(page.GetActions());
                }

                page = EngineUiModule.Instance().GetNextPageWithInput(page);
            }

            if (bHasSelectable)
            {
                RefreshActivePrompts();
            }
            
            // No page had input at all. Forgetting the cached object makes the next page that
            // appears trigger a rebuild, while the current prompts are left as they were.
            if ((bHasSelectable == false) && (bAlreadySelected == false))
            {
                m_cachedSelectedObject = null;
            }
        }

        /// <summary>
        /// Lays out visible prompts from the right. With a prefab width of 100 and BufferWidth 10,
        /// the first is centred at x -50, the second at -160 and the third at -270. Unused pool
        /// entries are deactivated.
        /// </summary>
        protected void RefreshActivePrompts()
        {
            int numPromptsActive = 0;
            float promptX = 0.0f;
            float promptWidth = (InstancePrefab.transform as RectTransform).rect.width;

            //iterate over m_promptData and present them
            foreach(var prompt in m_promptData)
            {
                string text = m_promptData[prompt.Key];
                // The icon lookup passes a null persona here, unlike UiSimpleButtonPrompt.Set,
                // which passes one.
                UiKeyIconData iconData = UiInputProperties.GetButtonIcon(null, prompt.Key, true);
                Sprite sprite = null;

                if(iconData != null && iconData.IconSprite != null)
                {
                    sprite = iconData.IconSprite;
                }

                ButtonPromptInstance promptInstance = null;
                // Entries past the pool size are ignored. An entry without an icon or text does
                // not use up a slot, so later entries move into it.
                if (numPromptsActive < m_prompts.Count)
                {
                    promptInstance = m_prompts[numPromptsActive];

                    bool bShowPrompt = (sprite != null) && (text != null) && (text.Length > 0);

                    if(bShowPrompt)
                    {
                        numPromptsActive++;

                        promptInstance.SetButtonIcon(sprite);
                        promptInstance.SetButtonPrompt(text);
                        promptInstance.transform.localScale = Vector3.one;
                        promptInstance._SetActive(true);
                        RectTransform promptRectTransform = promptInstance.transform as RectTransform;
                        Vector2 anchoredPosition = promptRectTransform.anchoredPosition;
                        anchoredPosition.x = -1.0f * (promptX + (promptWidth / 2.0f));
                        promptRectTransform.anchoredPosition = anchoredPosition;
                        promptX += promptWidth + BufferWidth;
                    }
                }
            }

            for (int i = numPromptsActive; i < m_prompts.Count; i++)
            {
                m_prompts[i]._SetActive(false);
            }
        }

        /// <summary>
        /// Reads actions as an array indexed by input type value. A shorter array contributes
        /// nothing for the higher types, and null or empty prompt text is skipped.
        /// </summary>
        protected void processButtonHandler(UiAction[] actions)
        {
            if(actions != null)
            {
                for (int i = 0; i < UiInput.EInputType_Count; i++)
                {
                    UiInput.EInputType promptType = (UiInput.EInputType)i;
                    //don't replace prompt types -- if they have being added by previous handler then they were 
                    //set in places where they may have preference (e.g. game prompts vs member view)
                    if (!m_promptData.ContainsKey(promptType) && (actions.Length > i) && (actions[i] != null) && actions[i].PromptText != null && actions[i].PromptText.Length > 0)
                    {
                        m_promptData.Add(promptType, actions[i].PromptText);
                    }
                }
            }
        }

        //an escape path that avoids having to do a ping pong between game and frontend to make this update
        public void SetDirty()
        {
            // A null cache never matches a page or selectable object, so the next _Update with a
            // page rebuilds and refreshes the prompts.
            m_cachedSelectedObject = null;
        }
    }

    public class ButtonPromptInstance : UiControl
    {
        [ShowInUiEditor]
        public Text m_promptText;
        [ShowInUiEditor]
        public Image m_buttonSprite;

        public void SetButtonIcon(Sprite sprite)
        {
            m_buttonSprite.sprite = sprite;
        }

        public void SetButtonPrompt(string prompt)
        {
            m_promptText.text = prompt;
        }
    }

    /// <summary>
    /// A UI element to display a simple footer-style button prompt in the UI.
    /// Intended to be a prefab component stored as a child in the footer component.
    /// </summary>
    public class UiSimpleButtonPrompt : Engine.UI.UiControl
    {
        #region Public Methods
        public bool Valid { get { return m_valid; } }
        public Engine.UI.UiInput.EInputType InputId { get { return m_inputId; } }
        public Engine.UI.UiAction Action { get { return m_action; } }
        public Engine.UiCommon.SimpleCallback Callback { get { return m_callback; } }
        public int Flags { get { return m_flags; } }

        /// <summary>
        /// Hides the prompt and drops its action, callback and flags. InputId keeps its last value.
        /// </summary>
        public void Set()
        {
            _SetActive(false);
            m_valid = false;
            m_action = null;
            m_callback = null;
            m_flags = 0;
        }

        /// <summary>
        /// Action takes precedence over Callback, so at most one of them is kept. If no icon is
        /// found for the button, the previously assigned sprite stays.
        /// </summary>
        public void Set(Engine.UI.PopupButton button, Persona persona)
        {
            _SetActive(true);
            m_valid = true;

            m_inputId = button.Button;
            if (button.Action != null)
            {
                m_action = button.Action;
                m_callback = null;
            }
            else if (button.Callback != null)
            {
                m_callback = button.Callback;
                m_action = null;
            }
            else
            {
                m_callback = null;
                m_action = null;
            }

            m_flags = button.Flags;

            m_text.SetTranslation(button.Text, true);

            UiKeyIconData icon = Engine.UI.UiInputProperties.GetButtonIcon(persona, button.Button, false);
            if (icon != null && icon.IconSprite != null)
            {
                m_icon.sprite = icon.IconSprite;
            }
        }
        #endregion

        #region Public Data
        [Engine.UI.ShowInUiEditor]
        public Engine.UI.UiText m_text;
        [Engine.UI.ShowInUiEditor]
        public Engine.UI.UiImage m_icon;
        #endregion

        #region Private Data
        private bool m_valid = false;
        private Engine.UI.UiInput.EInputType m_inputId;
        private Engine.UI.UiAction m_action = null;
        private Engine.UiCommon.SimpleCallback m_callback = null;
        private int m_flags = 0;
        #endregion
    }
}
