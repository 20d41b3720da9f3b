/*
 * Renders one row of the debug settings list, turning a DebugSettingsItemEntryDescription's
 * setting id into a label that reports the setting's current value. Refresh reads live state from
 * the lead persona's progression data, BootConfig, UiDebug and LevelLoadingContext on every call,
 * so changes made elsewhere appear on the next refresh. The two editor colours mark settings that
 * are in an active or non-default state, and the row is highlighted while it is the list's current
 * entry. A row with no valid description, or with the None id, hides its root and disables the
 * component.
 */
using Engine.UI;
using UnityEngine;
using UnityEngine.UI;
using System.Text;

namespace UI
{
    class DebugSettingsItemEntry : Engine.UI.ListEntry
    {
        [ShowInUiEditor]
        public GameObject m_root;

        [ShowInUiEditor]
        public UiText m_text;

        [ShowInUiEditor]
        public UnityEngine.UI.Image m_highlight;

        /// <summary>
        /// Colour for a setting in its normal state, also used by the plain action rows.
        /// </summary>
        [ShowInUiEditor]
        public Color m_textColourDefault = default(Color);

        /// <summary>
        /// Colour that flags a setting as active or changed from normal, such as matchmaking
        /// disabled or force host on.
        /// </summary>
        [ShowInUiEditor]
        public Color m_textColourActive = default(Color);

        /// <summary>
        /// Shared across refreshes for the formatted labels; each case that uses it sets Length to
        /// 0 first so text from a previous refresh is not carried over.
        /// </summary>
        StringBuilder m_stringBuilder = new StringBuilder(128);

        public DebugSettingsItemEntry()
        {

        }

