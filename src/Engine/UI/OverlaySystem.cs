using UnityEngine;
using System.Collections.Generic;

using Engine;
using UI;


namespace Engine.UI
{
	/// <summary>
	/// Several overlays can be open together; m_openPages holds those opened through Open until
	/// they reach off.
	/// </summary>
	public class OverlaySystem : UiSystemBase
	{
		private static OverlaySystem s_instance = null;

		protected List<UiPage> m_openPages = new List<UiPage>();


		public OverlaySystem()
		{
		}

		public static OverlaySystem Instance()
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
			base.GameUpdate(timeDelta);
			
			// Root out any pages that have fully closed so we don't process time on them
			// Process backwards so we can remove things safely
			int count = m_openPages.Count;
			// Walks backwards so RemoveAt does not skip the entry that moves into the removed
			// slot.
			for(int i = count-1; i >= 0; i--)
			{
				if(m_openPages[i].State == UiPage.EState.eState_Off)
				{
					m_openPages.RemoveAt(i);
				}
			}
			
			// Count is taken after pruning, so pages opened during these updates wait until the
			// next frame.
			count = m_openPages.Count;
			// Update the open pages normally.
			for(int i = 0; i < count; i++)
			{
				UiPage page = m_openPages[i];
				page.GameUpdate(timeDelta);
			}

			// Give them all chance to re-post from the update
			for(int i = 0; i < count; i++)
			{
				UiPage page = m_openPages[i];
				page.PostUpdate(timeDelta);
			}

		} // end GameUpdate

		public void SetPromptDirty()
		{
			OP_ButtonPrompt prompt = GetPageById( OP_ButtonPrompt.c_pageId ) as OP_ButtonPrompt;
			if ( prompt != null )
			{
				prompt.SetDirty();
			}
		}

		////////////////////////////////////////
		// OverlaySystem interface:
		////////////////////////////////////////
        public void Open(int pageId, UiPage causingPage = null)
        {
            UiPage page = GetPageById(pageId);
            if (page != null && page is OverlayPage)
            {
                OverlayPage overlayPage = (OverlayPage)page;

                // We don't do anything if the page is already open
                if (IsPageOpen(overlayPage) == false)
                {
                    overlayPage.Open(causingPage);

                    // To prevent and update gaps and delays we force an update also, this has no effect on TransitionOn
                    // pages, but allows instant visibility on the open frame for instant overlay pages
                    overlayPage.GameUpdate(EngineUiModule.Instance().TimeDeltaZero);

                    // Insert this newly opened page
                    if (m_openPages.Contains(overlayPage) == false)
                        m_openPages.Add(overlayPage);
                }
            }
        }

        public void Close(int pageId, UiPage causingPage = null, bool force = false)
        {
            UiPage page = GetPageById(pageId);
            // Pages that are not OverlayPage are ignored.
            if (page != null && page is OverlayPage)
            {
                OverlayPage overlayPage = (OverlayPage)page;

                // We don't do anything if the page is already closed
                if (IsPageOpen(overlayPage) == true)
                {
                    // This only starts the close; the page stays in m_openPages until a later
                    // GameUpdate finds it off.
                    overlayPage.Close(causingPage, force);
                }
            }
        }

		public List<UiPage> GetOpenPages()
		{
			return m_openPages;
		}

		public bool IsPageOpen(int pageId)
		{
			OverlayPage overlayPage = GetPageById(pageId) as OverlayPage;
			return IsPageOpen(overlayPage);
		}

		public bool IsPageOpen(OverlayPage overlayPage)
		{
			// An off page is never open, so the search is skipped; any other page counts only if
			// it is in m_openPages.
			if(overlayPage != null && overlayPage.State == UiPage.EState.eState_Off)	// If State == eState_Off, it can't be open, no need to search.
				return false;

			int count = m_openPages.Count;
			for(int i = 0; i < count; i++)
			{
				if(m_openPages[i] == overlayPage)
					return true;
			}
			return false;
		}
	}
}
