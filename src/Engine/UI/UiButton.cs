/*
 * A selectable button that maps gamepad buttons to page actions. Awake builds a list of action
 * sets. The first is a "default" set made from m_inputActionMappings. Each valid
 * UiInputMappingOverride with a new id adds another set, and every set is resolved against the
 * owner page's actions. m_currentActions starts as the default set, and SetActions switches to
 * another set by id. When this button is the page's current selectable, _HandleInput fires the
 * action for each input type whose mapped button was pressed. PerformAction plays the press sound,
 * can drive the advanced animator, and runs the action. _Update clears the held animation once the
 * recorded button is released.
 */
namespace Engine.UI
{
    using System.Collections.Generic;
    using UnityEngine;
  
    public class UiButton : UiSelectable
    {
        /// <summary>
        /// Every animator call in this class is gated on this flag.
        /// </summary>
        [HideInInspector]
        public bool m_useAdvancedAnimator = false;

        [ShowInUiEditor]
        public UiText m_titleText = null;
      
        [ShowInUiEditor]
        public GameObject m_iconNotification = null;
      
        /// <summary>
        /// The input mappings for the "default" action set built in Awake.
        /// </summary>
        [HideInInspector]
        public List<UiInput.UiInputToActionMapping> m_inputActionMappings = new List<UiInput.UiInputToActionMapping>();
        [HideInInspector]
        public UiSoundOverride m_pressAudioOverride = new UiSoundOverride(UiAudio.ESoundEvent.ButtonPress);

        /// <summary>
        /// Indexed by UiInput input type. It is assigned only in Awake when an owner page exists,
        /// and afterwards by SetActions.
        /// </summary>
        protected UiAction[] m_currentActions;
        protected bool m_held = false;
        /// <summary>
        /// The gamepad and button recorded at the last press; UpdateSelected polls them for the
        /// held state.
        /// </summary>
        protected UiGamePad m_heldInput = null;
        protected CommonGamePad.CommonButtons m_heldButton;
        protected List<UiActionList> m_actionList = new List<UiActionList>();
        protected bool m_showNotification = false;
      
        /// <summary>
        /// This and the four overrides below all return true, so the button reports held, init,
        /// pressed, enabled and highlight states.
        /// </summary>
        protected override bool HasHeldState()
        {
            return true;
        }

        protected override bool HasInitState()
        {
            return true;
        }
	
        protected override bool HasPressedState()
        {
            return true;
        }
	
        protected override bool HasEnabledState()
        {
            return true;
        }
	

        protected override bool HasHighlightState()
        {
            return true;
        }

        public override void Awake()
        {
            base.Awake();

            // Applies the notification flag before first display. m_showNotification starts false,
            // so the icon is hidden unless SetNotification has run.
            if (m_iconNotification != null &&
                m_iconNotification.activeSelf != m_showNotification)
            {
                m_iconNotification.SetActive(m_showNotification);
            }

            if (m_ownerPage != null)
            {
                // The default set is added first, so index 0 is always the default set.
                m_actionList.Add(new UiActionList("default", m_inputActionMappings, m_ownerPage.PageActions));
                m_currentActions = m_actionList[0].GetActions();

                var lists = GetComponents<UiInputMappingOverride>();
                for (var i = 0; i < lists.Length; i++)
                {
                    if (!lists[i].IsValid()) 
                    {
                        continue;
                    }

                    var duplicate = false;
                    for (var j = 0; j < m_actionList.Count; j++)
                    {
                        // Ids are compared as hashes, and the first set with a given id wins,
                        // including the default set.
                        if (m_actionList[j].GetId() == lists[i].GetIdHash()) 
                        {
                            duplicate = true;
                        }
                    }

                    if (!duplicate) 
                    {
                        m_actionList.Add(new UiActionList(lists[i].GetId(), lists[i].GetInputMappings(), m_ownerPage.PageActions));
                    }
                }
            }
        }

        protected override void OnOwnerPageOpenStarted()
        {
            base.OnOwnerPageOpenStarted();

            // The press audio is initialised on every page open and shut down when the close
            // finishes.
            m_pressAudioOverride.Initialise(gameObject);
            if (m_useAdvancedAnimator)
            {
                SetAnimInitialised(true);
                SetAnimHeld(false);
            }
        }

        protected override void OnOwnerPageCloseFinished()
        {
            if (m_useAdvancedAnimator)
            {
                SetAnimInitialised(false);
            }
            m_pressAudioOverride.Shutdown();

            base.OnOwnerPageCloseFinished();
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            if (m_useAdvancedAnimator)
            {
                SetAnimInitialised(true);
            }

            // m_held is cleared on enable and disable, so a press that was in progress does not
            // carry over.
            m_held = false;
        }

        protected override void OnDisable()
        {
            m_held = false;

            if (m_useAdvancedAnimator)
            {
                SetAnimInitialised(false);
            }
	

            base.OnDisable();
        }

