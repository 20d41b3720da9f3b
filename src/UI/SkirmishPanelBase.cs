/*
 * Base for panels on a skirmish options page that show one of three states: off, on or completed.
 * Awake finds the parent options page, whose per-state colour arrays supply the panel's background
 * and pattern tints. SetState recolours the panel, switches which header and selection marker are
 * visible, and drives the On bool on the panel's animator. PanelInit puts that animator in its off
 * pose. PanelUpdate and OnPressed are empty hooks that subclasses may override.
 */
using UnityEngine;
using Engine.UI;
using Player;
using UI;

namespace UI
{
    public class SkirmishPanelBase : UiControl
    {
        /// <summary>
        /// The values double as indices into the page's colour arrays, so their order (Off 0, On 1,
        /// Completed 2) must match those arrays.
        /// </summary>
        public enum EState
        {
            Off = 0,
            On,
            Completed
        }
	
		protected const string c_animInitialisedProperty = "Initialised";
		protected const string c_animOnProperty = "On";

        [System.Serializable]
        public class ColourArray : Engine.EnumeratedValues<EState, Color> {}
        
        protected MP_Local_Play_Select_Options m_skirmishPage;
        
        [ShowInUiEditor]
        public UiImage m_panelBackground;
        [ShowInUiEditor]
        public UiImage m_panelPattern;
        [ShowInUiEditor]
        public Animator m_panelHeaderOn;
        [ShowInUiEditor]
        public Animator m_panelHeaderCompleted;
        [ShowInUiEditor]
        public GameObject m_panelSelected;
        [ShowInUiEditor]
        public Animator m_animator;

        protected EState m_state;

        public override void Awake()
        {
            base.Awake();
            // Searched from this object upward; if no such page is found, SetState does nothing.
            m_skirmishPage = GetComponentInParent<MP_Local_Play_Select_Options>();
        }

        public virtual void PanelInit()
        {		
            // Sets Initialised and clears On, so the animator starts in its off state.
            if (m_animator != null)
			{
				m_animator.SetBool(c_animInitialisedProperty, true);
				m_animator.SetBool(c_animOnProperty, false);
			}
        }
        
        public virtual void PanelUpdate()
        {

        }

        public virtual void SetState(EState state, bool forward)
        {
            // Without a parent page the whole call is ignored, including the m_state assignment,
            // so the stored state stays as before.
            if (m_skirmishPage != null)
            {
                m_state = state;
                if (m_panelBackground != null)
                {
                    // The cast gives the index, so Completed reads element 2.
                    m_panelBackground.color = m_skirmishPage.m_panelBackgroundColour[(int)m_state];
                }
                
                if (m_panelPattern != null)
                {
                    m_panelPattern.color = m_skirmishPage.m_panelPatternColour[(int)m_state];
                }
                
                switch (m_state)
                { 
                    case EState.Off:
                        // Checking the active state first means SetActive is only called when
                        // visibility actually changes.
                        if (m_panelHeaderOn != null && m_panelHeaderOn.gameObject.activeSelf)
                        {
                            m_panelHeaderOn.gameObject.SetActive(false);
                        }
                        // Here the completed header is deactivated whenever its object exists, not
                        // only when it is active.
                        if (m_panelHeaderCompleted != null && m_panelHeaderCompleted.gameObject)
                        {
                            m_panelHeaderCompleted.gameObject.SetActive(false);
                        }
                        if (m_panelSelected != null && m_panelSelected.activeSelf)
                        {
                            m_panelSelected.SetActive(false);
                        }
						if (m_animator != null)
						{
							m_animator.SetBool(c_animOnProperty, false);
						}
                        break;
                    case EState.On:
                        if (m_panelHeaderOn != null)
                        {
                            if (!m_panelHeaderOn.gameObject.activeSelf)
                            {
                                m_panelHeaderOn.gameObject.SetActive(true);
                            }
							// Both bools are set on each entry into On, whether or not the header
							// was already active.
							m_panelHeaderOn.SetBool(c_animInitialisedProperty, true);
 							m_panelHeaderOn.SetBool(c_animOnProperty, true);
                        }
                        if (m_panelHeaderCompleted != null && m_panelHeaderCompleted.gameObject.activeSelf)
                        {
                            m_panelHeaderCompleted.gameObject.SetActive(false);
                        }
                        if (m_panelSelected != null && !m_panelSelected.activeSelf)
                        {
                            m_panelSelected.SetActive(true);
                        }
						if (m_animator != null)
						{
							// The main animator's On is true only in the On state; Off and
							// Completed both clear it.
							m_animator.SetBool(c_animOnProperty, true);
						}
                        break;
                    case EState.Completed:
                        if (m_panelHeaderOn != null && m_panelHeaderOn.gameObject.activeSelf)
                        {
                            m_panelHeaderOn.gameObject.SetActive(false);
                        }
                        if (m_panelHeaderCompleted != null)
                        {
                            if (!m_panelHeaderCompleted.gameObject.activeSelf)
                            {
                                m_panelHeaderCompleted.gameObject.SetActive(true);
                            }
							// The completed header gets the same Initialised and On bools that the
							// on-header gets in the On state.
							m_panelHeaderCompleted.SetBool(c_animInitialisedProperty, true);
 							m_panelHeaderCompleted.SetBool(c_animOnProperty, true);
                        }
                        if (m_panelSelected != null && m_panelSelected.activeSelf)
                        {
                            m_panelSelected.SetActive(false);
                        }
						if (m_animator != null)
						{
							m_animator.SetBool(c_animOnProperty, false);
						}
                        break;
                }
            }
        }

        public virtual void OnPressed()
        {

        }
    }
}
