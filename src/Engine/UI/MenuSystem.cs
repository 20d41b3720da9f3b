/*
 * Keeps a single stack of menu pages: one current page, an optional pending next page and a
 * history of pages left while moving forward. Forward and Back ask the current page to close and
 * switch at once if it is already Off; otherwise they store m_nextPage or m_backPageId, and
 * GameUpdate completes the switch on the first frame the current page reports Off. Going back
 * trims history from the target entry onward. Every update also opens or closes the voice-chat and
 * player-info overlays to follow the current page's flags, and unpauses the game when leaving a
 * pauseable page for one that is not.
 */
using UnityEngine;
using System.Collections.Generic;

using Engine;
using UI;


namespace Engine.UI
{
	public class MenuSystem : UiSystemBase
	{
		/// <summary>
		/// Assigned in Initialise, so Instance() returns null until then.
		/// </summary>
		private static MenuSystem s_instance = null;

		protected MenuPage m_currentPage = null;
		protected MenuPage m_nextPage = null;
		/// <summary>
		/// Entries are in visit order, oldest first; the last entry is the page a Back() call with
		/// no id returns to.
		/// </summary>
		protected List<MenuPageHistory> m_menuHistory = new List<MenuPageHistory>();
		/// <summary>
		/// Index into m_menuHistory of a pending back target, with -1 meaning none is pending.
		/// </summary>
		protected int m_backPageId = -1;

		public MenuSystem()
		{
		}

		private void GameSystemUpdate()
		{
			// Either overlay may be absent, in which case its block is skipped.
			UiPage playerInfoPage = OverlaySystem.Instance().GetPageById(OP_PlayerInfo.c_pageId);
			UiPage voipPage = OverlaySystem.Instance().GetPageById(OP_Voip.c_pageId);

			if(voipPage != null)
			{
				bool needsVoip = false;

				if(OverlaySystem.Instance().IsPageOpen(OP_CarSelect.c_pageId))
					needsVoip = true;

				if((m_currentPage != null && m_currentPage.m_showVoipInfo) || needsVoip)
				{
					// Opens only from Off and closes only from On, so an overlay still in
					// transition is left alone and checked again next update.
					if(voipPage.State == UiPage.EState.eState_Off)
					{
						OverlaySystem.Instance().Open(OP_Voip.c_pageId, null);
					}
				}
				else
				{
					if(voipPage.State == UiPage.EState.eState_On)
					{
						OverlaySystem.Instance().Close(OP_Voip.c_pageId, null);
					}
				}

			}

			// Player info is managed only in the frontend; elsewhere its overlay is left in
			// whatever state it has.
			if(playerInfoPage != null && GameStateManager.Instance().InFrontend)
			{
				if(m_currentPage != null && m_currentPage.m_showPlayerInfo)
				{
					if(playerInfoPage.State == UiPage.EState.eState_Off)
					{
						OverlaySystem.Instance().Open(OP_PlayerInfo.c_pageId, null);
					}
				}
				else
				{
					if(playerInfoPage.State == UiPage.EState.eState_On)
					{
						OverlaySystem.Instance().Close(OP_PlayerInfo.c_pageId, null);
					}
				}
			}

		}

		public static MenuSystem Instance()
		{
			return s_instance;
		}

		////////////////////////////////////////
		// UiSystemBase interface:
		////////////////////////////////////////
		public override void Initialise()
		{
			base.Initialise();

			s_instance = this;
		}

