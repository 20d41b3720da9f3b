/*
 * Displays a SimpleTextEntryDescription's string in one text field, or EmptyString for any other
 * description. IsValid is not consulted, so a null or empty content string is assigned as it is.
 */
using Engine.UI;
using UnityEngine;

namespace UI
{
    public class SimpleTextEntry : Engine.UI.ListEntry
    {
        [ShowInUiEditor]
        public UiText m_text;

        public SimpleTextEntry()
        {

        }

        public override void Refresh()
        {
            base.Refresh();

            if (m_description != null && m_description is SimpleTextEntryDescription)
            {
                SimpleTextEntryDescription entry = m_description as SimpleTextEntryDescription;

                m_text.text = entry.Content;
            }
            else
            {
                m_text.text = EmptyString;
            }
        }
    }
}
