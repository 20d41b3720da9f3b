/*
 * Builds a debug list with one entry for each ESettings value from 0 up to, but not including,
 * Total. Selecting an entry runs the matching action. Some actions reset or award progression on
 * the local lead persona and then trigger a cloud save. Others flip boolean flags on the
 * BootConfig, UiDebug and LevelLoadingContext singletons. Open has to run before OnSelectedItem,
 * because Open attaches the content provider to the list and fills it, and OnSelectedItem reads
 * the chosen entry back through m_list and switches on its Content.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using Engine;
using Engine.UI;


namespace UI
{
    /// <summary>
    /// This page is used to show the settings menu.
    /// </summary>
    public class OP_DebugSettings : OverlayPage
    {
        /// <summary>
        /// Cache the menu page ID.
        /// </summary>
        public static readonly int c_pageId = HashUtils.HashString("OP_DebugSettings");

        /// <summary>
        /// The enum values set the list order. None is -1, so the loop in Open never reaches it.
        /// Total is the count sentinel and must stay last: with ResetProgress at 0 and
        /// ForceFailMatchmaking at 13, Total is 14, so the list gets 14 entries. A value added
        /// before Total gets an entry automatically, but selecting it does nothing until the switch
        /// in OnSelectedItem gains a case for it, since the switch has no default.
        /// </summary>
        public enum ESettings
        {
            None = -1,
            ResetProgress,
            UnlockEverything,
            AddCoins,
            AddLootBoxes,
            AddExp,
            MatchmakingEnabled,
            RankedMatchesAllowsAi,
            MatchmakingForceHost,
            MatchmakingForceClient,
            MatchmakingOverrideMode,
            MatchmakingOverrideTrack,
            AiMovement,
            AiAbilites,
            ForceFailMatchmaking,
            Total
        }
        /// <summary>
        /// List description for the main menu.
        /// </summary>
        [ShowInUiEditor]
        public UiListDescription m_list;

        // Required components.
        private StandardListContentProvider m_listContentProvider = new StandardListContentProvider();

        // Caches.
        public System.Text.StringBuilder m_stringBuilder = new System.Text.StringBuilder(16);

        /// <summary>
        /// Return a unique page ID.
        /// </summary>
        public override int GetPageId()
        {
            return c_pageId;
        }

        /// <summary>
        /// The page is opening.
        /// </summary>
        public override void Open(UiPage originatorPage)
        {
            base.Open(originatorPage);

            // Fetch the required list instance.
            UiList listInstance = m_list.GetListInstance();

            // The same provider instance is reused on every open, and it is cleared before
            // refilling. Without the clear, each reopen would append another full set of entries.
            listInstance.SetContentProvider(m_listContentProvider);

            // Remove the old content.

            m_listContentProvider.Clear();

            // Each entry receives the provider's current entry count as its index, so entries are
            // numbered in the order they are added. On a freshly cleared provider that gives
            // indices 0 to 13, matching the enum values.
            for (int counter = 0; counter < (int)ESettings.Total; ++counter)
            {
                DebugSettingsItemEntryDescription desc = new DebugSettingsItemEntryDescription(m_listContentProvider.GetEntryCount(), (ESettings)counter);
                m_listContentProvider.Add(desc);
            }
        }


        public override void Close(UiPage causativePage, bool force = false)
        {
            base.Close(causativePage, force);
        }

        // GameObject Update().
        public override void GameUpdate(UiTimeDelta timeDelta)
        {
            base.GameUpdate(timeDelta);
        }

        [UiActionable]
        public void OnSelectedItem()
        {
            // The as cast yields null for an entry of any other type, and the null check then
            // turns the selection into a no-op.
            DebugSettingsItemEntryDescription desc = m_list.GetEntry() as DebugSettingsItemEntryDescription;

            if (desc != null)
            {
                switch (desc.Content)
                {
                    case ESettings.ResetProgress:
                        {
                            // Each persona-based action quietly does nothing when there is no
                            // local lead persona. When there is one, the change is followed by
                            // TriggerCloudSave.
                            Player.Persona persona = Player.PersonaManager.Instance().LocalLeadPersona;
                            if (persona != null)
                            {
                                // Reset is given the All property flags, so every data access
                                // property is reset, not a subset.
                                persona.DataManager.Reset(Engine.DataAccessSystem.DataAccessPropertyFlags.All);
                                persona.TriggerCloudSave();
                            }
                        }
                        break;
                    case ESettings.UnlockEverything:
                        {
                            Player.Persona persona = Player.PersonaManager.Instance().LocalLeadPersona;
                            Gameplay.Progression.ProgressionSystem progression = Gameplay.Progression.ProgressionSystem.Instance();
                            if (persona != null)
                            {
                                // Walks the ordered unlock list and awards each unlock by name,
                                // with amount 1 and reason CustomerSupport. A single cloud save
                                // follows the whole loop instead of one save per award.
                                List<Progression.UnlockDescription> descs = progression.OrderedUnlockDescription;
                                int size = descs.Count;
                                for (int unlockIndex = 0; unlockIndex < size; ++unlockIndex)
                                {
                                    string name = descs[unlockIndex].name;
                                    progression.Award(persona, new Gameplay.Progression.ProgressionSystem.AwardDescription(Gameplay.Progression.ProgressionSystem.AwardType.Unlock, 1, Gameplay.Progression.ProgressionSystem.AwardReason.CustomerSupport, name), false);
                                }
                                persona.TriggerCloudSave();
                            }
                        }
                        break;
                    case ESettings.AddCoins:
                        {
                            Player.Persona persona = Player.PersonaManager.Instance().LocalLeadPersona;
                            Gameplay.Progression.ProgressionSystem progression = Gameplay.Progression.ProgressionSystem.Instance();
                            if (persona != null)
                            {
                                // Coins are granted through the Duplicates award type, in a fixed
                                // amount of 1000.
                                progression.Award(persona, new Gameplay.Progression.ProgressionSystem.AwardDescription(Gameplay.Progression.ProgressionSystem.AwardType.Duplicates, 1000, Gameplay.Progression.ProgressionSystem.AwardReason.CustomerSupport), false);
                                persona.TriggerCloudSave();
                            }
                        }
                        break;
                    case ESettings.AddLootBoxes:
                        {
                            Player.Persona persona = Player.PersonaManager.Instance().LocalLeadPersona;
                            Gameplay.Progression.ProgressionSystem progression = Gameplay.Progression.ProgressionSystem.Instance();
                            if (persona != null)
                            {
                                // Grants 10 units of the Boxes award type.
                                progression.Award(persona, new Gameplay.Progression.ProgressionSystem.AwardDescription(Gameplay.Progression.ProgressionSystem.AwardType.Boxes, 10, Gameplay.Progression.ProgressionSystem.AwardReason.CustomerSupport), false);
                                persona.TriggerCloudSave();
                            }
                        }
                        break;
                    case ESettings.AddExp:
                        {
                            Player.Persona persona = Player.PersonaManager.Instance().LocalLeadPersona;
                            Gameplay.Progression.ProgressionSystem progression = Gameplay.Progression.ProgressionSystem.Instance();
                            if (persona != null)
                            {
                                // Grants 10000 of the XP award type.
                                progression.Award(persona, new Gameplay.Progression.ProgressionSystem.AwardDescription(Gameplay.Progression.ProgressionSystem.AwardType.XP, 10000, Gameplay.Progression.ProgressionSystem.AwardReason.CustomerSupport), false);
                                persona.TriggerCloudSave();
                            }
                        }
                        break;
                    case ESettings.MatchmakingEnabled:
                        // Each toggle flips the flag's current value, so selecting the same entry
                        // twice puts the flag back where it was. This page does not display the
                        // resulting state.
                        BootConfig.Instance.UseRealMatchMakingInUI = !BootConfig.Instance.UseRealMatchMakingInUI;
                        break;
                    case ESettings.RankedMatchesAllowsAi:
                        BootConfig.Instance.RankedMatchingAlllowsAi = !BootConfig.Instance.RankedMatchingAlllowsAi;
                        break;
                    case ESettings.MatchmakingForceHost:
                        UiDebug.Instance().DebugMatchmakingForceHost = !UiDebug.Instance().DebugMatchmakingForceHost;
                        break;
                    case ESettings.MatchmakingForceClient:
                        break;
                    case ESettings.MatchmakingOverrideMode:
                        break;
                    case ESettings.MatchmakingOverrideTrack:
                        break;
                    case ESettings.AiAbilites:
                        LevelLoadingContext.Instance().HasAiAbilites = !LevelLoadingContext.Instance().HasAiAbilites;
                        break;
                    case ESettings.AiMovement:
                        LevelLoadingContext.Instance().HasAiMovement = !LevelLoadingContext.Instance().HasAiMovement;
                        break;
                    case ESettings.ForceFailMatchmaking:
                        UiDebug.Instance().ForceFailMatchmaking = !UiDebug.Instance().ForceFailMatchmaking;
                        break;
                }
            }
        }
    }
}
