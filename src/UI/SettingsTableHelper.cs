/*
 * Moves skirmish mutator settings between the global mutator asset and an array of toggle
 * controls. ProcessList fills the shared entry list and returns its count. PopulateList then
 * configures one toggle per entry and hides the spare toggles. StoreValues copies each toggle's
 * chosen index back into the matching entry. All three walk the same list by position, so it must
 * not be reordered between calls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Engine;
using Gameplay;
using Player;
using Engine.UI;
using Engine.Collections;

namespace UI
{
    public class SettingsTableHelper
    {
        /// <summary>
        /// Orders setting values by ascending ID.
        /// </summary>
        static Comparison<SettingsValuesElement> ComparerById = (entry1, entry2) => { int value = entry1.ID; return value.CompareTo(entry2.ID); };

        public void PopulateList(UiToggleSettingsArray uiToggleArray, List<SettingsElement> entryList, int total)
        {
            int entries = 0;

            // Only the smaller of total and the array length is used, so entries beyond the array
            // get no toggle.
            if (total < uiToggleArray.Length)
            {
                entries = total;
            }
            else
            {
                entries = uiToggleArray.Length;
            }

            for (int arrIndex = 0; arrIndex < entries; arrIndex++)
            {
                uiToggleArray[arrIndex]._SetActive(true);
                List<SettingsValuesElement> localValuesList = new List<SettingsValuesElement>();
                for (int valIndex = 0, valListCount = entryList[arrIndex].SettingValues.Length; valIndex < valListCount; ++valIndex)
                {
                    localValuesList.Add(entryList[arrIndex].SettingValues[valIndex]);
                }

                // Sorting a copy leaves the entry's own array untouched, and toggle positions then
                // follow ID order.
                localValuesList.Sort(ComparerById);

                ObservableList<object> toggleValues = new ObservableList<object>();
                for (int i = 0, count = localValuesList.Count; i < count; ++i)
                {
                    toggleValues.Add(new UiToggleDataInt(Localisation.GetTranslation(localValuesList[i].DisplayLocTag), localValuesList[i].ID));
                }

                uiToggleArray[arrIndex].SetDataSource(toggleValues);
                uiToggleArray[arrIndex].SetTitleText(entryList[arrIndex].SettingNameLocTag);
                if (toggleValues.Count > 0)
                {
                    // DefaultEntryID is assigned straight to CurrentIndex, so it is read as a
                    // position in the ID-sorted list; this is skipped when there are no values.
                    uiToggleArray[arrIndex].CurrentIndex = entryList[arrIndex].DefaultEntryID;
                }
                uiToggleArray[arrIndex].m_wrapping = entryList[arrIndex].useWrapping;
                uiToggleArray[arrIndex].UsePips = entryList[arrIndex].UsePips;
                uiToggleArray[arrIndex].interactable = true;
            }

            // Hide any redundant options in the array
            for (int arrIndex = entries; arrIndex < uiToggleArray.Length; arrIndex++)
            {
                // Deactivated and made non-interactable, so leftover toggles from a longer earlier
                // list neither show nor take input.
                uiToggleArray[arrIndex]._SetActive(false);
                uiToggleArray[arrIndex].interactable = false;
            }
        }

        public void StoreValues(UiToggleSettingsArray uiToggleArray, List<SettingsElement> entryList, int total)
        {
            int entries = 0;

            if (total < uiToggleArray.Length)
            {
                entries = total;
            }
            else
            {
                entries = uiToggleArray.Length;
            }

            for (int arrIndex = 0; arrIndex < entries; arrIndex++)
            {
                // SettingsElement must be a reference type for this assignment to compile, so when
                // the list came from ProcessList this writes into the mutator objects held by the
                // asset.
                entryList[arrIndex].DefaultEntryID = uiToggleArray[arrIndex].CurrentIndex;
            }
        }

        public int ProcessList(List<SettingsElement> entryList)
        {
            int toggleArrayCount = 0;
            int asyList = 0;

            // Cleared first, so a repeat call rebuilds the list rather than appending to it.
            entryList.Clear();

            GlobalMutatorSettingsProperties gSettings = GameAssetSystem.GetAsset<GlobalMutatorSettingsProperties>();

            asyList = gSettings.GlobalMutators.Count;
            for (int asyIndex = 0; asyIndex < asyList; asyIndex++)
            {
                // A mutator is listed if it is visible in any one of the three skirmish modes.
                if (gSettings.GlobalMutators[asyIndex].VisibleInSkirmishDeathmatch ||
                    gSettings.GlobalMutators[asyIndex].VisibleInSkirmishElimination ||
                    gSettings.GlobalMutators[asyIndex].VisibleInSkirmishRace)
                {
                    entryList.Add(gSettings.GlobalMutators[asyIndex]);
                    toggleArrayCount++;
                }
            }

            return toggleArrayCount;
        }
    }
}
