/*
 * Fills the player profile page from the local persona when the page opens: XP progress wheel,
 * level indicator, current and highest elite-rank markers, and a notification on the player info
 * button. Values are read only in Open; Close and GameUpdate only defer to the base page.
 */
using Engine;
using Engine.UI;
using Gameplay.Progression;
using Progression;
using Progression.Shared;
using Player;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
	public class MP_Player_Profile : MenuPage
	{
		public static readonly int c_pageId = HashUtils.HashString("MP_Player_Profile");
		[ShowInUiEditor]
		public Image m_XPPercentageWheel;
		[ShowInUiEditor]
		public Image m_XPPercentageWheelHighlight;
		[ShowInUiEditor]
		public LevelIndicator m_levelIndicator;
		[ShowInUiEditor]
		public GameObject m_currentEliteRank;
		[ShowInUiEditor]
		public GameObject m_highestEliteRank;
		[ShowInUiEditor]
		public UiButton m_buttonPlayerInfo;
		public override int GetPageId()
		{
			return MP_Player_Profile.c_pageId;
		}
		public override void Open(UiPage originatorPage)
		{
			base.Open(originatorPage);
			Persona localPersona = PersonaManager.Instance().GetLocalPersona();
			// With no local persona, every widget keeps whatever state it already had.
			if (localPersona != null)
			{
				DAOPlayerProgression progression = localPersona.GetDAO<DAOPlayerProgression>();
				DAOPlayerSeason season = localPersona.GetDAO<DAOPlayerSeason>();
				DAOPlayerStats stats = localPersona.GetDAO<DAOPlayerStats>();
				// The level/XP ratio fills both the wheel and its highlight with the same amount.
				float levelProgressRatio = ProgressionSystem.Instance().CalculateLevelThresholdRatioFromXp((int)progression.Level, (int)progression.XP);
				this.m_XPPercentageWheel.fillAmount = levelProgressRatio;
				this.m_XPPercentageWheelHighlight.fillAmount = levelProgressRatio;
				this.m_levelIndicator.SetPlatformId(localPersona.PlatformID);
				// Elite means the last division index: with 5 divisions, division 4 shows the
				// marker. Checking activeSelf first avoids redundant SetActive calls.
				int divisionCount = GameAssetSystem.GetAsset<DivisionProperties>().Divisions.Length;
				if (season.Division == divisionCount - 1)
				{
					if (!this.m_currentEliteRank.activeSelf)
					{
						this.m_currentEliteRank.SetActive(true);
					}
				}
				else if (this.m_currentEliteRank.activeSelf)
				{
					this.m_currentEliteRank.SetActive(false);
				}
				if (stats.HighestDivision == divisionCount - 1)
				{
					if (!this.m_highestEliteRank.activeSelf)
					{
						this.m_highestEliteRank.SetActive(true);
					}
				}
				else if (this.m_highestEliteRank.activeSelf)
				{
					this.m_highestEliteRank.SetActive(false);
				}
				// The notification shows if any new unlock is a player title. The loop stops at
				// the first match, and an empty list leaves it off.
				bool notification = false;
				DAOPlayerUnlocks unlocks = localPersona.GetDAO<DAOPlayerUnlocks>();
				ProgressionSystem progressionSystem = ProgressionSystem.Instance();
				int count = unlocks.NewUnlocks.Count;
				for (int i = 0; i < count; i++)
				{
					string unlockId = unlocks.NewUnlocks[i];
					UnlockDescription unlockDescriptionFromId = progressionSystem.GetUnlockDescriptionFromId(unlockId);
					if (unlockDescriptionFromId.GetUnlockType() == ERewardType.PlayerTitle)
					{
						notification = true;
						break;
					}
				}
				this.m_buttonPlayerInfo.SetNotification(notification);
			}
		}
		public override void Close(UiPage causativePage, bool force = false)
		{
			base.Close(causativePage, force);
		}
		public override void GameUpdate(UiTimeDelta timeDelta)
		{
			base.GameUpdate(timeDelta);
		}
	}
}
