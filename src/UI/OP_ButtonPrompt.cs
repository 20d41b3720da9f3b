//=============================================================================
// UI.OP_ButtonPrompt 
//=============================================================================

using System.Collections.Generic;
using Engine.UI;
using UnityEngine;

namespace UI
{
/// <summary>
/// Overlay that shows up to MaxPrompts icon-and-text hints for the inputs the focused UI responds
/// to. Each update it walks the input-handling page stack from the highest priority down. When the
/// top page's selected object changes, it rebuilds m_promptData from actions and overrides, then
/// refreshes the widgets.
/// </summary>
public class OP_ButtonPrompt : Engine.UI.OverlayPage
{
    public static readonly int   c_pageId = Engine.HashUtils.HashString("OP_ButtonPrompt");

    public enum EConstants
    {
        MaxPrompts = 6,
    }

    [Engine.UI.ShowInUiEditor] public Engine.UI.UiTextFixedArray      m_textArray = new Engine.UI.UiTextFixedArray((int)EConstants.MaxPrompts);
    [Engine.UI.ShowInUiEditor] public Engine.UI.UiImageFixedArray      m_imageArray = new Engine.UI.UiImageFixedArray((int)EConstants.MaxPrompts);

    /// <summary>
    /// The object whose prompts are currently built; null forces a rebuild on the next update.
    /// </summary>
    protected GameObject                            m_cachedSelectedObject = null;
    /// <summary>
    /// Prompt text per input type. The first text added for an input is kept until the next rebuild
    /// clears the map.
    /// </summary>
    protected Dictionary<UiInput.EInputType, string>    m_promptData = new Dictionary<UiInput.EInputType, string>();

    //======================================================
    protected override void Awake()
    {
        base.Awake ();

    }


    public override int GetPageId()
    {
        return c_pageId;
    }

    public override void Open(Engine.UI.UiPage originatorPage)
    {
        base.Open(originatorPage);

        RefreshActivePrompts();
    }

    public override void Close(Engine.UI.UiPage causativePage, bool force = false)
    {
        base.Close(causativePage, force);
    }

    public override void GameUpdate( UiTimeDelta timeDelta )
    {
        base.GameUpdate( timeDelta );

        // scan page hierarchy for button prompt data
        UiPage current = EngineUiModule.Instance().GetHighestPriorityPageWithInputHandling();
        // Only the first, highest-priority page runs the cache check, because every path through
        // it sets one of these two flags. On a change, isTopPage stays true for the rest of the
        // walk, so every lower page also adds prompts. On no change, the walk adds nothing and the
        // shown prompts stay. Example: selection moves from button X to Y, the data is cleared,
        // and then Y's actions, its page's actions and overrides, then lower pages fill the map.
        bool isTopPage = false;
        bool sameAsCache = false;
        while (current != null)
        {
            // uncover active handlers - only need to do this once as we will only consider the active "selectable"
            if (isTopPage == false && sameAsCache == false)
            {
                // The compared object is the active, interactable selectable, or the page's own
                // GameObject when there is none.
                if (current.CurrentSelectable != null && current.CurrentSelectable.IsInteractable() && current.CurrentSelectable.IsActive() )
                {
                    if (current.CurrentSelectable.gameObject != m_cachedSelectedObject)
                    {
                        m_cachedSelectedObject = current.CurrentSelectable.gameObject;
                        m_promptData.Clear();
                        isTopPage = true;
            }
                    else
                {
                        sameAsCache = true;
                    }
            }
                else if( current.gameObject != m_cachedSelectedObject )
            {
                    m_cachedSelectedObject = current.gameObject;
                m_promptData.Clear();
                    isTopPage = true;
                }
                else
                {
                    sameAsCache = true;
                }
            }

            // process the button handlers
            if (isTopPage == true)
            {
                if (current.CurrentSelectable != null)
                {
                    // first of all check for specific UIButtons
                    UiButton btn = current.CurrentSelectable as UiButton;
                    if (btn != null)
                    {
                        ProcessButtonHandler(btn.GetActions());
                    }
                    else
                    {
                        // now try UiListDescription
                        UiListDescription menu = current.CurrentSelectable as UiListDescription;
                        if (menu != null)
                        {
                            ProcessButtonHandler(menu.GetActions());
                        }
                    }
                }

                // Page actions come after the selectable's actions and before overrides, so for
                // each input the selectable wins, then page actions, then overrides, then lower
                // pages.
                ProcessButtonHandler(current.GetActions());
                ProcessButtonOverrides(current);
            }

            // traverse the stack
            current = EngineUiModule.Instance().GetNextPageWithInput(current);
        }

        if (isTopPage)
        {
            RefreshActivePrompts();
        }

        // With an empty stack neither flag is set, so the cache is cleared and the next page to
        // appear triggers a rebuild.
        if (!isTopPage && !sameAsCache)
        {
            m_cachedSelectedObject = null;
        }
    }

