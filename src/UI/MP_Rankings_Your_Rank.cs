/*
 * Builds the "your rank" page, showing the previous, current and next division panels for the
 * local lead persona. Open subscribes to the UiServer connection and session status events and
 * reads the division band count from the progression configuration. If a lead persona exists, it
 * resets panel visibility and picks header and body sprites by whether the player is in the
 * lowest, an ordinary, the second-to-top or the top division. It then fills in the next division's
 * prize through HandleNextDivisionPrize. Close removes the handlers that Open added, so Close
 * depends on Open having run first. While the page is open, losing the connection or the session
 * raises a leaderboard error popup with reconnect and back buttons.
 */
using System;
using Engine;
using Engine.UI;
using UnityEngine;

namespace UI
{
	// ------------------------------------------------------------------------
	public class MP_Rankings_Your_Rank 
		: 
		MenuPage
	{
		// ------------------------------------------------------------------------
		public static readonly int c_pageId = HashUtils.HashString("MP_Rankings_Your_Rank");

		/// <summary>
		/// Previous-division pills are shown only when Division is above 0. Next-division pills are
		/// shown whenever the player is below the top division.
		/// </summary>
		[ShowInUiEditor]
		public GameObjectArray m_previousDivisionPill;
		[ShowInUiEditor]
		public GameObjectArray m_nextDivisionPill;
		/// <summary>
		/// Hidden in the top division, and also whenever the current band's RelegationMinPoints is
		/// 0.
		/// </summary>
		[ShowInUiEditor]
		public GameObject m_previousDivisionScore;

		[ShowInUiEditor]
		public UiImage m_previousHeaderImage;
		[ShowInUiEditor]
		public UiImage m_currentHeaderImage;
		[ShowInUiEditor]
		public UiImage m_nextHeaderImage;

		[ShowInUiEditor]
		public UiImage m_previousBodyImage;
		[ShowInUiEditor]
		public UiImage m_currentBodyImage;
		[ShowInUiEditor]
		public UiImage m_nextBodyImage;


		[ShowInUiEditor]
		public UiText m_nextDivisionTitlePrizeTitle;
		[ShowInUiEditor]
		public UiText m_nextDivisionTitlePrizeValue;
		[ShowInUiEditor]
		public UiText m_nextDivisionLootboxPrizeTitle;
		[ShowInUiEditor]
		public UiText m_nextDivisionLootboaxPrizeValue;
		[ShowInUiEditor]
		public UiImage m_nextDivisionLootboaxPrizeImage;

		/// <summary>
		/// Blank panels stand in for the header and body image pair when there is no neighbouring
		/// division on that side.
		/// </summary>
		[ShowInUiEditor]
		public GameObject m_previousBlankPanel;
		[ShowInUiEditor]
		public GameObject m_nextBlankPanel;
		/// <summary>
		/// Shown only when the player is in the top division.
		/// </summary>
		[ShowInUiEditor]
		public GameObject m_eliteNumber;

		/// <summary>
		/// Shown in the top division, or when the current band's RelegationMinPoints is 0 and the
		/// player is not in division 0.
		/// </summary>
		[ShowInUiEditor]
		public GameObject m_previousCannotBeRelegated;

		Player.Persona m_leadpersona;
		/// <summary>
		/// Assigned only when a lead persona exists. HandleNextDivisionPrize reads it, so it must
		/// be called after this is set.
		/// </summary>
		Player.DAOPlayerSeason m_daoPlayerSeason;

		/// <summary>
		/// Kept so that Close unsubscribes from the same instance that Open subscribed to.
		/// </summary>
		UiServer m_uiServerInstance;

		Gameplay.Progression.ProgressionSystem m_progessionSystemInstance;

		//---------------------------------------------------------------------
		public override int GetPageId()
		{
			return c_pageId;
		}

		//---------------------------------------------------------------------
		public override void Open(UiPage originatorPage)
		{
			base.Open(originatorPage);

			m_uiServerInstance = UiServer.Instance();
			m_progessionSystemInstance = Gameplay.Progression.ProgressionSystem.Instance();

			// The subscription happens even when there is no lead persona. Close removes both
			// handlers unconditionally.
			m_uiServerInstance.ConnectionStatus.OnStatusChanged += OnConnectionStatusChanged;
			m_uiServerInstance.SessionStatus.OnStatusChanged += OnSessionStatusChanged;

			// With 5 bands the indices run 0 to 4. The branches below treat 4 as the top division
			// and 3 as the second-to-top.
			int divisionCount = m_progessionSystemInstance.ConfigurationData.DivisionBands.Entries.Count;

			m_leadpersona = Player.PersonaManager.Instance().LocalLeadPersona;
			// With no lead persona, every panel keeps whatever visibility it had from before.
			if (m_leadpersona != null)
			{
				// The reset block hides the blank panels, the cannot-be-relegated marker and the
				// elite number, and reactivates all four side images. This stops state left by an
				// earlier Open from leaking into this one.
				if (m_previousBlankPanel.activeSelf)
				{
					m_previousBlankPanel.SetActive(false);
				}

				if (m_nextBlankPanel.activeSelf)
				{
					m_nextBlankPanel.SetActive(false);
				}

				if (m_previousCannotBeRelegated.activeSelf)
				{
					m_previousCannotBeRelegated.SetActive(false);
				}

				m_previousHeaderImage._SetActive(true);
				m_previousBodyImage._SetActive(true);
				m_nextHeaderImage._SetActive(true);
				m_nextBodyImage._SetActive(true);

				if (m_eliteNumber.activeSelf)
				{
					m_eliteNumber.SetActive(false);
				}
				int pillCount = m_previousDivisionPill.Length;
				m_daoPlayerSeason = m_leadpersona.GetDAO<Player.DAOPlayerSeason>();
				DivisionProperties divisionProperties = GameAssetSystem.GetAsset<DivisionProperties>();
				// Division 0 is the lowest division, so there is nothing to show on the previous
				// side.
				if (m_daoPlayerSeason.Division > 0)
				{
					for (int i = 0; i < pillCount; ++i)
					{
						if (!m_previousDivisionPill[i].activeSelf)
						{
							m_previousDivisionPill[i].SetActive(true);
						}
					}

					m_previousHeaderImage.sprite = divisionProperties.YourRankHeaders[(int)DivisionProperties.ERankPageImageOrder.PreviousDivision];
					m_previousBodyImage.sprite = divisionProperties.YourRankBodies[(int)DivisionProperties.ERankPageImageOrder.PreviousDivision];
				}
				else
				{
					for (int i = 0; i < pillCount; ++i)
					{
						if (m_previousDivisionPill[i].activeSelf)
						{
							m_previousDivisionPill[i].SetActive(false);
						}
					}

					// In the lowest division the previous images get the empty sprites and are
					// hidden, and the blank panel takes their place.
					m_previousHeaderImage.sprite = divisionProperties.YourRankHeaders[(int)DivisionProperties.ERankPageImageOrder.EmptyDivision];
					m_previousBodyImage.sprite = divisionProperties.YourRankBodies[(int)DivisionProperties.ERankPageImageOrder.EmptyDivision];

					m_previousHeaderImage._SetActive(false);
					m_previousBodyImage._SetActive(false);

					if (!m_previousBlankPanel.activeSelf)
					{
						m_previousBlankPanel.SetActive(true);
					}
				}

				// Worked example with divisionCount 5: Division 0 to 2 uses the normal current and
				// next sprites. Division 3 uses the elite sprite for the next side. Division 4
				// uses the elite sprite for the current side and blanks the next side.
				if (m_daoPlayerSeason.Division < divisionCount-2)
				{
					m_currentHeaderImage.sprite = divisionProperties.YourRankHeaders[(int)DivisionProperties.ERankPageImageOrder.CurrentDivision];
					m_currentBodyImage.sprite = divisionProperties.YourRankBodies[(int)DivisionProperties.ERankPageImageOrder.CurrentDivision];

					m_nextHeaderImage.sprite = divisionProperties.YourRankHeaders[(int)DivisionProperties.ERankPageImageOrder.NextDivision];
					m_nextBodyImage.sprite = divisionProperties.YourRankBodies[(int)DivisionProperties.ERankPageImageOrder.NextDivision];

					if (!m_previousDivisionScore.activeSelf)
					{
						m_previousDivisionScore.SetActive(true);
					}
				}
				else if (m_daoPlayerSeason.Division < divisionCount-1)
				{
					m_currentHeaderImage.sprite = divisionProperties.YourRankHeaders[(int)DivisionProperties.ERankPageImageOrder.CurrentDivision];
					m_currentBodyImage.sprite = divisionProperties.YourRankBodies[(int)DivisionProperties.ERankPageImageOrder.CurrentDivision];

					// The division above is the top one, so the next side uses the elite artwork.
					m_nextHeaderImage.sprite = divisionProperties.YourRankHeaders[(int)DivisionProperties.ERankPageImageOrder.EliteDivision];
					m_nextBodyImage.sprite = divisionProperties.YourRankBodies[(int)DivisionProperties.ERankPageImageOrder.EliteDivision];
					if (!m_previousDivisionScore.activeSelf)
					{
						m_previousDivisionScore.SetActive(true);
					}
				}
				else if (m_daoPlayerSeason.Division == divisionCount - 1)
				{
					// In the top division there is no next division, so the next side is blanked,
					// the previous score is hidden, and the elite number and cannot-be-relegated
					// marker are shown.
					m_currentHeaderImage.sprite = divisionProperties.YourRankHeaders[(int)DivisionProperties.ERankPageImageOrder.EliteDivision];
					m_currentBodyImage.sprite = divisionProperties.YourRankBodies[(int)DivisionProperties.ERankPageImageOrder.EliteDivision];

					m_nextHeaderImage.sprite = divisionProperties.YourRankHeaders[(int)DivisionProperties.ERankPageImageOrder.EmptyDivision];
					m_nextBodyImage.sprite = divisionProperties.YourRankBodies[(int)DivisionProperties.ERankPageImageOrder.EmptyDivision];

					m_nextHeaderImage._SetActive(false);
					m_nextBodyImage._SetActive(false);

					if (m_previousDivisionScore.activeSelf)
					{
						m_previousDivisionScore.SetActive(false);
					}

					if (!m_nextBlankPanel.activeSelf)
					{
						m_nextBlankPanel.SetActive(true);
					}

					if (!m_eliteNumber.activeSelf)
					{
						m_eliteNumber.SetActive(true);
					}

					if (!m_previousCannotBeRelegated.activeSelf)
					{
						m_previousCannotBeRelegated.SetActive(true);
					}
				}

				// Each next pill is toggled only if its state differs from the target, so pills
				// already in the right state are left alone.
				bool shouldPillsBeActive = m_daoPlayerSeason.Division < divisionCount - 1;
				int arrayLength = m_nextDivisionPill.Length;
				for (int i = 0; i < arrayLength; ++i)
				{
					GameObject item = m_nextDivisionPill[i];
					if (item.activeSelf != shouldPillsBeActive)
					{
						item.SetActive(shouldPillsBeActive);
					}
				}

				// The band is looked up by the player's Division. This check runs after the branch
				// above, so a zero RelegationMinPoints overrides the previous-score visibility
				// that the branch set.
				if (m_progessionSystemInstance.ConfigurationData.DivisionBands.Entries[(int)m_daoPlayerSeason.Division].RelegationMinPoints == 0)
				{
					if (m_previousDivisionScore.activeSelf)
					{
						m_previousDivisionScore.SetActive(false);
					}

					// we are not in elite mode furthermore we aren't in the lowest division so this is safe.
					if (!m_previousCannotBeRelegated.activeSelf && m_daoPlayerSeason.Division != 0)
					{
						m_previousCannotBeRelegated.SetActive(true);
					}
				}


				// Must come after m_daoPlayerSeason is assigned above, because the prize lookup
				// indexes bands by its Division.
				HandleNextDivisionPrize();

			}
		}

		//---------------------------------------------------------------------
		public override void Close(UiPage causativePage, bool force = false)
		{
			// Relies on m_uiServerInstance having been cached in Open.
			m_uiServerInstance.ConnectionStatus.OnStatusChanged -= OnConnectionStatusChanged;
			m_uiServerInstance.SessionStatus.OnStatusChanged -= OnSessionStatusChanged;

			base.Close(causativePage, force);
		}

		//---------------------------------------------------------------------
		public override void GameUpdate(UiTimeDelta timeDelta)
		{
			base.GameUpdate(timeDelta);
		}

		//-----------------------------------------------------------------------------
		void HandleNextDivisionPrize()
		{
			// Skips the prize entirely in the top division. For example, with 5 bands and Division
			// 4, 4 + 1 < 5 is false.
			if (m_daoPlayerSeason.Division + 1 < m_progessionSystemInstance.ConfigurationData.DivisionBands.Entries.Count)
			{
				bool isTitlePrize = false;
				string nextDivisionPrizeCode = m_progessionSystemInstance.ConfigurationData.DivisionBands.Entries[m_daoPlayerSeason.Division + 1].PromotionPrizeCode;

				int nbOfPrizePerType = 0;
				// The loop is bounded by the count returned through the out parameter, not by the
				// array's length.
				Gameplay.Progression.ProgressionSystem.AwardDescription[] awardArray = m_progessionSystemInstance.GetAwardDescriptionFromPrizeCode(nextDivisionPrizeCode, Gameplay.Progression.ProgressionSystem.AwardReason.LevelUp, out nbOfPrizePerType);
				for (int i = 0; i < nbOfPrizePerType; i++)
				{
					// An Unlock award sets the title text and selects the title group. A Boxes
					// award sets the amount and selects the loot box group. Whichever of these
					// comes last in the array decides what is shown.
					if (awardArray[i].m_type == Gameplay.Progression.ProgressionSystem.AwardType.Unlock)
					{
						Progression.UnlockDescription unlockDescription = m_progessionSystemInstance.GetUnlockDescriptionFromId(awardArray[i].m_awardId);
						// The unlock's name localisation tag is assigned directly as the text.
						m_nextDivisionTitlePrizeValue.text = unlockDescription.m_nameLocTag;
						isTitlePrize = true;
						continue;
					}
					else if (awardArray[i].m_type == Gameplay.Progression.ProgressionSystem.AwardType.Boxes)
					{
						m_nextDivisionLootboaxPrizeValue.text = awardArray[i].m_amount.ToString();
						isTitlePrize = false;
					}
				}

				// The loot box group and the title group are shown as opposites, so exactly one of
				// them is visible.
				m_nextDivisionLootboxPrizeTitle._SetActive(!isTitlePrize);
				m_nextDivisionLootboaxPrizeValue._SetActive(!isTitlePrize);
				m_nextDivisionLootboaxPrizeImage._SetActive(!isTitlePrize);

				m_nextDivisionTitlePrizeTitle._SetActive(isTitlePrize);
				m_nextDivisionTitlePrizeValue._SetActive(isTitlePrize);

			}
		}

		//---------------------------------------------------------------------
		void TriggerConnectionError()
		{
			PopupData popup = PopupSystem.GetError(100, EErrorId.UnableToAccessLeaderboards);
			// Button 0 (input A) retries sign-in and button 1 (input B) returns to MP_Home.
			popup.SetButton(0, "lng_connect", UiInput.EInputType.A, OnErrorConnect);
			popup.SetButton(1, "lng_back", UiInput.EInputType.B, OnErrorBack);
			PopupSystem.Trigger(popup);
		}

		//---------------------------------------------------------------------
		public void OnErrorConnect()
		{
			// The sign-in result is delivered to OnConnectComplete.
			UiServer.Instance().TriggerSignIn(OnConnectComplete);
		}

		//---------------------------------------------------------------------
		public void OnErrorBack()
		{
			MenuSystem.Instance().Back(MP_Home.c_pageId);
		}

		//---------------------------------------------------------------------
		public void OnConnectComplete(bool valid)
		{
			// A failed sign-in sends the player back to MP_Home. A successful one leaves the page
			// open.
			if (!valid)
			{
				// Able to skip for this error
				MenuSystem.Instance().Back(MP_Home.c_pageId);
			}
		}

		//---------------------------------------------------------------------
		public void OnConnectionStatusChanged(OnlineStatus.StatusType newStatus)
		{
			if (newStatus != OnlineStatus.StatusType.Online)
			{
				// Checks both leaderboard errors so that repeated status changes do not queue
				// duplicate popups.
				if (!PopupSystem.Instance().IsPopupOpenOrQueued(EErrorId.UnableToRetrieveLeaderboardsGeneric) && !PopupSystem.Instance().IsPopupOpenOrQueued(EErrorId.UnableToAccessLeaderboards))
				{
					TriggerConnectionError();
				}
			}
		}

		//---------------------------------------------------------------------
		public void OnSessionStatusChanged(OnlineStatus.StatusType newStatus)
		{
			// Reacts only while the connection itself is online. Loss of the connection is handled
			// by OnConnectionStatusChanged.
			if (UiServer.Instance().ConnectionStatus.Status == OnlineStatus.StatusType.Online)
			{
				if (newStatus != OnlineStatus.StatusType.Online)
				{
					if (!PopupSystem.Instance().IsPopupOpenOrQueued(EErrorId.UnableToRetrieveLeaderboardsGeneric) && !PopupSystem.Instance().IsPopupOpenOrQueued(EErrorId.UnableToAccessLeaderboards))
					{
						TriggerConnectionError();
					}
				}
			}
		}
	}
}
