/*
 * Runs the post-match awards panel as a series of screens: XP gained, level up or prestige, ranked
 * play unlocked, trophy ranking or elite rank, and promotion or relegation. SetupAwardsHelper
 * resets the panel and has to run first. After that, UpdateAwards is called every frame. It waits
 * out an initial delay and computes the awards once from the lead persona's progression and season
 * data. It then counts the displayed XP, trophies or elite rank toward their new values. Each
 * screen change goes through m_awardsAnimator: a "From" trigger plays the current screen out,
 * SetAwardScreen swaps the visible widgets, and a "To" trigger plays the next screen in, with
 * two-frame waits in between.
 */
using Engine;
using Engine.UI;
using GameDesign;
using Gameplay;
using Gameplay.Progression;
using System;
using System.Collections.Generic;
using System.Text;
using OnlineServices.Contracts;
using UnityEngine;

namespace UI
{
	/// <summary>
	/// From the XP screen the flow goes to prestige or level up when the level changed, and
	/// otherwise to elite or rankings in ranked lobbies. Level up can lead to ranked unlocked, and
	/// rankings can lead to promotion. Promotion, ranked unlocked and elite have no exit. A
	/// non-ranked match with no level change stays on the XP screen.
	/// </summary>
	public class AwardsHelper : UiControl
	{
		#region Members
		/// <summary>
		/// Trigger names sent to m_awardsAnimator. "To" triggers play a screen in and "From"
		/// triggers play the current screen out. Most are also hashed below so that animator states
		/// with the same names can be recognised.
		/// </summary>
		private const String c_toXPTrigger                  = "To XP";
		private const String c_toLevelUpTrigger             = "To Level Up";
		private const String c_toPrestigeTrigger            = "To Prestige";
		private const String c_toRankedNotEliteTrigger      = "To Ranked Not Elite";
		private const String c_toRankedEliteTrigger         = "To Ranked Elite";
		private const String c_toPromotedTrigger            = "To Promoted";
		private const String c_toRankedUnlockedTrigger      = "To Ranked Unlocked";

		/// <summary>
		/// Only the XP, level up, prestige and rankings screens have an outgoing trigger; elite,
		/// promotion and ranked unlocked are never played out.
		/// </summary>
		private const String c_fromXPTrigger                = "From XP";
		private const String c_fromLevelUpTrigger           = "From Level Up";
		private const String c_fromPrestigeTrigger          = "From Prestige";
		private const String c_fromRankedNotEliteTrigger    = "From Ranked Not Elite";

		/// <summary>
		/// Seconds a screen stays up before UpdateAwards checks its exit. m_timerXP, m_timerLevel,
		/// m_timerPrestige and m_timerRanking are compared against m_timer, and m_timer is reset
		/// each time the threshold is reached.
		/// </summary>
		[ShowInUiEditor] public float m_timerXP             = 4;
		[ShowInUiEditor] public float m_timerLevel          = 4;
		[ShowInUiEditor] public float m_timerPrestige       = 4;
		[ShowInUiEditor] public float m_timerRanking        = 4;
		[ShowInUiEditor] public float m_timerDivisionUpDown = 4;
		[ShowInUiEditor] public float m_timerElite          = 4;
		/// <summary>
		/// m_timerDelayAwards is copied into m_timerDelayCountdown by SetupAwardsHelper, and no
		/// screen logic runs until that countdown reaches zero. m_timerTotal seeds
		/// m_timerCountdown, which is exposed through TimerCountdown.
		/// </summary>
		[ShowInUiEditor] public float m_timerDelayAwards    = 3;
		[ShowInUiEditor] public float m_timerTotal          = 19;
		private float m_timerDelayCountdown;
		private float m_timerCountdown;

		[ShowInUiEditor] public GameObject m_resultsXp;
		[ShowInUiEditor] public GameObject m_resultsRankings;
		[ShowInUiEditor] public GameObject m_resultsRankUnlock;
		[ShowInUiEditor] public GameObject m_awardsParent;

		[ShowInUiEditor] public UiText m_XPTitle;
		[ShowInUiEditor] public UiText              m_XPCounter;
		[ShowInUiEditor] public LevelIndicator      m_XPLevelIndicator;
		[ShowInUiEditor] public GameObject          m_XPAwardDial;
		[ShowInUiEditor] public UiText              m_XPToNextText;
		[ShowInUiEditor] public GameObject          m_XPBreakdownParent;
		/// <summary>
		/// The three-slot arrays match the three XP breakdown pills filled by CalculateAwards. The
		/// only negative bonus pill shown is the one at the index of the last filled breakdown
		/// pill.
		/// </summary>
		[ShowInUiEditor] public UITextArray         m_XPNegativeBonusAmounts = new UITextArray(3);
		[ShowInUiEditor] public GameObjectArray     m_XPNegativeBonusPills = new GameObjectArray(3);
		[ShowInUiEditor] public UITextArray         m_XPBreakdownTitle = new UITextArray(3);
		[ShowInUiEditor] public UITextArray         m_XPBreakdownAmount = new UITextArray(3);
		[ShowInUiEditor] public GameObjectArray     m_XPBreakdownPills = new GameObjectArray(3);
		[ShowInUiEditor] public UiImage             m_XPPercentageWheel;
		[ShowInUiEditor] public UiImage             m_XPPercentageWheelHighlight;

        [ShowInUiEditor] public UiText              m_levelAwardTitle;
		[ShowInUiEditor] public GameObject          m_levelAwardTitlePill;
		[ShowInUiEditor] public UiText              m_levelAwardAmount;
		[ShowInUiEditor] public GameObject          m_levelAwardAmountPill;

        [ShowInUiEditor] public PlayerAvatarWithPrestige m_prestigeAvatar;
        [ShowInUiEditor] public PreviousPlayerAvatarWithPrestige m_previousPrestigeAvatar;

        [ShowInUiEditor] public UiText              m_trophyNumberText;
		[ShowInUiEditor] public UiText              m_rankToPromotionText;
        [ShowInUiEditor] public PlayerDivision      m_rankDivisionIcon;
        [ShowInUiEditor] public GameObject          m_rankDialParent;
		[ShowInUiEditor] public GameObject          m_rankBreakdownParent;
        /// <summary>
        /// Parents toggled by the SetRankedBreakdownPill methods: indices 0–1 of panel one, 0–3 of
        /// panel two, 0–2 of panel three and 0 of panel four. Each is driven by one boolean.
        /// </summary>
        [ShowInUiEditor] public GameObjectArray     m_rankPanelOneParents = new GameObjectArray(2);
        [ShowInUiEditor] public GameObjectArray     m_rankPanelTwoParents = new GameObjectArray(4);
		[ShowInUiEditor] public GameObjectArray     m_rankPanelThreeParents = new GameObjectArray(4);
		[ShowInUiEditor] public GameObjectArray     m_rankPanelFourParents = new GameObjectArray(1);
		[ShowInUiEditor]public UITextArray          m_rankPanelOneTexts = new UITextArray(2);
		[ShowInUiEditor]public UITextArray          m_rankPanelTwoTexts = new UITextArray(2);
		[ShowInUiEditor]public UITextArray          m_rankPanelThreeTexts = new UITextArray(1);
		[ShowInUiEditor] public UiText              m_rankToNextDesc;
		[ShowInUiEditor] public UiImage             m_rankPercentageWheel;
		[ShowInUiEditor] public UiImage             m_rankPercentageWheelHighlight;

		[ShowInUiEditor] public GameObject          m_promotionRewardParent;
		[ShowInUiEditor] public GameObject          m_promotionRewardLootboxParent;
		[ShowInUiEditor] public UiText              m_promotionRewardLootboxText;
		[ShowInUiEditor] public GameObject          m_promotionRewardTitleParent;
		[ShowInUiEditor] public UiText              m_promotionRewardTitleText;

		[ShowInUiEditor] public GameObject          m_eliteIcon;
		[ShowInUiEditor] public UiText              m_eliteRankNumber;
		[ShowInUiEditor] public GameObject          m_eliteArrowUp;
		[ShowInUiEditor] public GameObject          m_eliteArrowDown;
		[ShowInUiEditor] public GameObject          m_eliteArrowSame;
		/// <summary>
		/// These flags record whether the XP or rank dial and counter are currently counting. They
		/// make each Started action list run once when counting begins and each Ended list run once
		/// when it stops, instead of every frame.
		/// </summary>
		private bool                                m_updatingXPDial = false;
		private bool                                m_updatingRankDial = false;
		private bool m_updatingXPCounter = false;
		private bool m_updatingRankCounter = false;

