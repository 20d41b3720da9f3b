/*
 * Builds a page of mutator toggles for local play from three asset lists: elimination, race and
 * global mutator settings. Only entries flagged visible for the current game mode in
 * LevelLoadingContext are kept. Open calls ProcessMutatorLists to fill two parallel lists, the
 * chosen entries and their starting entry IDs, then binds one toggle per entry with the values
 * sorted by ID and hides any surplus toggles. Close calls StoreValues, which clears the context's
 * mutators and writes back each toggle's selection by matching it to its asset entry through the
 * setting name tag and a fixed position in the asset list. GetSortedSetting repeats the ID
 * ordering, so a toggle index maps back to the value it showed.
 */
using UnityEngine;
using Player;
using Engine;
using Gameplay;
using Mutator = Gameplay.Mutator;
using Engine.UI;

using System.Collections.Generic;
using System;

namespace UI
{
	public class MP_Local_Play_Select_Mutators : MenuPage
	{
		//--------------------------------------------------------------------------------
		// Inspector
		[ShowInUiEditor] public UiToggleSettingsArray m_uiToggleArray = new UiToggleSettingsArray(0);

		/// <summary>
		/// Number of entries collected by ProcessMutatorLists; it can exceed the number of toggles,
		/// and only the first min(m_total, toggle count) entries are shown and stored.
		/// </summary>
		private int m_total;

		/// <summary>
		/// Parallel to m_entryStartIndex, so element i of each list describes toggle i; both lists
		/// are cleared and rebuilt on every Open.
		/// </summary>
		private List<MutatorSettingsElement> m_entryList = new List<MutatorSettingsElement>();
		private List<int> m_entryStartIndex = new List<int>();

		public MP_Local_Play_Select_Mutators()
		{
		}

		//--------------------------------------------------------------------------------
		// Properties
		public static readonly int c_pageId = HashUtils.HashString("MP_Local_Play_Select_Mutators");
		//--------------------------------------------------------------------------------
		// IUiPageArg
		public override int GetPageId()
		{
			return c_pageId;
		}

		//--------------------------------------------------------------------------------
		// UiPage
		public override void Open(UiPage originatorPage)
		{
            base.Open(originatorPage);

            ProcessMutatorLists();

            // setup
            int activeElements = 0;
            // Clamps to the smaller of entry count and toggle count; for example, 11 entries with
            // 8 toggles show 8, and 5 entries with 8 toggles show 5 and hide 3.
            if (m_total < m_uiToggleArray.Length)
            {
                activeElements = m_total;
            }
            else
            {
                activeElements = m_uiToggleArray.Length;
            }
            for (int i = 0; i < activeElements; i++)
            {
                m_uiToggleArray[i]._SetActive(true);

                // Copies the values and sorts them by ascending ID, so the toggle order follows
                // IDs rather than asset order; GetSortedSetting sorts the same way, which lets
                // StoreValues read back the value that was shown.
                List<SettingsValuesElement> sortedList = new List<SettingsValuesElement>();
                int count = m_entryList[i].SettingValues.Length;

                for (int j = 0; j < count; j++)
                {
                    sortedList.Add(m_entryList[i].SettingValues[j]);
                }
                sortedList.Sort((SettingsValuesElement entry1, SettingsValuesElement entry2) =>
                {
                    return entry1.ID.CompareTo(entry2.ID);
                });

                var dataModel = new Engine.Collections.ObservableList<object>();
                count = m_entryList[i].SettingValues.Length;

                for (int j = 0; j < count; ++j)
                {
                    // TranslateValues decides whether the display tag is looked up through
                    // Localisation or shown as it is; each item carries the value's ID as its int
                    // payload.
                    if (m_entryList[i].TranslateValues)
                    {
                        dataModel.Add(new UiToggleDataInt(Localisation.GetTranslation(sortedList[j].DisplayLocTag), sortedList[j].ID));
                    }
                    else
                    {
                        dataModel.Add(new UiToggleDataInt(sortedList[j].DisplayLocTag, sortedList[j].ID));
                    }
                }
                m_uiToggleArray[i].SetDataSource(dataModel);
                m_uiToggleArray[i].SetTitleText(m_entryList[i].SettingNameLocTag);
                // The starting entry ID from ProcessMutatorLists is used directly as the toggle
                // index; for example, if the sorted IDs are 0, 1 and 2, a stored ID of 2 selects
                // the third item.
                m_uiToggleArray[i].CurrentIndex = m_entryStartIndex[i];
                m_uiToggleArray[i].m_wrapping = m_entryList[i].useWrapping;
                m_uiToggleArray[i].UsePips = m_entryList[i].UsePips;
                m_uiToggleArray[i].interactable = true;
            }
            // Toggles beyond the entry count are hidden and made non-interactable, so they cannot
            // be focused or changed.
            for (int i = activeElements; i < m_uiToggleArray.Length; i++)
            {
                m_uiToggleArray[i]._SetActive(false);
                m_uiToggleArray[i].interactable = false;
            }
        }
		//--------------------------------------------------------------------------------
		public override void Close(UiPage causativePage, bool force = false)
		{
            // Selections are written to the context before the base close, so the options page and
            // a later launch see them.
            StoreValues();
			base.Close(causativePage, force);
		}
		//--------------------------------------------------------------------------------
		// IUpdateable
		public override void GameUpdate(UiTimeDelta timeDelta)
		{
			base.GameUpdate(timeDelta);
		}

