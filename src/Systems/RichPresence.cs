/*
 * Reduces the current game situation to one EState value and turns that value into a localised
 * string for display. GetState checks for an active game first and picks a state from the lobby
 * type, the private-lobby flag and the number of local personas. Outside a game it looks at the
 * menu system. GetLocalisedStateString maps each state to a translation key and falls back to the
 * enum name for states without one.
 */
using Engine;
using Engine.UI;
using Gameplay;
using UnityEngine;

namespace Systems
{
    /// <summary>
    /// Provide common abstraction for rich presence integration - as supported by STEAM online service and on-screen for in-game desktops.
    /// </summary>
    public class RichPresence
    {
        public enum EState
        {
            Idle,
            InMenus,
            InGame,
            InTutorial,
            InQuickEvent,
            InRankedEvent,
            InSpecialEvent,
            InSoloSkirmish,
            InMultiplayerSkirmish,
            InAIEvent,
            Undefined,
        }

        #region Methods

        /// <summary>
        /// The local persona count is read once at the start and used by both the in-game branch
        /// and the menu branch.
        /// </summary>
        public static EState GetState()
        {
            int localPlayers = Player.PersonaManager.Instance().LocalPersonaCount;

            if (GameStateManager.Instance().GetCurrentGameState().InGame())
            {
                // Kept when the lobby type matches none of the cases below.
                EState state = EState.InGame;

                LevelLoadingContext levelContext = LevelLoadingContext.Instance();

                switch (levelContext.LobbyType)
                {
                    case ELobbyType.Event:
                        state = EState.InSpecialEvent;
                        break;
                    case ELobbyType.Ranked:
                        state = EState.InRankedEvent;
                        break;
                    case ELobbyType.Tutorial:
                        state = EState.InTutorial;
                        break;
                    case ELobbyType.Quick:
                        state = EState.InQuickEvent;
                        // A private Quick lobby is reported as an AI match instead of quick play.
                        if (levelContext.IsPrivateLobby)
                        {
                            state = EState.InAIEvent;
                        }
                        break;
                    case ELobbyType.Local:
                        state = EState.InSoloSkirmish;
                        // Example: two local personas in a Local lobby give InMultiplayerSkirmish,
                        // and one gives InSoloSkirmish.
                        if (localPlayers > 1)
                        {
                            state = EState.InMultiplayerSkirmish;
                        }
                        break;
                }

                return state; 
            }

            // This check comes after the in-game check, so a game in progress is still reported
            // even when no menu system exists.
            if (MenuSystem.Instance() == null)
            {
                return EState.Undefined; //not playing yet - likely on warning / loading screens
            }

            // When the local play sign-in page is active or in the page history, the player counts
            // as in a skirmish before the race starts, using the same more-than-one rule.
            if (MenuSystem.Instance().GetPageIsActiveOrInHistory(UI.MP_Local_Play_Sign_In.c_pageId))
            {
                if(localPlayers > 1) // more than one player
                {
                    return EState.InMultiplayerSkirmish;
                }

                return EState.InSoloSkirmish;
            }

            return EState.InMenus;
        }

        public static string GetLocalisedStateString(EState state)
        {
            string stateString = string.Empty;
            switch (state)
            {
                case EState.Idle:
                    stateString = Localisation.GetTranslation("lng_rich_presence_idle");
                    break;
                case EState.InMenus:
                    stateString = Localisation.GetTranslation("lng_rich_presence_in_menus");
                    break;
                case EState.InAIEvent:
                    stateString = Localisation.GetTranslation("lng_rich_presence_ai_match");
                    break;
                case EState.InTutorial:
                    stateString = Localisation.GetTranslation("lng_racemode_tutorial_race");
                    break;
                case EState.InQuickEvent:
                    stateString = Localisation.GetTranslation("lng_rich_presence_quick_play");
                    break;
                case EState.InRankedEvent:
                    stateString = Localisation.GetTranslation("lng_rich_presence_ranked_play");
                    break;
                case EState.InSpecialEvent:
                    stateString = Localisation.GetTranslation("lng_rich_presence_special_event");
                    break;
                case EState.InSoloSkirmish:
                    stateString = Localisation.GetTranslation("lng_rich_presence_local_play_solo");
                    break;
                case EState.InMultiplayerSkirmish:
                    stateString = Localisation.GetTranslation("lng_rich_presence_local_play");
                    break;
                // Undefined and InGame have no translation key here, so the raw enum name such as
                // "InGame" is returned. Idle is never produced by GetState but does have a key.
                default:
                    stateString = state.ToString();
                    break;
            }

            return stateString;
        }

        #endregion
    }
}
