/*
 * Runs the multiplayer home menu page. Each time it opens, it switches input to single-player and
 * sets notification badges on the garage, loot box and player info buttons from the local lead
 * persona's unlock and progression data. It also shows the large panel and hides the debug
 * controls. While the page is open, every game update filters the available actions by online
 * state. Button handlers either move to other pages through MenuSystem or raise blocking popups
 * whose continue buttons call back into this page, for example to go back after a group warning or
 * to cancel matchmaking first.
 */
using UnityEngine;
using UnityEngine.UI;

using Engine;
using Engine.UI;
using Engine.UiCommon;

using Gameplay;
using Gameplay.Progression;
using Progression;
using Progression.Shared;

using Player;

using OnlineServices;

namespace UI
{
    public class MP_Home : MenuPage
    {
        [ShowInUiEditor]
        public GameObject   m_panelSmall;
        [ShowInUiEditor]
        public GameObject   m_panelLarge;

        [ShowInUiEditor]
        public UiButton     m_buttonPlay;
        [ShowInUiEditor]
        public UiButton     m_buttonGarage;
        [ShowInUiEditor]
        public UiButton     m_buttonLootBoxes;
        [ShowInUiEditor]
        public UiButton     m_buttonRankings;
        [ShowInUiEditor]
        public UiButton     m_buttonPlayerInfo;
        [ShowInUiEditor]
        public UiButton     m_buttonSettings;
        [ShowInUiEditor]
        public UiButton     m_buttonQuit;

        [ShowInUiEditor]
        public GameObject   m_panelDebug;
        [ShowInUiEditor]
        public UiButton     m_buttonDebug;
        /// <summary>
        /// Shown when the loot box count is 99 or lower. CheckWhichLootboxesNotificationToShow
        /// swaps it with m_lootBoxThreeDigits so that exactly one of the two is active.
        /// </summary>
        [ShowInUiEditor]
        public GameObject   m_lootBoxTwoDigits;
        [ShowInUiEditor]
        public GameObject   m_lootBoxThreeDigits;



        /// <summary>
        /// The page key is a hash of the page name. MenuSystem navigation and page lookups use it.
        /// </summary>
        public static readonly int c_pageId = HashUtils.HashString("MP_Home");
        public override int     GetPageId()             {   return c_pageId;        }    

        //-----------------------------------------------------------------------------

        public override void Open(UiPage originatorPage)
        {
            base.Open(originatorPage);

            // Input is switched to single-player mode again on every open, not only the first.
            GameInputModule.Instance().SetInputType(GameInputModule.eInputType.SinglePlayer);

            //-----------------------------

            if (m_buttonGarage != null)
            {
                // Both this loop and the player info loop below read the same NewUnlocks list and
                // split it by reward type. The garage badge lights when any new unlock is not a
                // player title. For example, unlocks [title, vehicle] light both badges, while
                // [title] alone lights only the player info badge.
                bool bNotification = false;

                Player.Persona persona = PersonaManager.Instance().LocalLeadPersona;
                DAOPlayerUnlocks unlocks = persona.GetDAO<DAOPlayerUnlocks>();
                ProgressionSystem progSys = ProgressionSystem.Instance();
 
                int numUnlocks = unlocks.NewUnlocks.Count;
                for (int i = 0; i < numUnlocks; ++i)
                {
                    string unlockname = unlocks.NewUnlocks[i];
                    UnlockDescription unlockDescription = progSys.GetUnlockDescriptionFromId(unlockname);
                    if (unlockDescription.GetUnlockType() != ERewardType.PlayerTitle)
                    {
                        bNotification = true;
                        // One match is enough to light the badge, so the scan stops early.
                        break;
                    }
                }               
                // An empty NewUnlocks list leaves the flag false and clears the badge.
                m_buttonGarage.SetNotification(bNotification);
            }


            if (m_buttonLootBoxes != null)
            {
                Player.Persona persona = PersonaManager.Instance().LocalLeadPersona;
                DAOPlayerProgression progression = persona.GetDAO<DAOPlayerProgression>();
                // The badge shows whenever at least one box is held. With zero boxes the digit
                // holders are not touched and keep their last state.
                bool bNotification = progression.Boxes > 0;
                m_buttonLootBoxes.SetNotification(bNotification);

                if (bNotification)
                {
                    // Chooses the two-digit or three-digit counter holder from the same Boxes
                    // value.
                    CheckWhichLootboxesNotificationToShow(persona);
                }
            }

            if (m_buttonPlayerInfo != null)
            {
                // This is the counterpart of the garage loop: only player title unlocks light this
                // badge.
                bool bNotification = false;

                Player.Persona persona = PersonaManager.Instance().LocalLeadPersona;
                DAOPlayerUnlocks unlocks = persona.GetDAO<DAOPlayerUnlocks>();
                ProgressionSystem progSys = ProgressionSystem.Instance();

                int numUnlocks = unlocks.NewUnlocks.Count;
                for (int i = 0; i < numUnlocks; ++i)
                {
                    string unlockname = unlocks.NewUnlocks[i];
                    UnlockDescription unlockDescription = progSys.GetUnlockDescriptionFromId(unlockname);
                    if (unlockDescription.GetUnlockType() == ERewardType.PlayerTitle)
                    {
                        bNotification = true;
                        break;
                    }
                }
                m_buttonPlayerInfo.SetNotification(bNotification);
            }


            //-----------------------------

            bool bPanelLarge = true;
            bPanelLarge = true;
            // next is true for the large panel and its negation for the small one, so the two
            // panels stay mutually exclusive. SetActive is called only when the current state
            // differs.
            bool next = bPanelLarge != false;
            if (m_panelLarge.activeSelf != next)
            {
                m_panelLarge.SetActive(next);
            }

            next = bPanelLarge == false;
            if (m_panelSmall.activeSelf != next)
            {
                m_panelSmall.SetActive(next);
            }

            //-----------------------------

            m_buttonQuit._SetActive(bPanelLarge != false);

            // The debug panel and its button are hidden on every open.
            if (m_panelDebug.activeSelf == true)
            {
                m_panelDebug.SetActive(false);
            }

            m_buttonDebug._SetActive(false);

            //-----------------------------

            SetActionList();
        }


