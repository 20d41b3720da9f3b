/*
 * Shows one key binding row: the translated action name from the description's SettingsElement and
 * a display name for the bound key. The key name comes from the first keyboard device
 * GameInputModule returns, which also reports whether that name is itself a localisation tag
 * needing translation. When the keyboard gives no name for the key, a localised empty-key text is
 * shown instead. A row without a valid description hides its root and disables the component.
 */
using Engine;
using Engine.UI;
using UnityEngine;

namespace UI
{
    public class KeyBindingItemEntry : Engine.UI.ListEntry
    {
        [ShowInUiEditor]
        public UiControl m_root;

        [ShowInUiEditor]
        public UiText m_textAction;

        [ShowInUiEditor]
        public UiText m_textKey;

        /// <summary>
        /// Localisation tag translated and shown whenever GetNameForKey reports failure.
        /// </summary>
        string m_customEmptyString = "lng_keycode_empty";

        public KeyBindingItemEntry()
        {

        }

        public override void Refresh()
        {
            base.Refresh();

            // Default to hiding.
            bool displayEntry = false;


            if (m_description != null && m_description is KeyBindingItemEntryDescription)
            {
                KeyBindingItemEntryDescription entry = m_description as KeyBindingItemEntryDescription;

                if (entry.IsValid())
                {
                    m_root._SetActive(true);

                    m_textAction.SetTranslation(Engine.Localisation.GetTranslation(entry.Content.SettingNameLocTag), true);

                    KeyboardWin keyboard = GameInputModule.Instance().GetFirstInputOfType(GameInputModule.eDeviceType.Keyboard) as KeyboardWin;

                    bool goodName = false;

                    bool isLocalisation = false;

                    string name = string.Empty;

                    // name is used only when goodName is true, and isLocalisation decides between
                    // translating it and showing it as it is.
                    goodName = keyboard.GetNameForKey(entry.Key, out name, out isLocalisation);

                    if(goodName)
                    {
                        if(isLocalisation)
                        {
                            m_textKey.SetTranslation(Engine.Localisation.GetTranslation(name), true);
                        }
                        else
                        {
                            m_textKey.SetTranslation(name, true);
                        }
                    }
                    else
                    {
                        m_textKey.SetTranslation(Engine.Localisation.GetTranslation(m_customEmptyString), true);
                    }

                    // We processed a valid entry, don't toggle off.
                    displayEntry = true;
                }
            }

            if (!displayEntry)
            {
                m_root._SetActive(false);

                enabled = false;
            }
        }
    }
}