		/// <summary>
		/// Action lists are executed with m_pageGDContext at the matching moments: dial and counter
		/// start and end, the elite arrow shown when the elite screen plays in, and promotion or
		/// relegation when that screen plays in.
		/// </summary>
		[ShowInUiEditor] public GDActionArray       m_onXPDialStarted = new GDActionArray(0);
		[ShowInUiEditor] public GDActionArray       m_onXPDialEnded = new GDActionArray(0);
		[ShowInUiEditor] public GDActionArray       m_onRankDialStarted = new GDActionArray(0);
		[ShowInUiEditor] public GDActionArray       m_onRankDialEnded = new GDActionArray(0);
		[ShowInUiEditor] public GDActionArray       m_onXPCounterStarted = new GDActionArray(0);
		[ShowInUiEditor] public GDActionArray       m_onXPCounterEnded = new GDActionArray(0);
		[ShowInUiEditor] public GDActionArray       m_onRankCounterStarted = new GDActionArray(0);
		[ShowInUiEditor] public GDActionArray       m_onRankCounterEnded = new GDActionArray(0);
        [ShowInUiEditor] public GDActionArray       m_onEliteTriangleUpStarted = new GDActionArray(0);
        [ShowInUiEditor] public GDActionArray       m_onEliteTriangleDownStarted = new GDActionArray(0);
		[ShowInUiEditor] public GDActionArray       m_onEliteTriangleRemainStarted = new GDActionArray(0);
        [ShowInUiEditor] public GDActionArray       m_onPromotionStarted = new GDActionArray(0);
		[ShowInUiEditor] public GDActionArray       m_onRelegationStarted = new GDActionArray(0);

        /// <summary>
        /// m_id is the requested screen and m_previousId the screen currently shown. UpdateAwards
        /// runs the logic of m_previousId, so the two differ while a screen is animating out.
        /// </summary>
        private EScreen m_id                                = EScreen.eNotReady;
        private EScreen m_previousId;
		/// <summary>
		/// Seconds spent on the current screen. It is reset on every transition and at each exit
		/// check; on the elite screen it also times the 0.3 s rank steps.
		/// </summary>
		private float m_timer                               = 0;

		private Gameplay.ELobbyType m_currentLobbyType;
		/// <summary>
		/// When m_inDebugMode is set, DebugCalculateAwards supplies fixed values in place of the
		/// player's data. Flags in m_dRF force the level, prestige, rank, elite or unlocked
		/// branches of the screen flow.
		/// </summary>
		private bool m_inDebugMode                          = false;
		private debugResultsFlags m_dRF;
		private GDContext m_pageGDContext = new GDContext();
		#endregion

		#region Accessors
		public float TimerCountdown
		{
			get { return m_timerCountdown; }
			set { m_timerCountdown = value; }
		}

		public bool UpdatingXPDial
		{
			get{ return m_updatingXPDial; }
		}
		public bool UpdatingRankDial
		{
			get{ return m_updatingRankDial; }
		}
		/// <summary>
		/// CalculateAwards sets these when the season division rose or fell. They decide whether
		/// rankings moves on to the promotion screen, which title it shows and which action list
		/// runs. Setting them from outside changes those choices.
		/// </summary>
		public bool RankUP
		{
			get{ return m_rankUP; }
			set{ m_rankUP = value; }
		}
		public bool RankDown
		{
			get{ return m_rankDown; }
			set{ m_rankDown = value; }
		}
		/// <summary>
		/// Must be set before SetupAwardsHelper: a Local lobby hides the awards parent, and only
		/// Ranked, or a debug flag, leads on to the ranking screens.
		/// </summary>
		public Gameplay.ELobbyType CurrentLobbyType
		{
			get{ return m_currentLobbyType; }
			set{ m_currentLobbyType = value; }
		}
		public bool InDebugMode
		{
			get{ return m_inDebugMode; }
			set{ m_inDebugMode = value; }
		}
		public debugResultsFlags DebugRF
		{
			get{ return m_dRF; }
			set{ m_dRF = value; }
		}
		#endregion

		#region PublicMembers
		/// <summary>
		/// Must run before the first UpdateAwards. It hides the pills, resets the screen state and
		/// timers, and caches the lead persona's progression and season data used by every other
		/// method.
		/// </summary>
		public void SetupAwardsHelper()
		{
			// All negative bonus and breakdown pills start hidden, so CalculateAwards shows only
			// the ones it fills.
			int length = m_XPNegativeBonusPills.Length;
			for (int i = 0; i < length; ++i)
			{
				if (m_XPNegativeBonusPills[i].activeSelf)
				{
					m_XPNegativeBonusPills[i].SetActive(false);
				}
			}

			length = m_XPBreakdownPills.Length;
			for (int i = 0; i < length; ++i)
			{
				if (m_XPBreakdownPills[i].activeSelf)
				{
					m_XPBreakdownPills[i].SetActive(false);
				}
			}

            // m_previousId is set to a different screen so the check below runs the transition
            // once. transitionSequence can then call SetAwardScreen for eNotReady, which turns
            // every award widget off. transitionInSequence matches no screen for eNotReady, so no
            // To trigger fires.
            m_id = EScreen.eNotReady;
            m_previousId = EScreen.eElite;
			m_timer = 0;
			// Both countdowns restart here; UpdateAwards decrements only m_timerDelayCountdown.
			m_timerCountdown = m_timerTotal;
			m_timerDelayCountdown = m_timerDelayAwards;

            // The lead persona and its DAOs are read by CalculateAwards, isElite,
            // CalculateRankPercentage, HandleNextDivisionPrize and the debug path.
            m_leadPersona = Player.PersonaManager.Instance().LocalLeadPersona;
            m_daoPlayerProgression = m_leadPersona.GetDAO<Player.DAOPlayerProgression>();
            m_daoPlayerSeason = m_leadPersona.GetDAO<Player.DAOPlayerSeason>();

			// m_previousId is forced to m_id afterwards, so the next screen change waits for
			// UpdateAwards to set m_id.
			if (m_previousId != m_id)
			{
				transitionSequence();
				transitionInSequence();
				m_previousId = m_id;
			}

			// The awards parent is active for every lobby type except Local.
			bool isActive = m_currentLobbyType != (Gameplay.ELobbyType.Local);
			if (m_awardsParent.activeSelf != isActive)
			{
				m_awardsParent.SetActive(isActive);
			}
		}

