using Engine;
using Engine.UI;

namespace UI
{
    /// <summary>
    /// A settings page: lists the settings of its properties asset in its rows, each showing its
    /// current value, and left or right on a row steps that setting to the next of its values,
    /// which the page sets and applies. An on/off setting's values are its OnOffSelection, any other
    /// setting's the IDs of its asset values.
    /// </summary>
    public abstract class SettingsMenuPage : MenuPage
    {
        [ShowInUiEditor]
        public UiListDescription m_list;

        private StandardListContentProvider m_listContentProvider = new StandardListContentProvider();

        /// <summary>
        /// The settings listed, in the order of the asset, which is the order of their enum.
        /// </summary>
        protected abstract SettingsElement[] GetSettings();

        /// <summary>
        /// The current value of a setting, -1 for a setting without one.
        /// </summary>
        protected abstract int GetValueId(int setting);

        /// <summary>
        /// Sets a setting to a value and applies it.
        /// </summary>
        protected abstract void SetValue(int setting, int valueId);

        protected static int GetOnOffValue(bool on)
        {
            return (int)(on ? OnOffSelection.ON : OnOffSelection.OFF);
        }

        /// <summary>
        /// A settings page opened from the pause menu is part of the pause: leaving the pause menu
        /// for it keeps the game paused.
        /// </summary>
        public override bool IsPauseable()
        {
            return true;
        }

        public override void Open(UiPage originatorPage)
        {
            base.Open(originatorPage);

            m_list.GetListInstance().SetContentProvider(m_listContentProvider);
            m_listContentProvider.Clear();

            // A row's entry index is its setting.
            SettingsElement[] settings = GetSettings();
            for (int setting = 0; setting < settings.Length; ++setting)
            {
                m_listContentProvider.Add(new SettingsItemEntryDescription(setting, settings[setting]));
            }
        }

        public override void GameHandleInput(Player.Persona persona)
        {
            // Left and right step the current row's setting before the list can take them.
            UiGamePad pad = GetInput(persona);
            SettingsItemEntryDescription entry = m_list.GetEntry() as SettingsItemEntryDescription;
            if (State == EState.eState_On && CurrentSelectable == m_list && pad != null && entry != null)
            {
                if (pad._GetPressedLeft())
                {
                    pad.Consume = true;
                    StepValue(entry, -1);
                }
                else if (pad._GetPressedRight())
                {
                    pad.Consume = true;
                    StepValue(entry, 1);
                }
            }

            base.GameHandleInput(persona);
        }

        public override void GameUpdate(UiTimeDelta timeDelta)
        {
            // The list refreshes its rows here, which puts them back to showing no value.
            base.GameUpdate(timeDelta);

            UiList list = m_list.GetListInstance();
            ListEntry[] rows = m_list.ListEntries;
            for (int i = 0; i < rows.Length; ++i)
            {
                SettingsItemEntry row = rows[i] as SettingsItemEntry;
                SettingsItemEntryDescription entry = m_listContentProvider.GetEntry(list.FirstVisibleItemIndex + i) as SettingsItemEntryDescription;
                if (row == null || entry == null)
                {
                    continue;
                }

                // A pip row lights one pip for each value below the current one; any other row's
                // toggle stands at the current value.
                int valueIndex = GetValueIndex(entry);
                if (entry.Content.UsePips)
                {
                    for (int pip = 0; pip < row.m_barPipHighlight.Length; ++pip)
                    {
                        if (row.m_barPipHighlight[pip].activeSelf != (pip < valueIndex))
                        {
                            row.m_barPipHighlight[pip].SetActive(pip < valueIndex);
                        }
                    }
                }
                else if (row.m_toggle.CurrentIndex != valueIndex)
                {
                    row.m_toggle.CurrentIndex = valueIndex;
                }
            }
        }

        /// <summary>
        /// The position of the setting's current value among its values, -1 when it has none.
        /// </summary>
        private int GetValueIndex(SettingsItemEntryDescription entry)
        {
            int valueId = GetValueId(entry.Index);
            if (entry.Content.OnOffOnly)
            {
                return valueId;
            }

            SettingsValuesElementArray values = entry.Content.SettingValues;
            for (int index = 0; index < values.Length; ++index)
            {
                if (values[index].ID == valueId)
                {
                    return index;
                }
            }
            return -1;
        }

        /// <summary>
        /// Moves the setting by step values; past either end it stops, or wraps round when the
        /// setting wraps.
        /// </summary>
        private void StepValue(SettingsItemEntryDescription entry, int step)
        {
            SettingsElement setting = entry.Content;
            int count = setting.OnOffOnly ? 2 : setting.SettingValues.Length;
            int valueIndex = GetValueIndex(entry) + step;
            if (setting.useWrapping && count > 0)
            {
                valueIndex = (valueIndex + count) % count;
            }

            if (valueIndex >= 0 && valueIndex < count)
            {
                SetValue(entry.Index, setting.OnOffOnly ? valueIndex : setting.SettingValues[valueIndex].ID);
            }
        }
    }
}