    public override Engine.CameraID GetCameraId()
    {
        return Engine.UI.EngineUiModule.Instance().GetCurrentCamera();
    }

    /// <summary>
    /// Clearing the cache makes the next GameUpdate treat the top page as changed and rebuild.
    /// </summary>
    public void SetDirty()
    {
        m_cachedSelectedObject = null;
    }

    /// <summary>
    /// Fills widget slots in dictionary enumeration order, keeping only prompts that have both
    /// non-empty text and an icon. In game, icons are looked up for the current player; otherwise a
    /// null persona is passed. Example: three keys, one without an icon, use slots 0 and 1, and
    /// slots 2 to 5 are hidden and emptied.
    /// </summary>
    protected void RefreshActivePrompts()
    {
        int activatedPrompts = 0;

        // update UI
        Dictionary<UiInput.EInputType, string>.KeyCollection.Enumerator buttonEnumerator = m_promptData.Keys.GetEnumerator();
        while (buttonEnumerator.MoveNext())
        {
            string text = m_promptData[buttonEnumerator.Current];
            Sprite image = null;

            Player.Persona persona = null;
            if ((Engine.GameStateManager.Instance().InGame) && (EngineUiModule.Instance().CurrentPlayer != null))
            {
                persona = EngineUiModule.Instance().CurrentPlayer;
            }

            UiKeyIconData data = UiInputProperties.GetButtonIcon(persona, buttonEnumerator.Current);
            if (data != null && data.IconSprite != null)
            {
                image = data.IconSprite;
            }

            // Once MaxPrompts slots are filled, the remaining keys are still enumerated but not
            // shown.
            if (activatedPrompts < (int)EConstants.MaxPrompts)
            {
                bool visible = (image != null) && (text != null && text.Length > 0);
                if (visible == true)
                {
                    m_textArray[activatedPrompts].text = text;
                    m_imageArray[activatedPrompts].sprite = image;
                    m_textArray[activatedPrompts]._SetActive(true);
                    m_imageArray[activatedPrompts]._SetActive(true);
                    ++activatedPrompts;
                }
            }
        }

        for (int i = activatedPrompts; i < (int)EConstants.MaxPrompts; ++i)
        {
            m_textArray[i]._SetActive(false);
                m_textArray[i].text = string.Empty;
            m_imageArray[i]._SetActive(false);
            m_imageArray[i].sprite = null;
        }
    }

    /// <summary>
    /// actions is indexed by input type value, so actions[i] supplies the prompt for EInputType i.
    /// Shorter arrays cover only their first inputs, and inputs already in the map keep their text.
    /// </summary>
    protected void ProcessButtonHandler(UiAction[] actions)
    {
        if (actions != null)
        {
            for (int i = 0; i < UiInput.EInputType_Count; ++i)
            {
                UiInput.EInputType key = (UiInput.EInputType)i;
                if (!m_promptData.ContainsKey(key))
                {
                    if (actions.Length > i && actions[i] != null && actions[i].PromptText != null && actions[i].PromptText.Length > 0)
                    {
                        m_promptData.Add(key, actions[i].PromptText);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Overrides only fill inputs that no earlier action claimed, so a page's overrides rank below
    /// its actions.
    /// </summary>
    protected void ProcessButtonOverrides(UiPage page)
    {
        if (page != null)
        {
            for (int i = 0; i < UiInput.EInputType_Count; ++i)
            {
                UiInput.EInputType key = (UiInput.EInputType)i;
                if (!m_promptData.ContainsKey(key))
                {
                    string text = page.GetPromptOverride(key);
                    if (!string.IsNullOrEmpty(text))
                    {
                        m_promptData.Add(key, text);
                    }
                }
            }
        }
    }
}
}