		// Tallies the awards of the last match into the XP breakdown and the trophy changes, then sets the
		// XP dial and counter to the player's previous XP so they can count up to the new total.
		//-------------------------------------------------------------------------------------------------------------------
		private void CalculateAwards()
		{
            // The progression data is fetched again here. When it is null or the award history is
            // empty, nothing is set and m_awardsReady stays false, so UpdateAwards calls this
            // again on the next frame.
            m_daoPlayerProgression = m_leadPersona.GetDAO<Player.DAOPlayerProgression>();
            Gameplay.Progression.ProgressionSystem refXpSys = Gameplay.Progression.ProgressionSystem.Instance();
            if (m_daoPlayerProgression != null && m_daoPlayerProgression.AwardHistory.Count > 0)
			{
				// Every total starts from zero for each calculation, because the loop below only
				// adds to most of them.
				m_xpAwarded                  = 0;
				m_xpLeveledUp                = false;
				m_currentlyDisplayedXp       = 0;
                m_currentlyDisplayedLevel    = 1;
                m_currentlyDisplayedPrestige = 0;
                m_xpPrestiged = false;
				m_TrophyChange               = 0;
                m_TrophyChangeDisplay = 0;
                m_StreakChangeDisplay = 0;
                m_onStreak = false;
				m_TrophyPrevious             = 0;
				int index                    = 0;
				m_rankUP                     = false;
				m_rankDown                   = false;
                m_displayPromotionPrize = false;
				m_seasonEnded = false;
                bool isDeserter = false;
                string deserterMultiplier = string.Empty;
                // Builds the deserter penalty label from the configured percentage. For example,
                // with DeserterModifierPercentage 75 it reads "-25 " followed by the translated
                // percent word.
                if (m_daoPlayerProgression.IsDeserter)
                {
                    m_sb.Length = 0;
                    m_sb.Append("-");
                    m_sb.Append((100 - GameAssetSystem.GetAsset<ProgressionProperties>().DeserterModifierPercentage).ToString());
                    m_sb.Append(" ");
                    m_sb.Append(Localisation.GetTranslation("lng_percent"));

                    deserterMultiplier = m_sb.ToString();
                    isDeserter = true;
                }

                int i = 0;
                //walk through the array of awards
                for (i = 0; i < m_daoPlayerProgression.AwardHistory.Count; ++i)
                {
                    // Each award entry goes to the first branch that matches: XP type, then the
                    // LevelUp, SeasonEnded or PromotionPrize reasons, then Trophies type. Only the
                    // first three XP awards get a pill and are added to m_xpAwarded; any later XP
                    // entries are passed over.
                    if (m_daoPlayerProgression.AwardHistory[i].m_type == Gameplay.Progression.ProgressionSystem.AwardType.XP)
                    {
						int awardAmount = m_daoPlayerProgression.AwardHistory[i].m_amount;
                        //if we can still add to our breakdown do so
						if (index < 3)
						{
							// Pill slot index takes the award reason's tag as its title and the
							// award amount as its value.
							m_XPBreakdownTitle[index].text = refXpSys.GetTagForAwardReason(m_daoPlayerProgression.AwardHistory[i].m_reason);
							m_XPBreakdownAmount[index].text = awardAmount.ToString();
							if (!m_XPBreakdownPills[index].activeSelf)
							{
								m_XPBreakdownPills[index].SetActive(true);
							}
							++index;

							m_xpAwarded                += awardAmount;
						}
                    }
                    else if(m_daoPlayerProgression.AwardHistory[i].m_reason == Gameplay.Progression.ProgressionSystem.AwardReason.LevelUp)
                    {
                        // The LevelUp amount fills the level award pill shown on the level up and
                        // prestige screens.
                        m_levelAwardAmount.text = m_daoPlayerProgression.AwardHistory[i].m_amount.ToString();
                    }
					else if (m_daoPlayerProgression.AwardHistory[i].m_reason == Gameplay.Progression.ProgressionSystem.AwardReason.SeasonEnded)
					{
						// A SeasonEnded entry replaces any trophy totals gathered so far with its
						// own amount. Setting m_seasonEnded makes the Trophies branch skip every
						// later entry.
						m_TrophyChange               = m_daoPlayerProgression.AwardHistory[i].m_amount;
                        m_TrophyChangeDisplay = m_daoPlayerProgression.AwardHistory[i].m_amount;
                        m_StreakChangeDisplay = m_daoPlayerProgression.AwardHistory[i].m_amount;
						m_seasonEnded = true;
					}
                    else if (m_daoPlayerProgression.AwardHistory[i].m_reason == Gameplay.Progression.ProgressionSystem.AwardReason.PromotionPrize)
                    {
                        PopulatePromotionPrize(m_daoPlayerProgression.AwardHistory[i]);
                    }
                    else if (m_daoPlayerProgression.AwardHistory[i].m_type == Gameplay.Progression.ProgressionSystem.AwardType.Trophies && !m_seasonEnded)
					{
						// Trophy awards add to the total to animate and to one of two display
						// totals. For example, a +20 win and a +5 Streak award give m_TrophyChange
						// 25, m_TrophyChangeDisplay 20 and m_StreakChangeDisplay 5, and set
						// m_onStreak.
						m_TrophyChange               += m_daoPlayerProgression.AwardHistory[i].m_amount;
                        if (m_daoPlayerProgression.AwardHistory[i].m_reason == Gameplay.Progression.ProgressionSystem.AwardReason.Streak)
                        {
                            m_StreakChangeDisplay += m_daoPlayerProgression.AwardHistory[i].m_amount;
                            m_onStreak = true;
                        }
                        else
                        {
                            m_TrophyChangeDisplay += m_daoPlayerProgression.AwardHistory[i].m_amount;
                        }
					}
				}

                // check for negative modifiers from deserters and add it to the breakdown
                if (isDeserter)
                {
					// The penalty pill goes next to the last breakdown pill filled. With three XP
					// awards index is 3, so negative pill 2 is shown. With no XP awards the target
					// is -1, so every negative pill is hidden.
					int lastFilledPillIndex = index - 1;
					int breakdownPillLength = m_XPNegativeBonusPills.Length;
					for (int j = 0; j < breakdownPillLength; ++j)
					{
						bool value = false;
						if (j == lastFilledPillIndex)
                        {
							value = true;
							m_XPNegativeBonusAmounts[j].text = deserterMultiplier;
						}
						// toggle this pill as needed.
						if (m_XPNegativeBonusPills[j].activeSelf != value)
						{
							m_XPNegativeBonusPills[j].SetActive(value);
						}
                    }
                }

                //Display the data
				m_currentlyDisplayedXp       = m_daoPlayerProgression.PreviousXP;
                // The display starts from the pre-match values and UpdateAwards counts m_xpAwarded
                // onto them. The level and prestige comparisons decide whether the XP screen leads
                // to level up or prestige.
                m_currentlyDisplayedLevel = m_daoPlayerProgression.PreviousLevel;
                m_currentlyDisplayedPrestige = m_daoPlayerProgression.PreviousPrestige;
				m_xpLeveledUp                = m_daoPlayerProgression.PreviousLevel != (int)m_daoPlayerProgression.Level;
                m_xpPrestiged = m_daoPlayerProgression.PreviousPrestige != (int)m_daoPlayerProgression.Prestige;
                m_XPCounter.text = refXpSys.CalculateXPtoLevelFromXP(m_currentlyDisplayedLevel, m_currentlyDisplayedXp).ToString();

                if (m_daoPlayerSeason != null)
                {
                    // The trophy count starts at the new total minus the change. For example, 1225
                    // trophies after a +25 change start the display at 1200, and the rankings
                    // screen counts up to 1225.
                    m_TrophyPrevious = m_daoPlayerSeason.Trophies - m_TrophyChange;
                }

                //this needs to be set so we don't get Player 1 Profile setting
                m_rankDivisionIcon.SetPlatformId(m_leadPersona.PlatformID);
                m_rankDivisionIcon._SetActive(true);
                
                m_prestigeAvatar.SetPlatformId(m_leadPersona.PlatformID);
                m_previousPrestigeAvatar.SetPlatformId(m_leadPersona.PlatformID);

                // display playing level
                m_XPLevelIndicator.SetPlatformId(m_leadPersona.PlatformID);
                m_XPLevelIndicator._SetActive(true);
                // The level indicator first gets the full level gain, then is corrected below to
                // the gap between the current level and the level the starting XP amounts to.
                int levelOffset = (int)m_daoPlayerProgression.Level - m_daoPlayerProgression.PreviousLevel;
                m_XPLevelIndicator.SetLevelOffset(levelOffset);

                // Elite ranks are stored from zero and shown from one. PreviousRank 4 and Rank 1
                // display 5 first, and the elite screen steps the number down to 2.
                if (isElite())
				{
					m_eliteCurrent = m_daoPlayerSeason.Rank + 1;
					m_elitePrevious = m_daoPlayerSeason.PreviousRank + 1;
					m_eliteRankNumber.text = m_elitePrevious.ToString();
				}
				else
                {
					// Non-elite players get the rank wheel set from m_TrophyPrevious. The division
					// comparison then flags a promotion or a relegation; an unchanged division
					// sets neither flag.
					CalculateRankPercentage();

                    if (m_daoPlayerSeason.Division > m_daoPlayerSeason.PreviousDivision)
                    {
                        m_rankUP = true;
                        m_rankDivisionIcon.SetOffset(m_daoPlayerSeason.Division - m_daoPlayerSeason.PreviousDivision);
					}
					else if (m_daoPlayerSeason.Division < m_daoPlayerSeason.PreviousDivision)
                    {
						m_rankDown = true;
					}
                }

                //update the XP display fill.  (value when 100 = complete)
                int levelFromStartXp             = refXpSys.ComputeLevelFromXp(m_currentlyDisplayedLevel, m_currentlyDisplayedPrestige, m_currentlyDisplayedXp);
                // Asks the progression system which level the starting XP amounts to and how much
                // XP is left over in it. The wheel fill and the "XP to next level" counter come
                // from that pair, using the same steps UpdateAwards repeats every frame while
                // counting.
                int xpLeftOverFromStart          = refXpSys.ComputeLeftOverXpFromXP(m_currentlyDisplayedLevel, m_currentlyDisplayedPrestige, m_currentlyDisplayedXp);
                float xpPercentageFillFromStart  = refXpSys.CalculateLevelThresholdRatioFromXp(levelFromStartXp, xpLeftOverFromStart);
                int xpToNextDisplayFromFromStart = refXpSys.CalculateXPtoLevelFromXP(levelFromStartXp, xpLeftOverFromStart);
                int levelOffsetFromCurrent       = (int)m_daoPlayerProgression.Level - levelFromStartXp;

                //set level indicators
                m_XPPercentageWheel.fillAmount          = xpPercentageFillFromStart;
                m_XPPercentageWheelHighlight.fillAmount = xpPercentageFillFromStart;
                m_XPCounter.text                        = xpToNextDisplayFromFromStart.ToString();
                m_XPLevelIndicator.SetLevelOffset(levelOffsetFromCurrent);

				// Once this is true, UpdateAwards never recalculates, and the screen logic below
				// the delay check is allowed to run.
				m_awardsReady = true;
			}
		}

