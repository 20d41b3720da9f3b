using System.Collections.Generic;
using UnityEngine;

namespace Engine.UI
{
    /// <summary>
    /// The list control of a page: its rows, the scrolling list that shows entries in them, and the
    /// actions its entries take. When it is the page's current selectable, the current entry gets
    /// the pad first, then up and down move through the entries (at either end the press goes on
    /// to the page's navigation), then a pressed button runs its action. Like UiButton it can swap
    /// between named action sets taken from UiInputMappingOverride components.
    /// </summary>
    public class UiListDescription : UiSelectable
    {
        [ShowInUiEditor]
        public ListEntry[] m_listEntries = new ListEntry[0];

        /// <summary>
        /// Bottom rows covered by a sub panel; the page hands it to its ScrollingList.
        /// </summary>
        [ShowInUiEditor]
        public int m_subPanelBottomOffset = 0;

        [HideInInspector]
        public List<UiInput.UiInputToActionMapping> m_inputActionMappings = new List<UiInput.UiInputToActionMapping>();

        private UiList m_listInstance = null;
        private UiAction[] m_currentActions = null;
        private List<UiActionList> m_actionList = new List<UiActionList>();

        public ListEntry[] ListEntries
        {
            get { return m_listEntries; }
        }

        /// <summary>
        /// The "default" set comes from the inspector mappings and is index 0; overrides with an id
        /// already taken are skipped. Without an owner page the list has no actions.
        /// </summary>
        public override void Awake()
        {
            base.Awake();

            if (m_ownerPage != null)
            {
                m_actionList.Add(new UiActionList("default", m_inputActionMappings, m_ownerPage.PageActions));
                m_currentActions = m_actionList[0].GetActions();

                UiInputMappingOverride[] overrides = GetComponents<UiInputMappingOverride>();
                for (int i = 0; i < overrides.Length; i++)
                {
                    if (!overrides[i].IsValid())
                    {
                        continue;
                    }

                    bool duplicate = false;
                    for (int j = 0; j < m_actionList.Count; j++)
                    {
                        if (m_actionList[j].GetId() == overrides[i].GetIdHash())
                        {
                            duplicate = true;
                        }
                    }

                    if (!duplicate)
                    {
                        m_actionList.Add(new UiActionList(overrides[i].GetId(), overrides[i].GetInputMappings(), m_ownerPage.PageActions));
                    }
                }
            }
        }

        /// <summary>
        /// Built on first use, then the same instance every time.
        /// </summary>
        public UiList GetListInstance()
        {
            if (m_listInstance == null)
            {
                m_listInstance = new ScrollingList(this);
            }
            return m_listInstance;
        }

        /// <summary>
        /// The current entry of the list, null when it has none.
        /// </summary>
        public ListEntryDescription GetEntry()
        {
            return GetListInstance().CurrentEntry;
        }

        /// <summary>
        /// A list that cannot be interacted with, or is inactive, reports no actions.
        /// </summary>
        public UiAction[] GetActions()
        {
            if (IsInteractable() == false || IsActive() == false)
            {
                return null;
            }
            return m_currentActions;
        }

        /// <summary>
        /// Switches to the named action set, so the prompts follow the kind of entry; an unknown id
        /// keeps the current set.
        /// </summary>
        public void SetActions(string id)
        {
            int hash = HashUtils.HashString(id);
            for (int index = 0; index < m_actionList.Count; index++)
            {
                if (m_actionList[index].GetId() == hash && m_currentActions != m_actionList[index].GetActions())
                {
                    m_currentActions = m_actionList[index].GetActions();
                    OverlaySystem.Instance().SetPromptDirty();
                }
            }
        }

        public override void _Update()
        {
            base._Update();

            if (m_listInstance != null)
            {
                m_listInstance.Update();
            }
        }

        public override void _HandleInput(Player.Persona persona)
        {
            if (IsInteractable() == false || IsActive() == false)
            {
                return;
            }

            if (m_ownerPage.CurrentSelectable == this)
            {
                UiGamePad input = m_ownerPage.GetInput(persona);

                if (input != null && m_listInstance != null)
                {
                    ListEntryDescription entry = m_listInstance.CurrentEntry;
                    if (entry != null && persona != null)
                    {
                        entry.ProcessMoveEvent(persona);
                        if (input.Consume)
                        {
                            // The entry changed itself; its row shows it on the next update.
                            m_listInstance.SetDirty();
                            return;
                        }
                    }

                    if (input._GetPressedDown() && m_listInstance.Move(1))
                    {
                        input.Consume = true;
                        m_highlightSoundOverride.Play();
                        return;
                    }
                    else if (input._GetPressedUp() && m_listInstance.Move(-1))
                    {
                        input.Consume = true;
                        m_highlightSoundOverride.Play();
                        return;
                    }
                }
            }

            base._HandleInput(persona);

            if (m_ownerPage.CurrentSelectable != this || m_currentActions == null)
            {
                return;
            }

            UiGamePad pad = m_ownerPage.GetInput(persona);
            if (pad == null)
            {
                return;
            }

            for (int inputType = 0; inputType < UiInput.EInputType_Count; ++inputType)
            {
                if (m_currentActions[inputType] != null
                    && UiInput.c_inputButtonId[inputType] != -1
                    && pad._GetButtonPressed((CommonGamePad.CommonButtons)UiInput.c_inputButtonId[inputType]))
                {
                    pad.Consume = true;
                    m_currentActions[inputType].PerformAction(m_ownerPage);
                }
            }
        }
    }
}
