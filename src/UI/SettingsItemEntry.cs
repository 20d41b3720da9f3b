/*
 * Sets up one settings row from a SettingsItemEntryDescription as either a pip bar or an Off/On
 * toggle. Each Refresh first hides every pip parent, every pip highlight and the toggle, then
 * turns back on only what the setting uses: all pip parents when Content.UsePips is set, otherwise
 * the toggle with a two-item data source. Pip highlights stay hidden after a refresh. A missing or
 * wrong-typed description leaves only an empty title.
 */
using Engine;
using Engine.UI;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class SettingsItemEntry : Engine.UI.ListEntry
    {
        [ShowInUiEditor]
        public UiToggle m_toggle;

        /// <summary>
        /// Both arrays start empty and their contents come from the editor; with nothing set, the
        /// pip loops do nothing.
        /// </summary>
        [ShowInUiEditor]
        public GameObjectArray m_barPipParents = new GameObjectArray(0);

        [ShowInUiEditor]
        public GameObjectArray m_barPipHighlight = new GameObjectArray(0);

        /// <summary>
        /// Data source for the toggle, reused and rebuilt on each refresh of an on/off setting.
        /// </summary>
        protected Engine.Collections.ObservableList<System.Object> m_toggleData = new Engine.Collections.ObservableList<System.Object>();

        public SettingsItemEntry()
        {

        }

        public override void Refresh()
        {
            base.Refresh();

            // Runs before the type check so a row reused for another setting starts from a fully
            // hidden state.
            ResetEntry();

            // Check what type we have inside.
            if (m_description != null && m_description is SettingsItemEntryDescription)
            {
                SettingsItemEntryDescription entry = m_description as SettingsItemEntryDescription;
                m_toggle.SetTitleText(entry.Content.SettingNameLocTag);

                // Default pip initialisation.
                if (entry.Content.UsePips)
                {
                    // Setup sprite to display.
                    int pipParentsLength = m_barPipParents.Length;
                    for (int index = 0; index < pipParentsLength; ++index)
                    {
                        if(!m_barPipParents[index].activeSelf)
                        {
                            m_barPipParents[index].SetActive(true);
                        }
                    }
                }
                else
                {
                    // On-Off only initialisation.
                    m_toggle._SetActive(true);

                    // Cleared before refilling, so repeated refreshes keep exactly two options:
                    // Off at index 0 and On at index 1, each carrying its OnOffSelection value as
                    // an int.
                    m_toggleData.Clear();
                    m_toggleData.Add(new UiToggleDataInt(Engine.Localisation.GetTranslation("lng_off"), (int)OnOffSelection.OFF));
                    m_toggleData.Add(new UiToggleDataInt(Engine.Localisation.GetTranslation("lng_on"), (int)OnOffSelection.ON));

                    m_toggle.SetDataSource(m_toggleData);
                }
            }
            else
            {
                m_toggle.SetTitleText(EmptyString);
            }
        }

        private void ResetEntry()
        {
            int parentLength = m_barPipParents.Length;
            for(int index =0; index < parentLength; ++index)
            {
                if(m_barPipParents[index].activeSelf)
                {
                    m_barPipParents[index].SetActive(false);
                }
            }

            int pipsLength = m_barPipHighlight.Length;
            for(int index =0; index < pipsLength; ++index)
            {
                if(m_barPipHighlight[index].activeSelf)
                {
                    m_barPipHighlight[index].SetActive(false);
                }
            }

            // Reset common component stuffs.
            m_toggle._SetActive(false);
        }
    }
}