		/// <summary>
		/// Called every frame after SetupAwardsHelper. It computes the awards once, then after the
		/// initial delay drives the transitions and the counting for whichever screen is shown.
		/// </summary>
		public void UpdateAwards()
		{
			// The delay counts down from the first call, even before the awards are ready, so they
			// can be computed during the delay.
			m_timerDelayCountdown -= Time.deltaTime;

			ProgressionSystem refXpSys = ProgressionSystem.Instance();
			// The real awards wait for the progression system to report the event complete. m_id
			// is set to eXp here even when CalculateAwards found no history and left m_awardsReady
			// false.
			if (!m_awardsReady && refXpSys.IsEventComplete && !m_inDebugMode)			//awards are calculated once
			{
				CalculateAwards();// Only call this once on awardsready set to false
				PopulateRankPills();
				DisplayEliteTriangles();
				m_id = EScreen.eXp;
			}
			else if (m_inDebugMode && !m_awardsReady)
			{
				// The debug path does not wait for the event and does not call
				// DisplayEliteTriangles.
				DebugCalculateAwards();
				PopulateRankPills();
				m_id = EScreen.eXp;
			}

			if (m_timerDelayCountdown <= 0.0f)
            {
                if (m_awardsReady)
                {
                    // transitionSequence runs only while the requested screen differs from the
                    // shown one. transitionInSequence runs every frame so that its frame-delay
                    // flags can advance.
                    if (m_previousId != m_id)
                    {
                        transitionSequence();
                    }
                    transitionInSequence();
                    // Screen logic waits until layer 0 of the animator is in none of the
                    // transition states and all four frame-delay flags are clear. This keeps
                    // counting and timers from starting while a screen is still animating in or
                    // out.
                    int c = m_awardsAnimator.GetCurrentAnimatorStateInfo(0).shortNameHash;
					if (c != m_toXPHash && c != m_toLevelUpHash && c != m_toPrestigeHash && c != m_toRankedNotEliteHash
					&& c != m_toRankedEliteHash && c != m_toRankedUnlockedHash && c != m_toPromotedHash && c != m_fromXPHash
					&& c != m_fromLevelUpHash && c != m_fromPrestigeHash && c != m_fromRankedNotEliteHash
					&& !m_delayAnimOneFrame && !m_delayAnimTwoFrame && !m_delayAnimOneFrameIn
					&& !m_delayAnimTwoFrameIn)
					{
						m_timer += Time.deltaTime;
						// The switch uses m_previousId, the screen on display. Once a screen
						// requests the next one by setting m_id and a From trigger, its own case
						// keeps running until transitionSequence swaps them.
						switch (m_previousId)
						{
							case EScreen.eXp:
							{
								if (m_xpAwarded > 0)
                                {
									// Each frame moves a share of the remaining XP, at least 1
									// point. With 1300 left and a 0.016 s frame, the step is 1300
									// × 0.064 = 83. With 10 left, 0.64 is raised to 1, so the last
									// points tick by one per frame. A step larger than what
									// remains moves all of it.
									int xpIncrease = (int)Math.Max(1, m_xpAwarded * (Time.deltaTime * m_xpMultiplier));
                                    if (xpIncrease > m_xpAwarded)
                                    {
                                        m_currentlyDisplayedXp += m_xpAwarded;
                                        m_xpAwarded -= m_xpAwarded;
                                    }
                                    else
                                    {
                                        m_currentlyDisplayedXp += xpIncrease;
                                        m_xpAwarded -= xpIncrease;
                                    }

                                    // The wheel, the counter and the level offset are all
                                    // recomputed from the new displayed XP, so the wheel wraps and
                                    // the offset drops each time a level threshold is crossed.
                                    int updatedLevelFromStartXp = refXpSys.ComputeLevelFromXp(m_currentlyDisplayedLevel, m_currentlyDisplayedPrestige, m_currentlyDisplayedXp);
                                    int updatedXpLeftOverFromStart = refXpSys.ComputeLeftOverXpFromXP(m_currentlyDisplayedLevel, m_currentlyDisplayedPrestige, m_currentlyDisplayedXp);
                                    float updatedXpPercentageFillFromStart = refXpSys.CalculateLevelThresholdRatioFromXp(updatedLevelFromStartXp, updatedXpLeftOverFromStart);
                                    int updatedXpToNextDisplayFromFromStart = refXpSys.CalculateXPtoLevelFromXP(updatedLevelFromStartXp, updatedXpLeftOverFromStart);
                                    int updatedLevelOffsetFromCurrent = (int)m_daoPlayerProgression.Level - updatedLevelFromStartXp;

                                    // update xp indicators
                                    m_XPPercentageWheel.fillAmount = updatedXpPercentageFillFromStart;
									m_XPPercentageWheelHighlight.fillAmount = updatedXpPercentageFillFromStart;
                                    m_XPCounter.text = updatedXpToNextDisplayFromFromStart.ToString();
                                    m_XPLevelIndicator.SetLevelOffset(updatedLevelOffsetFromCurrent);

									// Update Dial Sounds and Events
									if (m_updatingXPDial == false)
									{
										m_updatingXPDial = true;

										m_onXPDialStarted.Execute(ref m_pageGDContext);
									}

									// Update XP Counter Sounds and Events
									if (m_updatingXPCounter == false)
									{
										m_updatingXPCounter = true;

										m_onXPCounterStarted.Execute(ref m_pageGDContext);
									}
								}
								else
								{
									// When nothing remains, the Ended lists fire once. The flags
									// being set guarantees a matching Started call happened first.
									if (m_updatingXPDial == true)
									{
										m_updatingXPDial = false;

										m_onXPDialEnded.Execute(ref m_pageGDContext);
									}

									// Update XP Counter Sounds and Events
									if (m_updatingXPCounter == true)
									{
										m_updatingXPCounter = false;

										m_onXPCounterEnded.Execute(ref m_pageGDContext);
									}
								}

								// After m_timerXP seconds the next screen is picked. A level
								// change, or the level or prestige debug flag, goes to prestige or
								// level up. Otherwise a ranked lobby, or the rank or elite debug
								// flag, goes to elite or rankings. With none of these the timer
								// resets and the XP screen stays.
								if (m_timer >= m_timerXP && !m_delayAnimOneFrame)
                                {
									if (m_xpLeveledUp || (m_dRF & debugResultsFlags.level) == debugResultsFlags.level || (m_dRF & debugResultsFlags.prestige) == debugResultsFlags.prestige)
                                    {
										if (m_xpPrestiged || (m_dRF & debugResultsFlags.prestige) == debugResultsFlags.prestige)
                                        {
											m_id = EScreen.ePrestige;
                                        }
                                        else
                                        {
											m_id = EScreen.eLevelUp;
                                        }

										// m_delayAnimOneFrame holds this case and
										// transitionSequence back for two frames while the
										// animator enters the From state.
										m_awardsAnimator.SetTrigger(c_fromXPTrigger);
										m_delayAnimOneFrame = true;
									}
									else if (m_currentLobbyType == (Gameplay.ELobbyType.Ranked) || (m_dRF & debugResultsFlags.rank) == debugResultsFlags.rank || (m_dRF & debugResultsFlags.elite) == debugResultsFlags.elite)
                                    {
										if (isElite() || (m_dRF & debugResultsFlags.elite) == debugResultsFlags.elite)
                                        {
											m_id = EScreen.eElite;
                                        }
                                        else
                                        {
											m_id = EScreen.eRankings;
                                        }

										m_awardsAnimator.SetTrigger(c_fromXPTrigger);
										m_delayAnimOneFrame = true;
									}

									m_timer = 0.0f;
								}
							}
							break;
							case EScreen.eLevelUp:
							{
								if (m_timer >= m_timerLevel && !m_delayAnimOneFrame)
                                {
									// Reaching exactly the configured ranked play unlock level, or
									// the unlocked debug flag, shows the ranked unlocked screen
									// instead of going to ranked screens.
									if (ProgressionSystem.Instance().ComputeLevelFromXp(m_currentlyDisplayedLevel, m_currentlyDisplayedPrestige, m_currentlyDisplayedXp) == GameAssetSystem.GetAsset<ProgressionProperties>().RankedPlayUnlockLevel || (m_dRF & debugResultsFlags.unlocked) == debugResultsFlags.unlocked)
                                    {
										m_id = EScreen.eRankedUnlocked;
										m_awardsAnimator.SetTrigger(c_fromLevelUpTrigger);
										m_delayAnimOneFrame = true;
									}
									else if (m_currentLobbyType == (Gameplay.ELobbyType.Ranked) || (m_dRF & debugResultsFlags.rank) == debugResultsFlags.rank)
                                    {
										if (isElite() || (m_dRF & debugResultsFlags.elite) == debugResultsFlags.elite)
                                        {
											m_id = EScreen.eElite;
                                        }
                                        else
                                        {
											m_id = EScreen.eRankings;
                                        }

										m_awardsAnimator.SetTrigger(c_fromLevelUpTrigger);
										m_delayAnimOneFrame = true;
									}

									m_timer = 0.0f;
								}
							}
							break;
							case EScreen.ePrestige:
							{
								if (m_timer >= m_timerPrestige && !m_delayAnimOneFrame)
                            	{
									// Prestige leads only to the ranked screens; outside ranked
									// play it stays up.
									if (m_currentLobbyType == (Gameplay.ELobbyType.Ranked) || (m_dRF & debugResultsFlags.rank) == debugResultsFlags.rank)
                                    {
										if (isElite() || (m_dRF & debugResultsFlags.elite) == debugResultsFlags.elite)
                                        {
											m_id = EScreen.eElite;
                                        }
                                        else
                                        {
											m_id = EScreen.eRankings;
                                        }

										m_awardsAnimator.SetTrigger(c_fromPrestigeTrigger);
										m_delayAnimOneFrame = true;
									}

									m_timer = 0.0f;
								}
							}
							break;
							case EScreen.eRankings:
							{
								// Trophies count until the displayed value equals the season
								// total. The rank dial and counter events bracket the counting the
								// same way the XP ones do.
								if (m_TrophyPrevious != m_daoPlayerSeason.Trophies)
								{
									int trophyIncrease = 0;
									if (m_TrophyChange > 0)
									{
										// A positive change moves a share of what remains each
										// frame, at least 1 point. With 100 left and a 0.016 s
										// frame, 1.6 truncates to 1, so most trophy counts tick
										// one per frame.
										trophyIncrease = (int)Math.Max(1, m_TrophyChange * (Time.deltaTime * m_trophyMultiplier));
										if (trophyIncrease > m_TrophyChange)
										{
											m_TrophyPrevious += m_TrophyChange;
											m_TrophyChange -= m_TrophyChange;
										}
										else
										{
											m_TrophyPrevious += trophyIncrease;
											m_TrophyChange -= trophyIncrease;
										}
									}
									else if (m_TrophyChange < 0)
									{
										// A negative change steps the displayed trophies down by
										// at least 1 point per frame and moves m_TrophyChange up
										// toward zero by the same amount.
										trophyIncrease = (int)Math.Max(1, - m_TrophyChange * (Time.deltaTime * m_trophyMultiplier));
										if (trophyIncrease < m_TrophyChange)
										{
											m_TrophyPrevious += m_TrophyChange;
											m_TrophyChange -= m_TrophyChange;
										}
										else
										{
											m_TrophyPrevious -= trophyIncrease;
											m_TrophyChange += trophyIncrease;
										}
									}

									// Update Dial Sounds and Events
									if (m_updatingRankDial == false)
									{
										m_updatingRankDial = true;

										m_onRankDialStarted.Execute(ref m_pageGDContext);
									}

									// Update Rank Counter Sounds and Events
									if (m_updatingRankCounter == false)
									{
										m_updatingRankCounter = true;

										m_onRankCounterStarted.Execute(ref m_pageGDContext);
									}
								}
								else
								{
									if (m_updatingRankDial == true)
									{
										m_updatingRankDial = false;

										m_onRankDialEnded.Execute(ref m_pageGDContext);
									}

									// Update Rank Counter Sounds and Events
									if (m_updatingRankCounter == true)
									{
										m_updatingRankCounter = false;

										m_onRankCounterEnded.Execute(ref m_pageGDContext);
									}
								}

								// The wheel is recomputed every frame from the counted trophies,
								// so the division shown switches as the count passes the
								// threshold.
								CalculateRankPercentage();

                                // The exit is timed only and does not wait for the trophy count to
                                // finish. Only a division change leads to the promotion screen;
                                // otherwise rankings stays up.
                                if (m_timer >= m_timerRanking && !m_delayAnimOneFrame)
                                {
                                    if (RankUP || RankDown)
                                    {
                                        m_id = EScreen.ePromotion;
										m_timer = 0.0f;
										m_awardsAnimator.SetTrigger(c_fromRankedNotEliteTrigger);
										m_delayAnimOneFrame = true;
                                    }
                                }
							}
							break;
							case EScreen.ePromotion:
							break;
							case EScreen.eElite:
							{
                                // Shuffle the numbers like a slot machine to the end
								if (m_timer > 0.3f)
                                {
                                    if (m_eliteCurrent != m_elitePrevious)
                                    {
                                        if (m_eliteCurrent > m_elitePrevious)
                                        {
                                            ++m_elitePrevious;
                                        }
                                        else
                                        {
                                            --m_elitePrevious;
                                        }

										m_eliteRankNumber.text = m_elitePrevious.ToString();
									}

									m_timer = 0.0f;
								}
							}
							break;
							case EScreen.eRankedUnlocked:
							break;
						}
					}
				}



			}

		}

