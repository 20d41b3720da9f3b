/*
 * Drives the end-of-match menu page: Open writes a title from the local lead entrant's rank or
 * team scores and, for Race, pre-fills one placeholder row per entrant. Each GameUpdate while the
 * page is on, the page either rewrites the rows from the race flow's live rankings or, once the
 * level flow reaches Outro, counts down m_openDuration on the options panel. The host or an
 * offline player can quit or rematch, and reaching the limit ends the game. Open subscribes to the
 * restart event and Close unsubscribes, so the two calls must stay paired.
 */
using Engine;
using Engine.UI;
using Gameplay;
using GameDesign;
using UnityEngine;
using UnityEngine.Networking;
using Multiplayer;
using System.Text;

namespace UI
{
	/// <summary>
	/// End-of-match page. Race mode shows a live finish list until the level flow reaches Outro;
	/// every mode then shows the options panel with a countdown that only the host (or an offline
	/// player) can act on.
	/// </summary>
	public class MP_ResultsRace : MenuPage
	{
		/// <summary>
		/// Sizes the reused builder that both countdown texts are formatted into; the builder is
		/// cleared with Length = 0 before each use.
		/// </summary>
		private const int				c_timerStringCapacity										= 16;
        private StringBuilder			m_timerString                                               = new StringBuilder(c_timerStringCapacity);

		/// <summary>
		/// Seconds the options panel stays up after Outro, compared against Time.deltaTime sums; at
		/// the default 0 the host finishes on the first Outro frame.
		/// </summary>
		[ShowInUiEditor] public float	m_openDuration												= 0.0f;
		[ShowInUiEditor] public UiText	m_titleText													= null;
		[ShowInUiEditor] public UiText	m_timerText													= null;

		[ShowInUiEditor] public GameObject m_optionsPanel											= null;
		[ShowInUiEditor] public UiButton  m_rematchButton											= null;
		[ShowInUiEditor] public UiButton  m_quitButton												= null;
		[ShowInUiEditor] public UiText    m_rematchVotesText										= null;
		[ShowInUiEditor] public UiText    m_quitVotesText											= null;

		[ShowInUiEditor] public GameObject m_resultsPanel											= null;
		[ShowInUiEditor] public UiText    m_racePanelCountdownText									= null;
		[ShowInUiEditor] public UiListDescription m_resultsList										= null;

		/// <summary>
		/// Seconds since Outro was first seen, reset only in Open.
		/// </summary>
		private float					m_openTimer													= 0.0f;
		/// <summary>
		/// Non-null only while a Race page is open; UpdateLiveResults uses this as its test for
		/// whether to fill the results list or show the waiting message.
		/// </summary>
		private StandardListContentProvider m_listContentProvider									= null;

		public static readonly int c_pageId															= HashUtils.HashString("MP_ResultsRace");
		public override int GetPageId()																{ return c_pageId; }
		/// <summary>
		/// True when networking is inactive (offline) or this machine is the host; it gates the
		/// buttons and the end-of-match trigger.
		/// </summary>
		private bool IsLocallyControlled															{ get { return NetworkManager.singleton.isNetworkActive == false || MMNetworkManager.IsHost == true; } }