        //-----------------------------------------------------------------------------

        public override void    GameUpdate(UiTimeDelta timeDelta)
        {
            base.GameUpdate(timeDelta);
            // Refreshed on every update so the action list follows online state changes while the
            // page stays open.
            SetActionList();
        }

        public void SetActionList()
        {
            // When offline, the "offline" tag is passed to SetActions instead of enabling every
            // action.
            if (UiServer.Instance().IsOnline())
            {
                SetActions();   // Enable all
            }
            else
            {
                SetActions("offline");
            }
        }
        //-----------------------------------------------------------------------------
        public void CheckWhichLootboxesNotificationToShow(Player.Persona persona)
        {
            Player.DAOPlayerProgression     progression = persona.GetDAO<Player.DAOPlayerProgression>();

            // The threshold is 99. With 99 boxes the two-digit holder shows; with 100 the
            // three-digit holder shows. Each object is written only when its state differs.
            bool isSingleDigit = progression.Boxes <= 99;
            if (m_lootBoxThreeDigits.activeSelf != !isSingleDigit)
            {
                m_lootBoxThreeDigits.SetActive(!isSingleDigit);
            }

            if (m_lootBoxTwoDigits.activeSelf != isSingleDigit)
            {
                m_lootBoxTwoDigits.SetActive(isSingleDigit);
            }
        }
        //-----------------------------------------------------------------------------