		/// <summary>
		/// Shows only the widgets belonging to m_id and sets the title. Each GameObject is compared
		/// with activeSelf before SetActive, so only changed objects are toggled. UI controls go
		/// through _SetActive.
		/// </summary>
		private void SetAwardScreen()
		{
			// The title is hidden only for eNotReady.
			m_XPTitle._SetActive(m_id == EScreen.eXp || m_id == EScreen.eLevelUp || m_id == EScreen.ePrestige
				|| m_id == EScreen.eRankings || m_id == EScreen.ePromotion || m_id == EScreen.eRankedUnlocked
                || m_id == EScreen.eElite);
			bool xpActive = m_id == EScreen.eXp;
			if (m_XPAwardDial.activeSelf != xpActive)
			{
				m_XPAwardDial.SetActive(xpActive);
			}
			m_XPCounter._SetActive(xpActive);
			m_XPToNextText._SetActive(xpActive);
			if (m_XPBreakdownParent.activeSelf != xpActive)
			{
				m_XPBreakdownParent.SetActive(xpActive);
			}
			m_XPLevelIndicator._SetActive(m_id == EScreen.eXp || m_id == EScreen.eLevelUp);
			bool reultsXpActive = m_id == EScreen.eXp || m_id == EScreen.eLevelUp || m_id == EScreen.ePrestige
				|| m_id == EScreen.eRankedUnlocked;
			if (m_resultsXp.activeSelf != reultsXpActive)
			{
				m_resultsXp.SetActive(reultsXpActive);
			}
			bool levelAwardActive = m_id == EScreen.eLevelUp || m_id == EScreen.ePrestige;
			if (m_levelAwardTitlePill.activeSelf != levelAwardActive)
			{
				m_levelAwardTitlePill.SetActive(levelAwardActive);
			}
			if (m_levelAwardAmountPill.activeSelf != levelAwardActive)
			{
				m_levelAwardAmountPill.SetActive(levelAwardActive);
			}
			bool rankActive = m_id == EScreen.eRankings;
			if (m_rankDialParent.activeSelf != rankActive)
			{
				m_rankDialParent.SetActive(rankActive);
			}
			m_rankToPromotionText._SetActive(rankActive);
			m_rankToNextDesc._SetActive(rankActive);
			bool eliteActive = m_id == EScreen.eElite;
			m_eliteRankNumber._SetActive(eliteActive);
			if (m_eliteIcon.activeSelf != eliteActive)
			{
				m_eliteIcon.SetActive(eliteActive);
			}
			bool isPrestige = (m_id == EScreen.ePrestige);
			m_prestigeAvatar._SetActive(isPrestige);
			m_previousPrestigeAvatar._SetActive(isPrestige);
            m_rankDivisionIcon._SetActive(m_id == AwardsHelper.EScreen.eRankings || m_id == EScreen.ePromotion);
            bool resultsRankActive = m_id == EScreen.eRankings || m_id == EScreen.ePromotion || m_id == EScreen.eElite;
            if (m_resultsRankings.activeSelf != resultsRankActive)
            {
                m_resultsRankings.SetActive(resultsRankActive);
            }
            bool rankingsBreakdown = m_id == EScreen.eRankings || m_id == EScreen.eElite;
            if(m_rankBreakdownParent.activeSelf != rankingsBreakdown)
            {
                m_rankBreakdownParent.SetActive(rankingsBreakdown);
            }
            bool promotionRankActive = (m_id == EScreen.eRankedUnlocked);
			if (m_resultsRankUnlock.activeSelf != promotionRankActive)
			{
				m_resultsRankUnlock.SetActive(promotionRankActive);
			}
			// The promotion prize is shown only on the promotion screen, after a rank up, and when
			// PopulatePromotionPrize recognised the prize type or the debug path set it.
			bool promotionPrize = (m_id == EScreen.ePromotion && RankUP && m_displayPromotionPrize);
			if (m_promotionRewardParent.activeSelf != promotionPrize)
			{
				m_promotionRewardParent.SetActive(promotionPrize);
			}

            // The rankings and elite screens share a title built from two translated parts.
            // Promotion prefers the promotion text when both RankUP and RankDown are set.
            switch (m_id)
            {
                case EScreen.eXp:
                    m_XPTitle.text = Localisation.GetTranslation("lng_xp_award");
                    break;
                case EScreen.eLevelUp:
                    m_XPTitle.text = Localisation.GetTranslation("lng_level_up");
                    break;
                case EScreen.ePrestige:
                    m_XPTitle.text = Localisation.GetTranslation("lng_level_up_prestige");
                    break;
                case EScreen.eRankings:
                case EScreen.eElite:
                    m_sb.Length = 0;
                    m_sb.Append(Localisation.GetTranslation("lng_ranking_1"));
                    m_sb.Append(" ");
                    m_sb.Append(Localisation.GetTranslation("lng_ranking_2b"));
                    m_XPTitle.text = m_sb.ToString();
                    break;
                case EScreen.ePromotion:
                    if (RankUP)
                    {
                        m_XPTitle.text = Localisation.GetTranslation("lng_promotion");
                    }
                    else if (RankDown)
                    {
                        m_XPTitle.text = Localisation.GetTranslation("lng_relegation");
                    }
                    break;
                case EScreen.eRankedUnlocked:
					m_XPTitle.text = Localisation.GetTranslation("lng_ranked_unlocked");
                    break;
            }
		}