        //--------------------------------------------------------------------------------
        //Menu Events
        [UiActionable]
        public void OnOptionToggle()
        {

        }

        /// <summary>
        /// Rebuilds m_entryList and m_entryStartIndex in a fixed order: elimination entries, then
        /// race, then global, each filtered by the visibility flag for the current game mode. Only
        /// Race, Elimination and LocalDeathmatch are tested, so in any other mode no entry is added
        /// and m_total stays 0.
        /// </summary>
        private void ProcessMutatorLists()
        {
            m_total = 0;
            int entryTotal = 0;

            m_entryList.Clear();
            m_entryStartIndex.Clear();

            LevelLoadingContext context = LevelLoadingContext.Instance();
            EGameMode gameMode = LevelLoadingContext.Instance().GameMode;

            //go through mutator lists and add to objects
            //Elim
            EliminationMutatorSettingsProperties sSettings = Engine.GameAssetSystem.GetAsset<EliminationMutatorSettingsProperties>();
            entryTotal = sSettings.EliminationMutators.Count;

            for (int i = 0; i < entryTotal; ++i)
            {
                // An entry is kept if its flag for the current mode is set; i is the position in
                // the full asset list, not among the kept entries.
                if (((sSettings.EliminationMutators[i].VisibleInSkirmishRace == true) && (gameMode == EGameMode.Race))
                    || ((sSettings.EliminationMutators[i].VisibleInSkirmishElimination == true) && (gameMode == EGameMode.Elimination))
                    || ((sSettings.EliminationMutators[i].VisibleInSkirmishDeathmatch == true) && (gameMode == EGameMode.LocalDeathmatch)))
                {
                    int selectedEntryID = 0;
                    float enabled = 0.0f;

                    // Only the elimination entry at position 0 restores a stored value, read from
                    // the EliminationAirstrike mutator; other kept elimination entries start at
                    // entry ID 0.
                    if (i == 0)
                    {
                        enabled = context.GetMutator(Mutator.MutatorType.EliminationAirstrike);
                        selectedEntryID = sSettings.EliminationMutators[i].DefaultEntryID;
                        // Scans every value without breaking, so the last value equal to the
                        // stored one wins; if none is equal, DefaultEntryID is kept. For example,
                        // values 0 and 1 with a stored 1 select the ID of the value 1.
                        for (int j = 0; j < sSettings.EliminationMutators[i].SettingValues.Array.Length; j++)
                        {
                            if (sSettings.EliminationMutators[i].SettingValues[j].Value == enabled)
                            {
                                selectedEntryID = sSettings.EliminationMutators[i].SettingValues[j].ID;
                            }
                        }
                    }

                    m_entryList.Add(sSettings.EliminationMutators[i]);
                    m_entryStartIndex.Add(selectedEntryID);
                    m_total++;
                }
            }

            //Race
            RaceMutatorSettingsProperties rSettings = Engine.GameAssetSystem.GetAsset<RaceMutatorSettingsProperties>();
            entryTotal = rSettings.RaceMutators.Count;

            for (int i = 0; i < entryTotal; ++i)
            {
                if (((rSettings.RaceMutators[i].VisibleInSkirmishRace == true) && (gameMode == EGameMode.Race))
                    || ((rSettings.RaceMutators[i].VisibleInSkirmishElimination == true) && (gameMode == EGameMode.Elimination))
                    || ((rSettings.RaceMutators[i].VisibleInSkirmishDeathmatch== true) && (gameMode == EGameMode.LocalDeathmatch)))
                {
                    int selectedEntryID = 0;
                    float enabled = 0.0f;

                    // Only the race entry at position 1 restores a stored value, from
                    // RaceWeaponPickups; the other kept race entries start at ID 0.
                    if (i == 1)
                    {
                        enabled = context.GetMutator(Mutator.MutatorType.RaceWeaponPickups);
                        selectedEntryID = rSettings.RaceMutators[i].DefaultEntryID;
                        for (int j = 0; j < rSettings.RaceMutators[i].SettingValues.Array.Length; j++)
                        {
                            if (rSettings.RaceMutators[i].SettingValues[j].Value == enabled)
                            {
                                selectedEntryID = rSettings.RaceMutators[i].SettingValues[j].ID;
                            }
                        }
                    }

                    m_entryList.Add(rSettings.RaceMutators[i]);
                    m_entryStartIndex.Add(selectedEntryID);
                    m_total++;
                }
            }

            //Global across all modes
            GlobalMutatorSettingsProperties gSettings = Engine.GameAssetSystem.GetAsset<GlobalMutatorSettingsProperties>();
            entryTotal = gSettings.GlobalMutators.Count;

            for (int i = 0; i < entryTotal; ++i)
            {
                if (((gSettings.GlobalMutators[i].VisibleInSkirmishRace == true) && (gameMode == EGameMode.Race))
                    || ((gSettings.GlobalMutators[i].VisibleInSkirmishElimination == true) && (gameMode == EGameMode.Elimination))
                    || ((gSettings.GlobalMutators[i].VisibleInSkirmishDeathmatch == true) && (gameMode == EGameMode.LocalDeathmatch)))
                {
                    int selectedEntryID = 0;
                    float enabled = 0.0f;
                    // gotIt is set for positions 0 to 8, each read from one mutator type; a kept
                    // global entry at a later position skips the search and starts at ID 0.
                    bool gotIt = false;

                    if (i == 0)
                    {
                        enabled = context.GetMutator(Mutator.MutatorType.XpModifier);
                        gotIt = true;
                    }
                    else if (i == 1)
                    {
                        enabled = context.GetMutator(Mutator.MutatorType.RandomSpawn);
                        gotIt = true;
                    }
                    else if (i == 2)
                    {
                        enabled = context.GetMutator(Mutator.MutatorType.UltimateChargeModifier);
                        gotIt = true;
                    }
                    else if (i == 3)
                    {
                        enabled = context.GetMutator(Mutator.MutatorType.Abilities);
                        gotIt = true;
                    }
                    else if (i == 4)
                    {
                        enabled = context.GetMutator(Mutator.MutatorType.PrimaryWeapon);
                        gotIt = true;
                    }
                    else if (i == 5)
                    {
                        // Both reads assign to enabled, so the value compared below is the one
                        // read for BattleRecoveryRespawnDuration.
                        enabled = context.GetMutator(Mutator.MutatorType.RaceRecoveryExplosionDuration);
                        enabled = context.GetMutator(Mutator.MutatorType.BattleRecoveryRespawnDuration);
                        gotIt = true;
                    }
                    else if (i == 6)
                    {
                        // As above, the value compared below is the one read for
                        // BattleRecoveryFallsRespawnDuration.
                        enabled = context.GetMutator(Mutator.MutatorType.RaceRecoveryFallsDuration);
                        enabled = context.GetMutator(Mutator.MutatorType.BattleRecoveryFallsRespawnDuration);
                        gotIt = true;
                    }
                    else if (i == 7)
                    {
                        enabled = context.GetMutator(Mutator.MutatorType.VehicleHealthModifier);
                        gotIt = true;
                    }
                    else if (i == 8)
                    {
                        enabled = context.GetMutator(Mutator.MutatorType.HealthPickups);
                        gotIt = true;
                    }

                    if (gotIt == true)
                    {
                        selectedEntryID = gSettings.GlobalMutators[i].DefaultEntryID;
                        // Same last-match search as in the elimination and race lists, using float
                        // equality between the stored mutator value and each setting value.
                        for (int j = 0; j < gSettings.GlobalMutators[i].SettingValues.Array.Length; j++)
                        {
                            if (gSettings.GlobalMutators[i].SettingValues[j].Value == enabled)
                            {
                                selectedEntryID = gSettings.GlobalMutators[i].SettingValues[j].ID;
                            }
                        }
                    }

                    m_entryList.Add(gSettings.GlobalMutators[i]);
                    m_entryStartIndex.Add(selectedEntryID);
                    m_total++;
                }
            }
        }