		public override void Open(UiPage originatorPage)
		{
			base.Open(originatorPage);
			m_openTimer = 0.0f;

			// Any restart of the level flow, including one started from another page, sends this
			// page back to MP_Game through OnLevelFlowRestart.
			LevelFlowSystem.Instance().OnRestartFlow += OnLevelFlowRestart;

			switch(LevelLoadingContext.Instance().GameMode)
			{
				case EGameMode.Race:
				{
					GDEntrantObject leadPlayer = EntrantSystem.Instance().LocalLeadEntrant;

					LevelFlow levelFlow = LevelFlow.Instance();

					string rankSuffix = null;
					// GetEntrantRank is zero-based, so a returned 0 becomes 1 and reads "You
					// finished 1st!".
					int playerRank = levelFlow.GetEntrantRank(leadPlayer) + 1;
					switch(playerRank)
					{
						case 1: rankSuffix = "st"; break;
						case 2: rankSuffix = "nd"; break;
						case 3: rankSuffix = "rd"; break;
						default: rankSuffix = "th"; break;
					}

					m_titleText.text = "You finished " + playerRank + rankSuffix + "!";
					break;
				}
				case EGameMode.TeamDeathmatch:
				{
					LevelFlow levelFlow = LevelFlow.Instance();
					GDVehicleObject vehicle = EntrantSystem.Instance().LocalLeadEntrant.Vehicle;

					if(vehicle.Team != null)
					{
						TeamManager.TeamID team = vehicle.Team.ID;
						// Assumes exactly two teams: any team other than TeamA is scored
						// against TeamA.
						TeamManager.TeamID otherTeam = (team == TeamManager.TeamID.TeamA ? TeamManager.TeamID.TeamB : TeamManager.TeamID.TeamA);

						int teamScore = levelFlow.GetTeamScore(team); 
						int otherScore = levelFlow.GetTeamScore(otherTeam);
						if(teamScore > otherScore) m_titleText.text = "Victory!";
						else if(teamScore < otherScore) m_titleText.text = "Defeat!";
						else m_titleText.text = "Draw!";

						// Appends one line per team, indexed by casting 0 to numTeams - 1 to
						// TeamID.
						int numTeams = TeamManager.GetNumTeams();
						for(int i = 0; i < numTeams; ++i)
						{
							Team gameTeam = TeamManager.Instance().GetTeam((TeamManager.TeamID)i);
							Color teamColour = gameTeam.GetColor();

							int score = levelFlow.GetTeamScore(gameTeam.ID);

							// "X8" prints the colour code as eight uppercase hex digits inside a
							// rich-text color tag.
							m_titleText.text += "\nTeam <color=#" + ColorUtils.GetHexCode(teamColour).ToString("X8") + ">" + gameTeam.GetName() + "</color> : " + score;
						}
					}

					break;
				}
				default:
				{
					m_titleText.text = "<Game Mode NYI>";
					break;
				}
			}

			if(LevelLoadingContext.Instance().GameMode == EGameMode.Race)
			{
				m_listContentProvider = new StandardListContentProvider();
 
				int entryID = 0;
				EntrantSystem entrantSys = EntrantSystem.Instance();

				int numEntrants = entrantSys.GetEntrantCount();
				// Every entrant gets a placeholder row keyed by its index; UpdateLiveResults later
				// overwrites rows in rank order, so unfinished entrants keep this text.
				for (int e = 0; e < numEntrants; ++e)
				{
					string rankingText = (entryID + 1).ToString();
					SimpleTextEntryDescription content = new SimpleTextEntryDescription(entryID, rankingText + ") " + "Waiting for player to finish");
					m_listContentProvider.Add(content);

					++entryID;
				}
 
				UiList resultsList = m_resultsList.GetListInstance();
				resultsList.SetContentProvider(m_listContentProvider);

				if(!m_resultsPanel.activeSelf) m_resultsPanel.SetActive(true);
				if(m_optionsPanel.activeSelf) m_optionsPanel.SetActive(false);
			}
			else
			{
				if(m_resultsPanel.activeSelf) m_resultsPanel.SetActive(false);
				if(!m_optionsPanel.activeSelf) m_optionsPanel.SetActive(true);
			}
		}

		public override void Close(UiPage causativePage, bool force = false)
		{
			base.Close(causativePage, force);

			UiList list = m_resultsList.GetListInstance();
			list.SetContentProvider(null);

			m_listContentProvider = null;

			LevelFlowSystem levelFlowSys = LevelFlowSystem.Instance();
			if(levelFlowSys != null)
			{
				levelFlowSys.OnRestartFlow -= OnLevelFlowRestart;
			}
		}