		/// <summary>
		/// First half of a screen change. When a From trigger has just been set, the first call
		/// sets m_delayAnimTwoFrame and the second clears both flags. Only on a later call, once
		/// the animator is out of every From state, does it swap the widgets and make m_id the
		/// shown screen.
		/// </summary>
		private void transitionSequence()
		{
			if (!m_delayAnimOneFrame)
            {
                int current = m_awardsAnimator.GetCurrentAnimatorStateInfo(0).shortNameHash;
				if (current != m_fromXPHash && current != m_fromLevelUpHash && current != m_fromPrestigeHash
					&& current != m_fromRankedNotEliteHash)
				{
					SetAwardScreen();
					// m_animateIn hands over to transitionInSequence, which fires the To trigger
					// for the new screen.
					m_animateIn = true;
					m_previousId = m_id;
					m_timer = 0.0f;
				}
            }
			else if (m_delayAnimTwoFrame)
			{
				m_delayAnimTwoFrame = false;
				m_delayAnimOneFrame = false;
			}
			else
			{
				m_delayAnimTwoFrame = true;
			}
		}

		/// <summary>
		/// Second half of a screen change. It fires the To trigger for m_id once, then uses the
		/// same two-call delay with its own flags before UpdateAwards's screen logic is allowed to
		/// run.
		/// </summary>
		private void transitionInSequence()
		{
			if (m_animateIn)
			{
				switch (m_id)
				{
					case EScreen.eXp:
					{
						m_awardsAnimator.SetTrigger(c_toXPTrigger);
					}
					break;
					case EScreen.eLevelUp:
					{
						m_awardsAnimator.SetTrigger(c_toLevelUpTrigger);
					}
					break;
					case EScreen.ePrestige:
					{
						m_awardsAnimator.SetTrigger(c_toPrestigeTrigger);
					}
					break;
					case EScreen.eRankings:
					{
						m_awardsAnimator.SetTrigger(c_toRankedNotEliteTrigger);
					}
					break;
					case EScreen.eElite:
					{
                        m_awardsAnimator.SetTrigger(c_toRankedEliteTrigger);

						// Reads the arrows set by DisplayEliteTriangles, so that method must have
						// run for an arrow event to fire.
						if (m_eliteArrowUp.activeSelf)
						{
							m_onEliteTriangleUpStarted.Execute(ref m_pageGDContext);
						}
						else if (m_eliteArrowDown.activeSelf)
						{
							m_onEliteTriangleDownStarted.Execute(ref m_pageGDContext);
						}
						else if (m_eliteArrowSame.activeSelf)
						{
							m_onEliteTriangleRemainStarted.Execute(ref m_pageGDContext);
						}
					}
					break;
					case EScreen.ePromotion:
					{
                        m_awardsAnimator.SetTrigger(c_toPromotedTrigger);

                        // RankUP is checked first, so a player flagged both ways gets the
                        // promotion event.
                        if (RankUP)
                        {
                            m_onPromotionStarted.Execute(ref m_pageGDContext);
                        }
                        else if (RankDown)
                        {
                            m_onRelegationStarted.Execute(ref m_pageGDContext);
                        }
                    }
					break;
					case EScreen.eRankedUnlocked:
					{
						m_awardsAnimator.SetTrigger(c_toRankedUnlockedTrigger);
					}
					break;
				}
				m_timer = 0.0f;
				// The In delay flags keep UpdateAwards's screen logic paused for the next two
				// calls while the animator enters the To state.
				m_delayAnimOneFrameIn = true;
				m_animateIn = false;
			}
			else if (m_delayAnimOneFrameIn)
			{
				if (m_delayAnimTwoFrameIn)
				{
					m_delayAnimTwoFrameIn = false;
					m_delayAnimOneFrameIn = false;
				}
				else
				{
					m_delayAnimTwoFrameIn = true;
				}
			}
		}

		/// <summary>
		/// Hides all three elite arrows, then shows one. A lower rank number is better, so a
		/// current rank below the previous one shows the up arrow: 5 → 3 is up, 3 → 5 is down. For
		/// non-elite players the two values keep whatever they held, initially 0 and 0, which picks
		/// the same arrow.
		/// </summary>
		private void DisplayEliteTriangles()
		{
            if (m_eliteArrowUp.activeSelf )
			{
				m_eliteArrowUp.SetActive(false);
			}
            if (m_eliteArrowDown.activeSelf)
			{
				m_eliteArrowDown.SetActive(false);
			}
            if (m_eliteArrowSame.activeSelf)
			{
				m_eliteArrowSame.SetActive(false);
			}
			if (m_eliteCurrent < m_elitePrevious)
            {
                if (!m_eliteArrowUp.activeSelf)
                {
					m_eliteArrowUp.SetActive(true);
				}
            }
            else if (m_eliteCurrent == m_elitePrevious)
            {
                if (!m_eliteArrowSame.activeSelf)
                {
					m_eliteArrowSame.SetActive(true);
                }
            }
            else
            {
                if (!m_eliteArrowDown.activeSelf)
                {
					m_eliteArrowDown.SetActive(true);
                }
			}
		}

		/// <summary>
		/// Fills the rank wheel and the "points to promotion" text from the displayed trophies
		/// within a division. It is called once from CalculateAwards and then every frame on the
		/// rankings screen.
		/// </summary>
		private void CalculateRankPercentage()
        {
			int trophyInDivisionPrevious = 0;			// Player's Current Points in Their Current Division
			int currentDivision = m_daoPlayerSeason.PreviousDivision;
			List<DivisionBandEntry> divisionBands = ProgressionSystem.Instance().ConfigurationData.DivisionBands.Entries;		// All Division Values
			// The wheel stays on the pre-match division until the counted trophies pass the
			// threshold of the new one. A promotion needs more than the new division's MinPoints;
			// a relegation needs fewer than the old division's RelegationMinPoints.
			if (m_daoPlayerSeason.Division > m_daoPlayerSeason.PreviousDivision && m_TrophyPrevious > (int)divisionBands[(int)m_daoPlayerSeason.Division].MinPoints
				|| m_daoPlayerSeason.Division < m_daoPlayerSeason.PreviousDivision && m_TrophyPrevious < (int)divisionBands[m_daoPlayerSeason.PreviousDivision].RelegationMinPoints)
			{
				currentDivision = m_daoPlayerSeason.Division;
			}

			// Get the current division points and get the ratio percentage
			if (currentDivision == divisionBands.Count - 1)	// Player Is At the highest division.
			{
				// Set the rank fill to 100 since at the highest division
				m_rankPercentageWheel.fillAmount = 100f;
                // In the last division band there is no next division, so the wheel is shown full
                // and the text shows the trophy total.
                m_rankToPromotionText.text = m_TrophyPrevious.ToString();
                m_rankPercentageWheelHighlight.fillAmount = 100f;
                m_rankDivisionIcon.SetOffset(0);
			}
			else
			{
                // Get points of current division
                trophyInDivisionPrevious = m_TrophyPrevious - (int)divisionBands[currentDivision].RelegationMinPoints;

                // Get points into next division
                float pointsInNextDivision = divisionBands[currentDivision + 1].MinPoints;
                // The span of a division runs from its RelegationMinPoints to the next division's
                // MinPoints. With RelegationMinPoints 1000, next MinPoints 1500 and 1200 trophies,
                // that is 200 of 500, so the percentage is 40 and the fill 0.4.
                pointsInNextDivision -= (int)divisionBands[currentDivision].RelegationMinPoints;

                // Get the Ratio/Percentage
                int percentage = (int)((trophyInDivisionPrevious / pointsInNextDivision) * 100);

                // Set the rank fill
                m_rankPercentageWheel.fillAmount = (((float)percentage) / 100f);
                // With the same numbers the text shows 500 − 200 = 300 points left to promotion.
                m_rankToPromotionText.text = ((int)pointsInNextDivision - trophyInDivisionPrevious).ToString();
                m_rankPercentageWheelHighlight.fillAmount = (((float)percentage) / 100f);
                // The icon offset is the number of divisions still ahead of the one the wheel is
                // using. It drops to zero once the count crosses into the new division.
                m_rankDivisionIcon.SetOffset(m_daoPlayerSeason.Division - currentDivision);
			}
		}