        [UiActionable]
        public void        OnBackPressed()
        {
            // Going back is guarded. While matchmaking is busy, a popup offers to cancel it. When
            // not busy, a group of two or more members gets a warning popup. Only a player alone,
            // or in an empty group, goes straight back.
            if (UiMatchmaking.Instance().IsBusy() == false)
            {
                FrontendLobbyGroup group = PersonaManager.Instance().FrontendLobby;
                if (group.MemberCount >= 2)
                {
                    PopupData popup = PopupSystem.GetError(PopupSystem.Instance().m_cCategorySupplementary, EErrorId.LeaveGroupToPressStart);

                    // Cancel (B) closes the popup. Continue (A) calls
                    // PopupAction_OnPressedBackGroupLeave, which navigates back.
                    popup.SetFlags(PopupData.EPopupFlags.Quit | PopupData.EPopupFlags.Blocking);
                    popup.SetButton(0, "lng_cancel", UiInput.EInputType.B, new SimpleCallback(PopupSystem.OnSimpleCancel));
                    popup.SetButton(1, "lng_continue", UiInput.EInputType.A, new SimpleCallback(PopupAction_OnPressedBackGroupLeave));
                    PopupSystem.Trigger(popup, null);
                }
                else
                {
                    MenuSystem.Instance().Back();
                }
            }
            else
            {
                PopupData popup = PopupSystem.GetError(PopupSystem.Instance().m_cCategorySupplementary, EErrorId.CancelMatchmakingToPressStart);

                popup.SetFlags(PopupData.EPopupFlags.Quit | PopupData.EPopupFlags.Blocking);
                popup.SetButton(0, "lng_cancel", UiInput.EInputType.B, new SimpleCallback(PopupSystem.OnSimpleCancel));
                // Continue sends control to PopupAction_OnPressedBackMatchmakingCancel, which only
                // goes back if the cancel succeeds.
                popup.SetButton(1, "lng_continue", UiInput.EInputType.A, new SimpleCallback(PopupAction_OnPressedBackMatchmakingCancel));
                PopupSystem.Trigger(popup, null);
            }
        }

        [UiActionable]
        public void        OnRankingsPressed()
        {
            // Rankings need an online connection. When offline, the popup's connect button calls
            // OnSignIn instead of opening the rankings page.
            if (UiServer.Instance().IsOnline() == false)
            {
                PopupData popup = PopupSystem.GetError(PopupSystem.Instance().m_cCategorySupplementary, EErrorId.UnableToAccessLeaderboards);

                popup.SetFlags(PopupData.EPopupFlags.Quit | PopupData.EPopupFlags.Blocking);
                popup.SetButton(0, "lng_cancel", UiInput.EInputType.B, new SimpleCallback(PopupSystem.OnSimpleCancel));
                popup.SetButton(1, "lng_connect", UiInput.EInputType.A, new SimpleCallback(OnSignIn));
                PopupSystem.Trigger(popup, null);
            }
            else
            {
                MenuSystem.Instance().Forward(MP_Rankings_Your_Rank.c_pageId);
            }
        }

        [UiActionable]
        public void        OnQuitPressed()
        {
            // Uses the popup system's shared quit-to-desktop trigger. OnExitGame is the handler
            // that quits the application directly.
            PopupSystem.Trigger(PopupSystem.Instance().QuitToDesktopTrigger, null);
        }

        [UiActionable]
        public void OnExitGame()
        {
            Application.Quit();
        }

        [UiActionable]
        public void        OnChangeProfile()
        {
        }

        [UiActionable]
        public void        OnPlayPressed()
        {
            // If we're connected but not signed in, we need to sign in and move away from this page
            if (UiServer.Instance().ConnectionStatus.Status == OnlineStatus.StatusType.Online && UiServer.Instance().SessionStatus.Status == OnlineStatus.StatusType.Offline)
            {
                // The check is started, but the forward navigation below happens in every case,
                // signed in or not.
                UiServer.Instance().TriggerCheck();
            }

            MenuSystem.Instance().Forward(MP_Play.c_pageId);
        }

        [UiActionable]
        public void        OnSignIn()
        {
            UiServer.Instance().TriggerSignInWithCheck();
        }

        //-----------------------------------------------------------------------------

        public void         PopupAction_OnPressedBackGroupLeave()
        {
            // Continue from the group warning popup only navigates back; this method takes no
            // other step.
            MenuSystem.Instance().Back();
        }

        public void         PopupAction_OnPressedBackMatchmakingCancel()
        {
            // Navigates back only when the cancel request reports success. Otherwise a blocking
            // error popup with a single OK button appears and the page stays open.
            if (UiMatchmaking.Instance().TriggerMatchmakingCancel(null, true) == true)
            {
                MenuSystem.Instance().Back();
            }
            else
            {
                PopupData popup = PopupSystem.GetError(PopupSystem.Instance().m_cCategorySupplementary, EErrorId.FailedToCancelMatchmaking);
                popup.SetButton(0, "lng_ok", UiInput.EInputType.A, new SimpleCallback(PopupSystem.OnSimpleCancel));
                popup.SetFlags(PopupData.EPopupFlags.Quit | PopupData.EPopupFlags.Blocking);
                PopupSystem.Trigger(popup, null);
            }
        }
    }
}