		public override void GameUpdate(UiTimeDelta timeDelta)
		{
			if(m_state == EState.eState_On)
			{
				// This depends on the order of the state enum: every state before Outro counts
				// as still racing.
				if(LevelFlowSystem.Instance().GetCurrentState() < ELevelFlowState.Outro)
				{
					UpdateLiveResults();
				}
				else if(IsLocallyControlled == true)
				{
					if(m_resultsPanel.activeSelf) m_resultsPanel.SetActive(false);
					if(m_optionsPanel.activeSelf == false) m_optionsPanel.SetActive(true);

					m_openTimer += Time.deltaTime;
					// For example, with m_openDuration 10, the frame where the summed deltas reach
					// 10 triggers Finished instead of redrawing the buttons.
					if(m_openTimer >= m_openDuration)
					{
						GameStateManager.Instance().TriggerFromGame(GameStateManager.Error.Finished);
					}
					else 
					{
						m_quitButton._SetActive(true);
						m_rematchButton._SetActive(true);
						m_quitVotesText._SetActive(false);
						m_rematchVotesText._SetActive(false);

						UpdateTimer();
					}
				}
				else
				{
					if(m_resultsPanel.activeSelf) m_resultsPanel.SetActive(false);
					if(m_optionsPanel.activeSelf == false) m_optionsPanel.SetActive(true);

					// Clients advance the same timer only so their countdown display tracks the
					// host's; they never trigger the end themselves.
					m_openTimer += Time.deltaTime;
					m_titleText.text = "Waiting for host...";

					m_quitButton._SetActive(false);
					m_rematchButton._SetActive(false);
					m_quitVotesText._SetActive(false);
					m_rematchVotesText._SetActive(false);

					UpdateTimer();
				}
			}

			base.GameUpdate(timeDelta);
		}

		[UiActionable]
		public void OnQuitToMenu()
		{
			// Clients can reach this through the UI action, but nothing happens unless this
			// machine controls the match.
			if(IsLocallyControlled == true)
			{
				Quit();
			}
		}

		[UiActionable]
		public void OnRestartGame()
		{
			if(IsLocallyControlled == true)
			{
				Restart();
			}
		}

		private void Quit()
		{
			GameStateManager.Instance().TriggerFromGame(GameStateManager.Error.Quit);
		}

		private void Restart()
		{
			// The page leaves first, then the flow is restarted.
			MenuSystem.Instance().Back(MP_Game.c_pageId, false);
			LevelFlowSystem.Instance().RestartFlow();
		}

		private void OnLevelFlowRestart()
		{
			MenuSystem.Instance().Back(MP_Game.c_pageId, false);
		}

		private void UpdateLiveResults()
		{
			// A null provider means the mode is not Race, so there are no rows to update and the
			// options panel shows a waiting message instead.
			if(m_listContentProvider != null)
			{
				if(m_optionsPanel.activeSelf) m_optionsPanel.SetActive(false);
				if(m_resultsPanel.activeSelf == false) m_resultsPanel.SetActive(true);

				LevelFlow levelFlow = LevelFlow.Instance();
				if(levelFlow != null)
				{
					if(levelFlow is LevelFlowRace)
					{
						LevelFlowRace raceFlow = levelFlow as LevelFlowRace;
						int numEntrants = raceFlow.Rankings.Count;
						// Rankings[e] writes into row e, which assumes the number of ranked
						// entrants never exceeds the rows created in Open.
						for(int e = 0; e < numEntrants; ++e)
						{
							SimpleTextEntryDescription content = m_listContentProvider.GetEntry(e) as SimpleTextEntryDescription;
							string rankingText = (e + 1).ToString();
							content.Content = rankingText + ") " + raceFlow.Rankings[e].Entrant.name;
						}

						m_resultsList.GetListInstance().Refresh();

						m_timerString.Length = 0;
						// This countdown comes from the race flow, not from m_openTimer.
						m_timerString.AppendFormat("Time: {0:F2}s", raceFlow.GetRaceResultsTimeRemaining());
						m_racePanelCountdownText.text = m_timerString.ToString();
					}
				}
			}
			else
			{
				m_rematchVotesText.text = "Waiting for other players to finish...";
				m_rematchVotesText._SetActive(true);
				m_timerText._SetActive(false);

				m_quitButton._SetActive(false);
				m_rematchButton._SetActive(false);
				m_quitVotesText._SetActive(false);

				if(m_resultsPanel.activeSelf) m_resultsPanel.SetActive(false);
				if(m_optionsPanel.activeSelf == false) m_optionsPanel.SetActive(true);
			}
		}

		private void UpdateTimer()
		{
			if(m_timerText != null)
			{
				// Clamping keeps the display in 0 to m_openDuration: with a duration of 10 and a
				// timer of 12.5 the raw -2.5 shows as "Time: 0.00s".
				float timeRemaining = GenericUtils.Clamp(m_openDuration - m_openTimer, 0.0f, m_openDuration);

				m_timerString.Length = 0;
				m_timerString.AppendFormat("Time: {0:F2}s", timeRemaining);
				m_timerText.text = m_timerString.ToString();
			}
		}
	}
}