		/// <summary>
		/// Elite is decided from the division before the match: the previous division must be the
		/// last configured band. If no configuration is loaded, the result is false.
		/// </summary>
		private bool isElite()
		{
			ConfigurationResult refData = ProgressionSystem.Instance().ConfigurationData;
			return refData != null && (m_daoPlayerSeason.PreviousDivision == refData.DivisionBands.Entries.Count - 1);
		}

        private void DebugCalculateAwards()
        {
			m_xpAwarded               = 1300;
			m_xpLeveledUp             = false;
			m_currentlyDisplayedXp    = 0;
			m_currentlyDisplayedLevel = 1;
            m_currentlyDisplayedPrestige = 0;
            m_xpPrestiged = false;
			m_TrophyChange            = 100;
			m_TrophyPrevious          = 0;
			m_displayPromotionPrize = true;
			{
				int length = m_XPNegativeBonusPills.Length;
				for (int i = 0; i < length; ++i)
				{
					if (!m_XPNegativeBonusPills[i].activeSelf)
					{
						m_XPNegativeBonusPills[i].SetActive(true);
					}
				}
			}
			{
				int length = m_XPNegativeBonusPills.Length;
				for (int i = 0; i < length; ++i)
				{
					if (!m_XPBreakdownPills[i].activeSelf)
					{
						m_XPBreakdownPills[i].SetActive(true);
					}
				}
			}

            //this needs to be set so we don't get Player 1 Profile setting
            m_prestigeAvatar.SetPlatformId(m_leadPersona.PlatformID);
            m_prestigeAvatar.SetDebug(true);
            m_previousPrestigeAvatar.SetPlatformId(m_leadPersona.PlatformID);
            m_previousPrestigeAvatar.SetDebug(true);

            // display playing level
            m_XPLevelIndicator.SetPlatformId(m_leadPersona.PlatformID);
            m_XPLevelIndicator.SetDebug(true);

            //this needs to be set so we don't get Player 1 Profile setting
            m_rankDivisionIcon.SetPlatformId(m_leadPersona.PlatformID);
            m_rankDivisionIcon.SetDebug(true);

			// Setting m_awardsReady stops UpdateAwards from calling this again.
			m_awardsReady = true;
		}

		/// <summary>
		/// Each Set method maps its booleans in order onto the parents of one panel, touching only
		/// those whose active state differs.
		/// </summary>
		private void SetRankedBreakdownPillOne(bool streak, bool trophies)
		{
			if (m_rankPanelOneParents[0].activeSelf != streak)
			{
				m_rankPanelOneParents[0].SetActive(streak);
			}
			if (m_rankPanelOneParents[1].activeSelf != trophies)
			{
				m_rankPanelOneParents[1].SetActive(trophies);
			}
		}

		private void SetRankedBreakdownPillTwo(bool seasonEnd, bool lootbox, bool title, bool trophies)
		{
			if (m_rankPanelTwoParents[0].activeSelf != seasonEnd)
			{
				m_rankPanelTwoParents[0].SetActive(seasonEnd);
			}
			if (m_rankPanelTwoParents[1].activeSelf != lootbox)
			{
				m_rankPanelTwoParents[1].SetActive(lootbox);
			}
			if (m_rankPanelTwoParents[2].activeSelf != title)
			{
				m_rankPanelTwoParents[2].SetActive(title);
			}
			if (m_rankPanelTwoParents[3].activeSelf != trophies)
			{
				m_rankPanelTwoParents[3].SetActive(trophies);
			}
		}

		private void SetRankedBreakdownPillThree(bool seasonEnd, bool lootbox, bool title)
		{
			if (m_rankPanelThreeParents[0].activeSelf != seasonEnd)
			{
				m_rankPanelThreeParents[0].SetActive(seasonEnd);
			}
			if (m_rankPanelThreeParents[1].activeSelf != lootbox)
			{
				m_rankPanelThreeParents[1].SetActive(lootbox);
			}
			if (m_rankPanelThreeParents[2].activeSelf != title)
			{
				m_rankPanelThreeParents[2].SetActive(title);
			}
		}

		private void SetRankedBreakdownPillFour(bool seasonEnd)
		{
			if (m_rankPanelFourParents[0].activeSelf != seasonEnd)
			{
				m_rankPanelFourParents[0].SetActive(seasonEnd);
			}
		}

		/// <summary>
		/// Chooses which ranked breakdown rows to show from the streak, season-ended and elite
		/// state, then fills their texts. The booleans map to parents in order: One–Two to panel
		/// one, Three–Six to panel two, Seven–Nine to panel three and Ten to panel four. Four,
		/// Five, Eight and Nine stay false in this method.
		/// </summary>
		private void PopulateRankPills()
		{
			bool v_setActiveOne = false;
			bool v_setActiveTwo = false;
			bool v_setActiveThree = false;
			bool v_setActiveFour = false;
			bool v_setActiveFive = false;
			bool v_setActiveSix = false;
			bool v_setActiveSeven = false;
			bool v_setActiveEight = false;
			bool v_setActiveNine = false;
			bool v_setActiveTen = false;

			bool isElite = this.isElite();
			var v_streakTrophyObj = (GameObject)null;
			var v_trophyIconObj = (GameObject)null;
			var v_streakTrophyUiText = (UiText)null;
			var v_rankingTrophyUiText = (UiText)null;
			var v_rankTextUiText = (UiText)null;
			var v_seasonEndUiText = (UiText)null;
			// With a streak, panel one shows the streak row and panel two its last row. The trophy
			// and label texts come from panel two. While the season is running, a non-elite player
			// also gets panel four and the prize objects of panel three, and an elite player gets
			// panel three's first row.
			if (m_onStreak)
			{
				v_setActiveOne = true;
				v_setActiveSix = true;
				v_streakTrophyUiText = m_rankPanelOneTexts[0];
				v_rankingTrophyUiText = m_rankPanelTwoTexts[0];
				v_rankTextUiText = m_rankPanelTwoTexts[2];
				if (!m_seasonEnded)
				{
					if (!isElite)
					{
                        v_setActiveTen = true;
						v_streakTrophyObj = m_rankPanelThreeParents[1];
						v_trophyIconObj = m_rankPanelThreeParents[2];
						v_seasonEndUiText = m_rankPanelThreeTexts[0];
					}
                    else
                    {
                        v_setActiveSeven = true;
                    }
				}
			}
			else
			{
				// Without a streak, panel one shows its second row and its own texts. While the
				// season is running, a non-elite player gets panel three's first row and the prize
				// objects of panel two, and an elite player gets panel two's first row.
				v_setActiveTwo = true;
				v_rankingTrophyUiText = m_rankPanelOneTexts[1];
				v_rankTextUiText = m_rankPanelOneTexts[2];
				if (!m_seasonEnded)
				{
					if (!isElite)
					{
						v_streakTrophyObj = m_rankPanelTwoParents[1];
						v_trophyIconObj = m_rankPanelTwoParents[2];
						v_setActiveSeven = true;
						v_seasonEndUiText = m_rankPanelTwoTexts[1];
					}
                    else
                    {
                        v_setActiveThree = true;
                    }
				}
			}
			SetRankedBreakdownPillOne(v_setActiveOne, v_setActiveTwo);
			SetRankedBreakdownPillTwo(v_setActiveThree, v_setActiveFour, v_setActiveFive, v_setActiveSix);
			SetRankedBreakdownPillThree(v_setActiveSeven, v_setActiveEight, v_setActiveNine);
			SetRankedBreakdownPillFour(v_setActiveTen);

			// Only non-elite players in a running season show the next division's prize, and only
			// they had prize objects and a prize text chosen above.
			if (!isElite && !m_seasonEnded)
			{
                var v_promotionIsLootBox = false;
				if (HandleNextDivisionPrize(v_seasonEndUiText, out v_promotionIsLootBox))
				{
					// A box prize shows the object held in v_streakTrophyObj and hides the icon
					// object; any other prize does the reverse.
					if (v_streakTrophyObj.activeSelf != v_promotionIsLootBox)
					{
						v_streakTrophyObj.SetActive(v_promotionIsLootBox);
					}
					if (v_trophyIconObj.activeSelf == v_promotionIsLootBox)
					{
						v_trophyIconObj.SetActive(!v_promotionIsLootBox);
					}
				}
				else
				{
					// When no prize is shown, the prize rows are replaced by panel two's first row
					// without a streak or panel three's first row with one, and panel four is
					// hidden.
					v_setActiveThree = m_onStreak == false;
					v_setActiveSeven = m_onStreak == true;
					v_setActiveTen = false;
					SetRankedBreakdownPillTwo(v_setActiveThree, v_setActiveFour, v_setActiveFive, v_setActiveSix);
					SetRankedBreakdownPillThree(v_setActiveSeven, v_setActiveEight, v_setActiveNine);
					SetRankedBreakdownPillFour(v_setActiveTen);
				}
			}

			// Only texts chosen above are written, so rows left hidden keep their old text.
			if (m_onStreak && v_streakTrophyUiText != null)
			{
				v_streakTrophyUiText.text = m_StreakChangeDisplay.ToString();
			}
			if (v_rankingTrophyUiText != null)
			{
				v_rankingTrophyUiText.text = m_TrophyChangeDisplay.ToString();
			}
			if (v_rankTextUiText != null)
			{
				// The label switches between season ended and ranking points according to
				// m_seasonEnded.
				v_rankTextUiText.SetTranslation(
					m_seasonEnded ? Localisation.GetTranslation("lng_season_ended") : Localisation.GetTranslation("lng_ranking_points"), true);
			}
		}

