using Engine.UI;

namespace UI
{
    /// <summary>
    /// Disables its button while matchmaking is active and re-enables it afterwards.
    /// </summary>
    public class UiButtonActivator : UiControl
    {
        [ShowInUiEditor]
        public bool m_disableDuringMatchmaking;
        private UiButton m_button;

        public override void Awake()
        {
            base.Awake();

            m_button = GetComponent<UiButton>();
        }

        public override void _Update()
        {
            base._Update();

            if(m_button != null && m_disableDuringMatchmaking)
            {
                bool enable = !OP_Matchmaking.IsMatchmakingActive ();

                // Interactable is only written on a change between states, not every frame.
                if(!enable && m_button.interactable)
                {
                    m_button.interactable = false;

                    // In the scenario where the button is selected but disabled, we
                    // have to find an appropriate substitution for the selected item
                    if (m_ownerPage.CurrentSelectable == m_button)
                    {
                        UiSelectable substitution = null;

                        // The do-while(false) runs once; it only groups the fallbacks.
                        do
                        {
                            // 1st order fallback 1 : Try to find a selectable below
                            if (substitution == null)
                                substitution = m_ownerPage.CurrentSelectable.FindSelectableOnDown (false);

                            // 1st order fallback 2 : Try to find a selectable above
                            if (substitution == null)
                                substitution = m_ownerPage.CurrentSelectable.FindSelectableOnUp (false);

                            // 1st order fallback 3 : Try to find a selectable to the right
                            if (substitution == null)
                                substitution = m_ownerPage.CurrentSelectable.FindSelectableOnRight (false);

                            // 1st order fallback 4 : Try to find a selectable to the left
                            if (substitution == null)
                                substitution = m_ownerPage.CurrentSelectable.FindSelectableOnLeft (false);
                        } while(false);

                        // If no neighbour exists the disabled button stays selected.
                        if(substitution != null)
                            m_ownerPage.SetSelected (substitution, false);
                    }
                }
                else if(enable && !m_button.interactable)
                {
                    m_button.interactable = true;
                }
            }
        }
    }
}