		public override void GameUpdate( UiTimeDelta timeDelta )
		{
			// Update from base
			base.GameUpdate( timeDelta );

			// Update the current page.
			if ( m_currentPage != null )
			{
				m_currentPage.GameUpdate(timeDelta);
			}

			// Process forward progress
			if(m_nextPage != null)
			{
				// The switch is held back until the current page has fully closed, so two menu
				// pages never transition at the same time.
				if(m_currentPage == null || m_currentPage.State == UiPage.EState.eState_Off)
				{
					m_menuHistory.Add(new MenuPageHistory(m_currentPage.GetPageId(), m_currentPage.name));

					// Runs before m_currentPage is replaced, because it compares the page being
					// left with the page being opened.
					CheckIfNeedUnpause(m_currentPage, m_nextPage);

					// Open the next page forward and make it current.
					m_nextPage.OpenForward(m_currentPage);
					m_currentPage = m_nextPage;
					m_nextPage = null;

					// Update the newly opened page to allow it to remove itself if it's a jokerpage.
					m_currentPage.GameUpdate(timeDelta);
				}
			}

			// Process backwards progress
			if(m_backPageId != -1)
			{
				// Same wait as for forward progress, then restores the history entry at
				// m_backPageId.
				if(m_currentPage == null || m_currentPage.State == UiPage.EState.eState_Off)
				{
					// Move back along the history stack
					MenuPage menuPage = GetPageById(m_menuHistory[m_backPageId].m_id) as MenuPage;
					if(menuPage != null)
					{
						// Remove all history after and including this page.
						m_menuHistory.RemoveRange(m_backPageId, m_menuHistory.Count-m_backPageId);

						CheckIfNeedUnpause(m_currentPage, menuPage);

						// Open the next page forward and make it current.
						menuPage.OpenBackward(m_currentPage);
						m_currentPage = menuPage;
						m_backPageId = -1;

						// Update the newly opened page to allow it to remove itself if it's a jokerpage.
						m_currentPage.GameUpdate(timeDelta);
					}
				}
			}

			// Runs after any page switch, so the overlays follow the page that is current at the
			// end of this update.
			GameSystemUpdate();
		}

		////////////////////////////////////////
		// MenuSystem interface:
		////////////////////////////////////////

		// Moves forward through the pages
		public void Forward(int pageId, bool force=false)
		{
			// Ids that do not resolve to a MenuPage are ignored.
			UiPage page = GetPageById(pageId);
			if(page != null && page is MenuPage)
			{
				MenuPage menuPage = (MenuPage)page;

				// ignore superfluous calls
				if(menuPage != m_currentPage)
				{
					// If the page is in history we want to move backwards not forwards
					if(GetPageIsInHistory(pageId))
					{
						// Returning to a page already in history goes through Back, which drops
						// the later entries; the force flag is not passed on.
						Back(pageId);
					}
					else
					{
						// Simply cancel back progress, we are no longer going back it seems
						if(m_backPageId != -1)
						{
							m_backPageId = -1;
						}

						if(m_currentPage != null)
						{
							m_currentPage.CloseForward(menuPage, force);

							// If the close finished during CloseForward, the switch happens now;
							// otherwise GameUpdate completes it once the page reports Off.
							if(m_currentPage.State == UiPage.EState.eState_Off)
							{
								m_menuHistory.Add(new MenuPageHistory(m_currentPage.GetPageId(), m_currentPage.name));

								CheckIfNeedUnpause(m_currentPage, menuPage);

								menuPage.OpenForward(m_currentPage);
								m_currentPage = menuPage;
								m_nextPage = null;
							}
							else
							{
								// A later Forward call before the close finishes replaces this
								// pending page.
								m_nextPage = menuPage;
							}
						}
						else
						{
							// With no current page nothing is closed and no history entry is
							// added.
							menuPage.OpenForward(null);
							m_currentPage = menuPage;
							m_nextPage = null;
						}
					}
				}
			}
		}