		/// <summary>
		/// Looks up the promotion prize of the next division and reports whether it is a box prize.
		/// The box count is written into the given text.
		/// </summary>
		private bool HandleNextDivisionPrize(UiText lootboxValutText, out bool islootbox)
		{
			// The out value first gets what m_promotionIsLootbox held and the field is cleared.
			// Both are recomputed before the final return.
			islootbox = m_promotionIsLootbox;
			m_promotionIsLootbox = false;

			// if the last promoted division is higher
			if (m_daoPlayerSeason.LastValidatedPromotionPrizeDivisionID > m_daoPlayerSeason.Division
				&& m_daoPlayerSeason.LastValidatedPromotionPrizeDivisionID == m_daoPlayerSeason.Division
				&& !m_rankUP)
			{
				return false;
			}

			var v_refData = ProgressionSystem.Instance();
			var v_divisions = v_refData.ConfigurationData.DivisionBands.Entries;
			//Get next divsion prize
			if ((m_daoPlayerSeason.Division + 1) < v_divisions.Count)
			{
				// The prize belongs to the division after the current one. In the last band there
				// is none, so the method returns true with islootbox false.
				var v_prizeCode = v_divisions[m_daoPlayerSeason.Division + 1].PromotionPrizeCode;
				int v_count;
				var v_prizes = v_refData.GetAwardDescriptionFromPrizeCode(v_prizeCode, ProgressionSystem.AwardReason.LevelUp, out v_count);
				// Entries are read in order and later ones override earlier ones: a Boxes entry
				// sets lootbox and writes its amount, and an Unlock entry clears it.
				for (int i = 0; i < v_count; ++i)
				{
					if (v_prizes[i].m_type == ProgressionSystem.AwardType.Unlock)
					{
						m_promotionIsLootbox = false;
					}
					else if (v_prizes[i].m_type == ProgressionSystem.AwardType.Boxes)
					{
						lootboxValutText.text = v_prizes[i].m_amount.ToString();
						m_promotionIsLootbox = true;
					}
				}
			}

			islootbox = m_promotionIsLootbox;
			return true;
		}


		/// <summary>
		/// Fills the promotion reward panel from a PromotionPrize award found in the award history.
		/// </summary>
		private void PopulatePromotionPrize(ProgressionSystem.AwardDescription awardDescription)
		{
			ProgressionSystem v_progSys = ProgressionSystem.Instance();
			bool v_isLootbox = false;
			if (awardDescription.m_type == ProgressionSystem.AwardType.Unlock)
			{
				// An unlock shows its name tag in the title text. v_isLootbox true here selects
				// the title parent.
				Progression.UnlockDescription prizeDescription = v_progSys.GetUnlockDescriptionFromId(awardDescription.m_awardId);
				m_promotionRewardTitleText.text = prizeDescription.m_nameLocTag;
				v_isLootbox = true;
				m_displayPromotionPrize = true;
			}
			else if (awardDescription.m_type == ProgressionSystem.AwardType.Boxes)
			{
				// A Boxes prize shows its count; v_isLootbox false selects the lootbox parent.
				m_promotionRewardLootboxText.text = awardDescription.m_amount.ToString();
				v_isLootbox = false;
				m_displayPromotionPrize = true;
			}

			// Exactly one of the two parents ends up active. An award of any other type leaves
			// v_isLootbox false, which shows the lootbox parent but leaves m_displayPromotionPrize
			// unchanged.
			if (m_promotionRewardLootboxParent.activeSelf == v_isLootbox)
			{
				m_promotionRewardLootboxParent.SetActive(!v_isLootbox);
			}
			if (m_promotionRewardTitleParent.activeSelf != v_isLootbox)
			{
				m_promotionRewardTitleParent.SetActive(v_isLootbox);
			}
		}
		#endregion

		#region Helpers
		/// <summary>
		/// Screens of the awards flow. eNotReady is the state before any award has been computed
		/// and matches no case in the switches.
		/// </summary>
		private enum EScreen
		{
			eXp = 0,
			eLevelUp,
			ePrestige,
			eRankings,
			ePromotion,
			eElite,
			eRankedUnlocked,
			eNotReady
		}

		/// <summary>
		/// Hashes compared with the animator's current state short-name hash to detect a screen
		/// still playing out or in. They are built from the trigger constants where the state name
		/// matches the trigger.
		/// </summary>
		private int m_fromXPHash = Animator.StringToHash(c_fromXPTrigger);
		private int m_fromLevelUpHash = Animator.StringToHash(c_fromLevelUpTrigger);
		private int m_fromPrestigeHash = Animator.StringToHash(c_fromPrestigeTrigger);
		/// <summary>
		/// This state name is a separate string, not a trigger constant.
		/// </summary>
		private int m_fromRankedNotEliteHash = Animator.StringToHash("From Rank/Trophies");

		private int m_toXPHash = Animator.StringToHash(c_toXPTrigger);
		private int m_toLevelUpHash = Animator.StringToHash(c_toLevelUpTrigger);
		private int m_toPrestigeHash = Animator.StringToHash(c_toPrestigeTrigger);
		private int m_toRankedNotEliteHash = Animator.StringToHash("To Rank/Trophies");
		private int m_toPromotedHash = Animator.StringToHash(c_toPromotedTrigger);
		private int m_toRankedEliteHash = Animator.StringToHash("To Elite");
		private int m_toRankedUnlockedHash = Animator.StringToHash(c_toRankedUnlockedTrigger);
		[ShowInUiEditor] public Animator m_awardsAnimator;

		private Player.Persona m_leadPersona								= null;
		private Player.DAOPlayerProgression m_daoPlayerProgression			= null;
		private Player.DAOPlayerSeason m_daoPlayerSeason = null;
		/// <summary>
		/// m_xpAwarded holds the XP still to count onto m_currentlyDisplayedXp. m_TrophyChange
		/// likewise holds the trophies still to count onto m_TrophyPrevious.
		/// </summary>
		private int m_xpAwarded                                             = 0;
		private int m_TrophyChange                                          = 0;
        /// <summary>
        /// The two display totals split the trophy change into its non-streak and streak parts for
        /// the breakdown texts. They are not changed by the counting.
        /// </summary>
        private int m_TrophyChangeDisplay = 0;
        private int m_StreakChangeDisplay = 0;
        private bool m_onStreak                                             = false;
		private int m_TrophyPrevious                                        = 0;
		private bool m_xpLeveledUp                                          = false;
        private bool m_xpPrestiged = false;
        private int m_currentlyDisplayedXp                                  = 0;
        private int m_currentlyDisplayedLevel = 0;
        private int m_currentlyDisplayedPrestige = 0;
        private bool m_awardsReady                                          = false;
		private bool m_rankUP                                               = false;
		private bool m_rankDown                                             = false;
		private int m_eliteCurrent                                          = 0;
		private int m_elitePrevious                                         = 0;
		private bool m_promotionIsLootbox                                   = false;
		private bool m_displayPromotionPrize                                = false;
		private bool m_seasonEnded                                          = false;
		/// <summary>
		/// Frame-delay flags for the Out and In halves of a transition. While any is set,
		/// UpdateAwards's screen logic is paused.
		/// </summary>
		private bool m_delayAnimOneFrame = false;
		private bool m_delayAnimTwoFrame = false;
		private bool m_delayAnimOneFrameIn = false;
		private bool m_delayAnimTwoFrameIn = false;
		private bool m_animateIn = false;
		/// <summary>
		/// Reused for the deserter and rankings title text.
		/// </summary>
		private StringBuilder m_sb                                          = new StringBuilder(64);
		/// <summary>
		/// Multipliers give the share of the remaining XP or trophies counted per second, scaled by
		/// the frame time: 4 moves 6.4% of what remains in a 0.016 s frame.
		/// </summary>
		private float m_xpMultiplier                                        = 4.0f;
		private float m_trophyMultiplier                                    = 1.0f;
		#endregion
	}
}