        public override void Refresh()
        {
            base.Refresh();

            // Default to hiding.
            bool displayEntry = false;

            if (m_description != null && m_description is DebugSettingsItemEntryDescription)
            {
                DebugSettingsItemEntryDescription entry = m_description as DebugSettingsItemEntryDescription;

                if (entry.IsValid())
                {
                    OP_DebugSettings.ESettings id = entry.Content;

                    if (id != OP_DebugSettings.ESettings.None)
                    {
                        // Fetched for every id, although only the AddCoins, AddLootBoxes and
                        // AddExp labels read it.
                        Player.Persona persona = Player.PersonaManager.Instance().LocalLeadPersona;
                        Player.DAOPlayerProgression progression = persona.GetDAO<Player.DAOPlayerProgression>();

                        // An id with no case here leaves m_text as the previous refresh left it,
                        // while the row is still shown and highlighted.
                        switch(id)
                        {
                            // The reset and unlock rows are plain actions with fixed text and the
                            // default colour.
                            case OP_DebugSettings.ESettings.ResetProgress:
                            {
                                m_text.text = "Reset Progress";
                                m_text.color = m_textColourDefault;
                                break;
                            }
                            case OP_DebugSettings.ESettings.UnlockEverything:
                            {
                                m_text.text = "Unlock Everything";
                                m_text.color = m_textColourDefault;
                                break;
                            }
                            case OP_DebugSettings.ESettings.AddCoins:
                            {
                                m_stringBuilder.Length = 0;
                                // Shows the current Duplicates value from the progression data
                                // next to the action; a value of 250 gives "Add Coins (250)".
                                m_stringBuilder.AppendFormat("Add Coins ({0})",progression.Duplicates);
                                m_text.text = m_stringBuilder.ToString();
                                m_text.color = m_textColourDefault;
                                break;
                            }
                            case OP_DebugSettings.ESettings.AddLootBoxes:
                            {
                                m_stringBuilder.Length = 0;
                                m_stringBuilder.AppendFormat("Add Loot Boxes ({0})",progression.Boxes);
                                m_text.text = m_stringBuilder.ToString();
                                m_text.color = m_textColourDefault;
                                break;
                            }
                            case OP_DebugSettings.ESettings.AddExp:
                            {
                                m_stringBuilder.Length = 0;
                                // Shows the current level rather than an experience amount; level
                                // 7 gives "Add Exp (Level: 7)".
                                m_stringBuilder.AppendFormat("Add Exp (Level: {0})",progression.Level);
                                m_text.text = m_stringBuilder.ToString();
                                m_text.color = m_textColourDefault;
                                break;
                            }
                            case OP_DebugSettings.ESettings.MatchmakingEnabled:
                            {
                                // The colours run the other way from most rows: the active colour
                                // goes with matchmaking disabled.
                                if (BootConfig.Instance.UseRealMatchMakingInUI)
                                {
                                    m_text.text = "Matchmaking Enabled";
                                    m_text.color = m_textColourDefault;
                                }
                                else
                                {
                                    m_text.text = "Matchmaking Disabled";
                                    m_text.color = m_textColourActive;
                                }
                                break;
                            }
                            case OP_DebugSettings.ESettings.RankedMatchesAllowsAi:
                            {
                                // Ranked matches that allow AI count as the active state.
                                if (BootConfig.Instance.RankedMatchingAlllowsAi)
                                {
                                    m_text.text = "Ranked Matches Allows Ai";
                                    m_text.color = m_textColourActive;
                                }
                                else
                                {
                                    m_text.text = "Ranked Matches No Ai";
                                    m_text.color = m_textColourDefault;
                                }
                                break;
                            }
                            case OP_DebugSettings.ESettings.MatchmakingForceHost:
                            {
                                if (UiDebug.Instance().DebugMatchmakingForceHost)
                                {
                                    m_text.text = "Matchmaking Force Host Active";
                                    m_text.color = m_textColourActive;
                                }
                                else
                                {
                                    m_text.text = "Matchmaking Force Host Disabled";
                                    m_text.color = m_textColourDefault;
                                }
                                break;
                            }
                            // Three labels for the client mode; every value other than LargeGroup
                            // and SmallGroup shows as Off.
                            case OP_DebugSettings.ESettings.MatchmakingForceClient:
                            {
                                if (UiDebug.Instance().DebugMatchmakingForceClient == UiDebug.EDebugMatchmaking.LargeGroup)
                                {
                                    m_text.text = "Matchmaking Force Client < Race/Battle >";
                                }
                                else if (UiDebug.Instance().DebugMatchmakingForceClient == UiDebug.EDebugMatchmaking.SmallGroup)
                                {
                                    m_text.text = "Matchmaking Force Client < Elimination >";
                                }
                                else
                                {
                                    m_text.text = "Matchmaking Force Client < Off >";
                                }

                                // The client row shows the active colour only when force host is
                                // off and a client mode other than Off is chosen; with force host
                                // on and SmallGroup it stays in the default colour.
                                if (!UiDebug.Instance().DebugMatchmakingForceHost && UiDebug.Instance().DebugMatchmakingForceClient != UiDebug.EDebugMatchmaking.Off)
                                {
                                    m_text.color = m_textColourActive;
                                }
                                else
                                {
                                    m_text.color = m_textColourDefault;
                                }
                                break;
                            }
                            case OP_DebugSettings.ESettings.MatchmakingOverrideMode:
                            {
                                m_stringBuilder.Length = 0;
                                // Shows the ToString of the mode UiDebug currently reports, which
                                // left and right presses step in
                                // DebugSettingsItemEntryDescription; it is coloured active only
                                // while force host is on, whatever mode is picked.
                                m_stringBuilder.AppendFormat("Matchmaking Override Mode < {0} >",UiDebug.Instance().GetDebugMode().ToString());
                                m_text.text = m_stringBuilder.ToString();

                                if (UiDebug.Instance().DebugMatchmakingForceHost)
                                {
                                    m_text.color = m_textColourActive;
                                }
                                else
                                {
                                    m_text.color = m_textColourDefault;
                                }
                                break;
                            }
                            case OP_DebugSettings.ESettings.MatchmakingOverrideTrack:
                            {
                                m_stringBuilder.Length = 0;
                                // Same pattern as the mode row: the track name UiDebug reports,
                                // stepped by left and right presses, coloured active only while
                                // force host is on.
                                m_stringBuilder.AppendFormat("Matchmaking Override Track < {0} >",UiDebug.Instance().GetDebugTrackName());
                                m_text.text = m_stringBuilder.ToString();

                                if (UiDebug.Instance().DebugMatchmakingForceHost)
                                {
                                    m_text.color = m_textColourActive;
                                }
                                else
                                {
                                    m_text.color = m_textColourDefault;
                                }
                                break;
                            }
                            // The two AI rows change text only; m_text.color keeps whatever an
                            // earlier refresh of this row set.
                            case OP_DebugSettings.ESettings.AiMovement:
                            {
                                if(LevelLoadingContext.Instance().HasAiMovement)
                                {
                                    m_text.text = "Ai Movement Enabled";
                                }
                                else
                                {
                                    m_text.text = "Ai Movement Disabled";
                                }

                                break;
                            }
                            case OP_DebugSettings.ESettings.AiAbilites:
                            {
                                if(LevelLoadingContext.Instance().HasAiAbilites)
                                {
                                    m_text.text = "Ai Abilities Enabled";
                                }
                                else
                                {
                                    m_text.text = "Ai Abilities Disabled";
                                }
                                break;
                            }
                            case OP_DebugSettings.ESettings.ForceFailMatchmaking:
                            {
                                // Force fail on is the active state.
                                if(UiDebug.Instance().ForceFailMatchmaking)
                                {
                                    m_text.text = "Force Fail Matchmaking Active";
                                    m_text.color = m_textColourActive;
                                }
                                else
                                {
                                    m_text.text = "Force Fail Matchmaking Off";
                                    m_text.color = m_textColourDefault;
                                }
                                break;
                            }
                            
                        }

                        // The highlight follows the list's current entry and is recomputed on
                        // every refresh.
                        m_highlight.enabled = m_list.CurrentEntry == entry;

                        if (!m_root.activeSelf)
                        {
                            m_root.SetActive(true);
                        }

                        // Turns the component back on after an earlier refresh may have disabled
                        // it through the hide path below.
                        enabled = true;

                        // We processed a valid entry, don't toggle off.
                        displayEntry = true;
                    }
                }
            }

            // Reached for a missing or wrong-typed description, or for the None id.
            if (!displayEntry)
            {
                if (m_root.activeSelf)
                {
                    m_root.SetActive(false);
                }

                enabled = false;
            }
        }
    }
}
