/*
 * A page for jumping straight to the results or finish screen in debug mode. Open starts loading
 * the InGame UI group. Each GameUpdate then waits until that group is loaded, marks the target
 * page as debug and turns m_args into its flag set, then forwards to it. Results take precedence
 * when both flags are set.
 */
using Engine;
using Gameplay;
using Player;
using Engine.UI;

namespace UI {
    public class MP_Empty : MenuPage {
        public static readonly int c_pageId = HashUtils.HashString("MP_Empty");
        public override int GetPageId() { return c_pageId; }

        /// <summary>
        /// Words are matched exactly and case-sensitively against the switch cases; unknown words
        /// are ignored.
        /// </summary>
        public string[] m_args;
        public bool m_goToResults;
        public bool m_goToFinish;

        public override void Open(UiPage originatorPage)
        {
            base.Open(originatorPage);
            EngineUiModule.Instance().LoadGroups(UiLoadingGroup.ELoadGroup.InGame);
        }

        public override void Close(UiPage causativePage, bool force = false)
        {
            base.Close(causativePage, force);
        }

        public override void GameUpdate(UiTimeDelta timeDelta)
        {
            base.GameUpdate(timeDelta);

            if (m_goToResults)
            {
                // Polled every frame until the InGame groups report loaded, and only then is
                // anything configured.
                if (EngineUiModule.Instance().AreGroupsInLoadState(UiLoadingGroup.ELoadGroup.InGame, UiLoadingGroup.ELoadState.eLoaded))
                {
                    MP_Results resultsPage = MenuSystem.Instance().GetPageById(MP_Results.c_pageId) as MP_Results;
                    if (resultsPage != null)
                    {
                        resultsPage.DebugMode = true;
                        // With null args the page's flags are left as they were; only DebugMode is
                        // set.
                        if (m_args != null)
                        {
                            // Flags start from basic and each recognised word adds its bit, so
                            // {"race","team"} gives basic | race | team.
                            debugResultsFlags f = debugResultsFlags.basic;
                            for (int i = 0, count = m_args.Length; i < count; ++i)
                            {
                                switch (m_args[i])
                                {
                                    case "elite":   f |= debugResultsFlags.elite; break;
                                    case "prestige": f |= debugResultsFlags.prestige; break;
                                    case "promoted": f |= debugResultsFlags.promotion; break;
                                    case "rank":    f |= debugResultsFlags.rank; break;
                                    case "level":   f |= debugResultsFlags.level; break;
                                    case "team":    f |= debugResultsFlags.team; break;
                                    case "race":    f |= debugResultsFlags.race; break;
                                    case "elimination": f |= debugResultsFlags.elimination; break;
                                    case "relegated": f |= debugResultsFlags.relegated; break;
                                    case "unlocked": f |= debugResultsFlags.unlocked; break;
                                    default: break;
                                }
                            }
                            resultsPage.DebugRF = f;
                        }
                    }
                    // Forwarding happens even if the page lookup or cast returned null.
                    MenuSystem.Instance().Forward(MP_Results.c_pageId);
                }
            }
            else if ( m_goToFinish )
            {
                if (EngineUiModule.Instance().AreGroupsInLoadState(UiLoadingGroup.ELoadGroup.InGame, UiLoadingGroup.ELoadState.eLoaded))
                {
                    MP_Finish finishPage = MenuSystem.Instance().GetPageById(MP_Finish.c_pageId) as MP_Finish;
                    if (finishPage != null)
                    {
                        finishPage.inDebug = true;
                        if (m_args != null)
                        {
                            // Same scheme as results: start from basic and OR in each word, so
                            // {"local","four"} gives basic | local | four.
                            debugFinishFlags f = debugFinishFlags.basic;
                            for (int i = 0, count = m_args.Length; i < count; ++i)
                            {
                                switch (m_args[i])
                                {
                                    case "race":    f |= debugFinishFlags.race; break;
                                    case "team":    f |= debugFinishFlags.team; break;
                                    case "local":    f |= debugFinishFlags.local; break;
                                    case "one":    f |= debugFinishFlags.one; break;
                                    case "two":    f |= debugFinishFlags.two; break;
                                    case "three":    f |= debugFinishFlags.three; break;
                                    case "four":    f |= debugFinishFlags.four; break;
                                    case "twelve":    f |= debugFinishFlags.twelve; break;
                                    default: break;
                                }
                            }
                            finishPage.dFinishFlags = f;
                        }
                    }
                    MenuSystem.Instance().Forward(MP_Finish.c_pageId);
                }
            }
        }
    }
}