        /// <summary>
        /// Writes the toggle selections back into the context. For each shown toggle it rescans all
        /// three asset lists under the same visibility filter as ProcessMutatorLists. It looks for
        /// the entry at a known position whose SettingNameLocTag equals the tag of that toggle's
        /// entry, and adds the mutator type tied to that position.
        /// </summary>
        private void StoreValues()
        {
            int entryTotal = 0;
            LevelLoadingContext context = LevelLoadingContext.Instance();
            EGameMode gameMode = context.GameMode;
        
            GlobalMutatorSettingsProperties gSettings = Engine.GameAssetSystem.GetAsset<GlobalMutatorSettingsProperties>();
        
            int activeElements = 0;
            // Same clamp as in Open, so only entries that had a toggle are written.
            if (m_total < m_uiToggleArray.Length)
            {
                activeElements = m_total;
            }
            else
            {
                activeElements = m_uiToggleArray.Length;
            }
            // All mutators are cleared first, so any type not re-added below, such as one whose
            // entry had no toggle, is left absent from the context.
            context.ClearMutators();
            for (int i = 0; i < activeElements; i++)
            {
                //go through mutator lists and add to objects
                //Elim
                EliminationMutatorSettingsProperties sSettings = Engine.GameAssetSystem.GetAsset<EliminationMutatorSettingsProperties>();
                entryTotal = sSettings.EliminationMutators.Count;
        
                for (int j = 0; j < entryTotal; ++j)
                {
                    if (((sSettings.EliminationMutators[j].VisibleInSkirmishRace == true) && (gameMode == EGameMode.Race))
                        || ((sSettings.EliminationMutators[j].VisibleInSkirmishElimination == true) && (gameMode == EGameMode.Elimination))
                        || ((sSettings.EliminationMutators[j].VisibleInSkirmishDeathmatch == true) && (gameMode == EGameMode.LocalDeathmatch)))
                    {
                        if ((sSettings.EliminationMutators[j].SettingNameLocTag == m_entryList[i].SettingNameLocTag) && (j == 0))
                        {
                            // On/off mutators treat toggle index 1 as enabled and any other index
                            // as disabled.
                            context.AddMutator(Mutator.MutatorType.EliminationAirstrike, (m_uiToggleArray[i].CurrentIndex == 1));
                        }
                    }
                }
        
                //Race
                RaceMutatorSettingsProperties rSettings = Engine.GameAssetSystem.GetAsset<RaceMutatorSettingsProperties>();
                entryTotal = rSettings.RaceMutators.Count;
        
                for (int j = 0; j < entryTotal; ++j)
                {
                    if (((rSettings.RaceMutators[j].VisibleInSkirmishRace == true) && (gameMode == EGameMode.Race))
                        || ((rSettings.RaceMutators[j].VisibleInSkirmishElimination == true) && (gameMode == EGameMode.Elimination))
                        || ((rSettings.RaceMutators[j].VisibleInSkirmishDeathmatch == true) && (gameMode == EGameMode.LocalDeathmatch)))
                    {
                        if ((rSettings.RaceMutators[j].SettingNameLocTag == m_entryList[i].SettingNameLocTag) && (j == 1))
                        {
                            context.AddMutator(Mutator.MutatorType.RaceWeaponPickups, (m_uiToggleArray[i].CurrentIndex == 1));
                        }
                    }
                }
        
                //Global across all modes
                entryTotal = gSettings.GlobalMutators.Count;
        
                for (int j = 0; j < entryTotal; ++j)
                {
                    if (((gSettings.GlobalMutators[j].VisibleInSkirmishRace == true) && (gameMode == EGameMode.Race))
                        || ((gSettings.GlobalMutators[j].VisibleInSkirmishElimination == true) && (gameMode == EGameMode.Elimination))
                        || ((gSettings.GlobalMutators[j].VisibleInSkirmishDeathmatch == true) && (gameMode == EGameMode.LocalDeathmatch)))
                    {
                        // The name tag ties toggle i to its asset entry, and j picks the mutator
                        // type, following the same position mapping used in ProcessMutatorLists.
                        if (gSettings.GlobalMutators[j].SettingNameLocTag == m_entryList[i].SettingNameLocTag)
                        {
                            if (j == 0)
                            {
                                // The numeric value is read from the values in ID order using
                                // the toggle index, so it matches the shown value.
                                context.AddMutator(Mutator.MutatorType.XpModifier, GetSortedSetting(m_entryList[i], m_uiToggleArray[i].CurrentIndex).Value);
                            }
                            else if (j == 1)
                            {
                                // Here the index itself decides: index 1 adds RandomSpawn as
                                // enabled, and any other index adds it as disabled.
                                context.AddMutator(Mutator.MutatorType.RandomSpawn, (m_uiToggleArray[i].CurrentIndex == 1));
                            }
                            else if (j == 2)
                            {
                                context.AddMutator(Mutator.MutatorType.UltimateChargeModifier, GetSortedSetting(m_entryList[i], m_uiToggleArray[i].CurrentIndex).Value);
                            }
                            else if (j == 3)
                            {
                                context.AddMutator(Mutator.MutatorType.Abilities, (m_uiToggleArray[i].CurrentIndex == 1));
                            }
                            else if (j == 4)
                            {
                                context.AddMutator(Mutator.MutatorType.PrimaryWeapon, (m_uiToggleArray[i].CurrentIndex == 1));
                            }
                            else if (j == 5)
                            {
                                // Positions 5 and 6 each write two mutator types from the one
                                // selected value, so the race and battle durations receive the
                                // same number.
                                context.AddMutator(Mutator.MutatorType.RaceRecoveryExplosionDuration, GetSortedSetting(m_entryList[i], m_uiToggleArray[i].CurrentIndex).Value);
                                context.AddMutator(Mutator.MutatorType.BattleRecoveryRespawnDuration, GetSortedSetting(m_entryList[i], m_uiToggleArray[i].CurrentIndex).Value);
                            }
                            else if (j == 6)
                            {
                                context.AddMutator(Mutator.MutatorType.RaceRecoveryFallsDuration, GetSortedSetting(m_entryList[i], m_uiToggleArray[i].CurrentIndex).Value);
                                context.AddMutator(Mutator.MutatorType.BattleRecoveryFallsRespawnDuration, GetSortedSetting(m_entryList[i], m_uiToggleArray[i].CurrentIndex).Value);
                            }
                            else if (j == 7)
                            {
                                context.AddMutator(Mutator.MutatorType.VehicleHealthModifier, GetSortedSetting(m_entryList[i], m_uiToggleArray[i].CurrentIndex).Value);
                            }
                            else if (j == 8)
                            {
                                context.AddMutator(Mutator.MutatorType.HealthPickups, (m_uiToggleArray[i].CurrentIndex == 1));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the setting value at the given position when the values are ordered by ID,
        /// matching the order shown on the toggles.
        /// </summary>
        private SettingsValuesElement GetSortedSetting(MutatorSettingsElement entry, int index)
        {
            // Builds a fresh sorted copy on each call and leaves the entry's own array order
            // untouched; an index at or past the value count makes the list indexer throw
            // ArgumentOutOfRangeException.
            List<SettingsValuesElement> sortedList = new List<SettingsValuesElement>();
            for (int j = 0; j < entry.SettingValues.Length; j++)
            {
                sortedList.Add(entry.SettingValues[j]);
            }
            sortedList.Sort((SettingsValuesElement entry1, SettingsValuesElement entry2) =>
            {
                return entry1.ID.CompareTo(entry2.ID);
            });
            return sortedList[index];
        }
    }
}
