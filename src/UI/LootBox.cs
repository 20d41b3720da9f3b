/*
 * Shows a loot box count, activating its game object on Set and deactivating it on Unset.
 */
using Engine.UI;
using UnityEngine;


namespace UI
{
    public class LootBox : UiControl
    {
        [ShowInUiEditor] public UiText m_text = null;
        [ShowInUiEditor] public Animator m_animator = null;
        
        public void Set(int numBoxes)
        {
            if (this.gameObject.activeSelf == false)
            {
                this.gameObject.SetActive(true);
            }
            
            // Counts above 99 are shown as the capped text 99+.
            if (numBoxes > 99)
                m_text.text = "99+";
            else
                m_text.text = numBoxes.ToString();
        }
        
        public void Unset()
        {
            if (this.gameObject.activeSelf)
            {
                this.gameObject.SetActive(false);
            }
        }
    }
}