        public override void _HandleInput(Player.Persona persona)
        {
            // A disabled or inactive button returns before the base handler runs.
            if (IsInteractable() == false || IsActive() == false) 
            {
                return;
            }
	
            base._HandleInput(persona);

            // The base handler still runs for unselected buttons; only the action firing below
            // needs selection.
            if (m_ownerPage.CurrentSelectable != this) 
            {
                return;
            }
	
            var input = m_ownerPage.GetInput(persona);
            if (input == null) 
            {
                return;
            }

            // Every input type is checked, so several actions can fire in one call. Types mapped
            // to -1 have no button. BUTTON_A is always passed as the held button, whichever button
            // fired the action.
            int numActions = UiInput.EInputType_Count;
            for(var inputType = 0; inputType < numActions; ++inputType)
            {
                if(m_currentActions[inputType] != null
                    && UiInput.c_inputButtonId[inputType] != -1 
                    && input._GetButtonPressed((CommonGamePad.CommonButtons)UiInput.c_inputButtonId[inputType]))
                {
                    input.Consume = true;
                    PerformAction(inputType,input,CommonGamePad.CommonButtons.BUTTON_A);
                }	
            }
        }

        public override void _Update()
        {
            UpdateSelected();
        }

        protected virtual void UpdateSelected()
        {
            if (m_useAdvancedAnimator && HasHeldState())
            {
                // trueValue is true only while a press is recorded and the same gamepad still
                // holds the button. Whenever the animator's held flag disagrees with it, both the
                // flag and m_held are set to false.
                var trueValue = m_held && m_heldInput != null && (m_heldInput.GetButtonHeld(m_heldButton));
                if (m_animator.GetBool(c_animHeldProperty) != trueValue)
                {
                    m_animator.SetBool(c_animHeldProperty, false);
                    m_held = false;
                }
            }
        }

        /// <summary>
        /// Returns null while the button is not interactable or not active.
        /// </summary>
        public UiAction[] GetActions()
        {
            if (IsInteractable() == false || IsActive() == false) 
            {
                return null;
            }
            return m_currentActions;
        }

        public void SetActions(string id)
        {
            // The id string is hashed to match the hashed ids stored in the action lists; the
            // changed result is discarded.
            SetActions(HashUtils.HashString(id));
        }

        /// <summary>
        /// Switches only when the id matches and that set is not already current; the overlay
        /// prompts are then marked dirty. An unknown id leaves the current set in place and returns
        /// false.
        /// </summary>
        public bool SetActions(int id)
        {
            var changed = false;
            for (var index = 0; index < m_actionList.Count; index++)
            {
                if (m_actionList[index].GetId() == id && m_currentActions != m_actionList[index].GetActions())
                {
                    m_currentActions = m_actionList[index].GetActions();
                    OverlaySystem.Instance().SetPromptDirty();
                    changed = true;
                }
            }
            return changed;
        }

        public virtual void SetInputAction(UiInput.EInputType inputType, UiAction action)
        {
            // Writes into whichever array is current at the time; the input type is cast to its
            // index.
            m_currentActions[(int)inputType] = action;
        }

        protected virtual void PerformAction(int id, UiGamePad input, CommonGamePad.CommonButtons button)
        {
            if (m_useAdvancedAnimator)
            {
                m_held = true;
                m_heldInput = input;
                m_heldButton = button;
                SetAnimHeld(true);
                TriggerAnimPressed();
            }
		
            TriggerPressAudio();

            // The action runs after the animation and audio have been triggered.
            m_currentActions[id].PerformAction(m_ownerPage);
        }

        public virtual void TriggerPressAudio()
        {
            m_pressAudioOverride.Play();
        }

        public void SetTitleText(string buttonTitle)
        {
            if (m_titleText!=null)
            {
                m_titleText.text=buttonTitle;
            }
        }

        public void SetTitleTextTranslated(string buttonTitle)
        {
            if (m_titleText != null)
            {
                m_titleText.SetTranslation(buttonTitle, true);
            }
        }

        public void SetNotification(bool active)
        {
            // The flag is stored even when there is no icon, so Awake can apply it later.
            m_showNotification = active;
            if (m_iconNotification != null &&
                m_iconNotification.activeSelf != m_showNotification)
            {
                m_iconNotification.SetActive(m_showNotification);
            }

        }

        protected override void StateTrigger(SelectionState state, bool instant)
        {
            base.StateTrigger(state, instant);
            // Only applies when the base transition is None and the advanced animator is in use.
            // The animator is enabled for every state except Disabled, and highlighted only in
            // Highlighted.
            if ((transition == Transition.None) && m_useAdvancedAnimator)
            {
                SetAnimEnabled(state != SelectionState.Disabled);
                SetAnimHighlight(state == SelectionState.Highlighted);
            }
        }

        public void ForceState(SelectionState state)
        {
            // Forces the state with no transition time.
            StateTrigger(state, true);
        }
    }
  
    /// <summary>
    /// A non-generic subclass, so Unity has a concrete serializable type for arrays of buttons.
    /// </summary>
    [System.Serializable]
    public class UiButtonArray : ExtendedArray<UiButton>
    {
        public UiButtonArray(int size) : base(size)
        {
        }
    }
}