		// Moves back through the pages
		public void Back(int pageId=0, bool force = false)
		{
			// Previous page or no page?
			if(m_menuHistory.Count > 0)
			{
				// A pageId of 0 means the most recent history entry.
				if(pageId != 0)
				{
					if(GetPageIsInHistory(pageId))
					{
						// Searches from the newest entry so the latest visit is chosen. For
						// example, history [A, B, A, C] with Back(A) gives i = 2, and removing
						// entries 2 and 3 leaves [A, B] once A reopens.
						int i = (int)(m_menuHistory.Count)-1;
						for(; i >= 0; i--)
						{
							if(m_menuHistory[i].m_id == pageId)
								break;
						}

						if(i >= 0)
						{
							m_backPageId = i;
							m_nextPage = null;

							MenuPage menuPage = GetPageById(m_menuHistory[m_backPageId].m_id) as MenuPage;
							if(menuPage != null)
							{
								m_currentPage.CloseBackward(menuPage, force);

								if(m_currentPage.State == UiPage.EState.eState_Off)
								{
									// Remove all history after and including this page.
									m_menuHistory.RemoveRange(m_backPageId, m_menuHistory.Count-m_backPageId);

									CheckIfNeedUnpause(m_currentPage, menuPage);

									menuPage.OpenBackward(m_currentPage);
									m_currentPage = menuPage;
									m_backPageId = -1;
								}
							}
						}
					}
				}
				else
				{
					// The target is the newest entry; it is removed from history when the switch
					// happens.
					m_backPageId = m_menuHistory.Count-1;
					m_nextPage = null;

					MenuPage menuPage = GetPageById(m_menuHistory[m_menuHistory.Count-1].m_id) as MenuPage;
					if(menuPage != null)
					{
						m_currentPage.CloseBackward(menuPage, force);

						if(m_currentPage.State == UiPage.EState.eState_Off)
						{
							// Remove all history after and including this page.
							m_menuHistory.RemoveRange(m_backPageId, m_menuHistory.Count-m_backPageId);

							CheckIfNeedUnpause(m_currentPage, menuPage);

							menuPage.OpenBackward(m_currentPage);
							m_currentPage = menuPage;
							m_backPageId = -1;
						}
					}
				}
			}
		}

		public int GetCurrentPageId()
		{
			if(m_currentPage)		// Qualified test for Unity Object truthiness.
				return m_currentPage.GetPageId();
			return 0;
		}

		public MenuPage GetCurrentPage()
		{
			return m_currentPage;
		}

		public List<MenuPageHistory> GetMenuPageHistory()
		{
			return m_menuHistory;
		}

		public void SetMenuPageHistory(List<MenuPageHistory> pageList)
		{
			// Takes the given list itself as the history, so later changes to either one affect
			// both.
			m_menuHistory = pageList;
		}

		public void AddPageToHistory(int pageId)
		{

			MenuPage menuPage = GetPageById(pageId) as MenuPage;
			if(menuPage != null)
			{
				m_menuHistory.Add( new MenuPageHistory( (int)pageId, menuPage.name) );
			}
			else
			{
				// Ids that do not resolve to a MenuPage are still recorded, under the name
				// "undefined".
				m_menuHistory.Add( new MenuPageHistory( (int)pageId, "undefined") );
			}
		}

		public bool GetPageIsActiveOrNext( int pageId )
		{
			if(m_currentPage != null && m_currentPage.GetPageId() == pageId)
				return true;

			if(m_nextPage != null)
			{
				if(m_nextPage.GetPageId() == pageId)
					return true;
			}

			// A pending back target also counts as next, since GameUpdate will open it.
			if(m_backPageId != -1)
			{
				if(m_menuHistory[m_backPageId].m_id == pageId)
					return true;
			}

			return false;
		}

		public bool GetPageIsActiveOrInHistory( int pageId )
		{
			if(m_currentPage != null && m_currentPage.GetPageId() == pageId)
				return true;

			return GetPageIsInHistory(pageId);
		}

        public bool GetPageIsInHistory(int pageId)
        {
            for (int i = (int)(m_menuHistory.Count) - 1; i >= 0; i--)
            {
                if (m_menuHistory[i].m_id == pageId)
                    return true;
            }

            return false;
        }

		private void CheckIfNeedUnpause(UiPage current, UiPage next)
		{
			// Unpausing happens only in game, and only when moving from a pauseable page to one
			// that is not pauseable; it also clears the UI module's current player.
			if(current != null && next != null
				&&	GameStateManager.Instance().InGame
				&&	current.IsPauseable() && !next.IsPauseable())
			{
				EngineUiModule.Instance().CurrentPlayer = null;
				GameStateLevel.Instance().SetGamePaused(false, false);
			}
		}

		private void QuitApplication()
		{
			Application.Quit();
		}
	}
}
