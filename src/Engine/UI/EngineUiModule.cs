/*
 * Runs the UI layer. Once the "ui" scene is loaded, its root objects are scanned to fill one slot
 * per ESubSystem, plus the shared fade and audio, and the module counts as started. While started,
 * each Update copies Unity's timing into a shared UiTimeDelta, routes input down a
 * priority-ordered list of open pages, updates every subsystem and the fade, and polls any pending
 * group load until every reporting subsystem is loaded. Loading and unloading of UiLoadingGroups
 * is sent to all subsystems, wrapped by the world scene subsystem's Pre and Post hooks. Pages
 * report opening and closing so the list stays sorted and selection moves to the right page.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace Engine.UI
{
    /// <summary>
    /// A singleton reached through Instance(). Subsystems are held in m_subSystems and are reached
    /// by their ESubSystem index.
    /// </summary>
    public class EngineUiModule : GameModule
    {
        private static EngineUiModule                           s_instance;
        /// <summary>
        /// Set to true when the "ui" scene has been found and InitialiseModules has run, and set to
        /// false when that scene unloads. While it is false, Update skips all UI work, LoadGroups
        /// and UnloadGroups do nothing, and AreGroupsInLoadState returns false.
        /// </summary>
        private bool                                            m_uiModuleStarted = false;

        public static readonly bool                             s_useLegacyAnimations = false;

        public enum EPageType
        {
            MenuPage = 0,
            OverlayPage,
            PopupPage,
        }

        /// <summary>
        /// Each value is the index of that subsystem's slot in m_subSystems. The array size and
        /// every subsystem loop bound come from the count of these members, so a new member also
        /// adds a slot.
        /// </summary>
        public enum ESubSystem
        {
            Popups,
            Overlays,
            Menus,
            WorldScenes,
        }
        
        /// <summary>
        /// Set from outside through SetGameUIModule. TriggerUIStart does nothing while it is null.
        /// </summary>
        private IGameUiModule                                   m_gameUIModule      = null;

        // Streaming
        private UiStreamLoader                                  m_streamLoader      = new UiStreamLoader();

        // UI subsystems
        private UiSystemBase[]                                  m_subSystems        = new UiSystemBase[(int)EnumUtils.Count<ESubSystem>()];

        // global UI elements
        private UiFade                                          m_uiFade            = null;
        /// <summary>
        /// Taken from a root object of the "ui" scene. It is only initialised once game assets are
        /// loaded, either during the scan or later in AfterGameAssetsLoaded.
        /// </summary>
        private UiAudio                                         m_uiAudio           = null;
        private Player.Persona                                  m_currentPlayer     = null;

        // UI page loading groupings
        private UnityEngine.SceneManagement.Scene               m_uiPageLoadGroupingsScene          = new Scene();
        /// <summary>
        /// Compared against scene names in OnSceneLoaded and OnSceneUnloaded, and used to find or
        /// request the scene that holds the subsystems.
        /// </summary>
        private static readonly string                          c_uiPageLoadGroupingsSceneName      = "ui";
        /// <summary>
        /// Set by LoadGroups and cleared by Update once every reporting subsystem is in eLoaded for
        /// m_currentLoadingUIGroup. Only one pending group is tracked, so a second LoadGroups call
        /// before completion replaces the first.
        /// </summary>
        private bool                                            m_isLoadingUIGroup  = false;
        private UiLoadingGroup.ELoadGroup                       m_currentLoadingUIGroup = UiLoadingGroup.ELoadGroup.Frontend;

        //input handling
        private List<UiPage>                                    m_currentOpenPages  = new List<UiPage>();

        // Update Time
        private UiTimeDelta                                     m_timeDelta         = new UiTimeDelta();
        /// <summary>
        /// Initialise zeroes its two delta fields and Update never touches it, so callers can pass
        /// it where no time should elapse. Its stored times and time scale keep their default
        /// values.
        /// </summary>
        private UiTimeDelta                                     m_timeDeltaZero     = new UiTimeDelta();

        // camera
        public const CameraID                                   c_uiFrontendCamera  = CameraID.GameCamera0;
        /// <summary>
        /// SetCurrentCamera treats only c_uiGameCamera as special. Any other id turns on
        /// c_uiFrontendCamera.
        /// </summary>
        public const CameraID                                   c_uiGameCamera      = CameraID.UiCamera0;
        /// <summary>
        /// Holds the id last passed to SetCurrentCamera, exactly as passed.
        /// </summary>
        private CameraID                                        m_currentCameraId;

        /// <summary>
        /// Holds the number of EPageType members as reported by EnumUtils.Count.
        /// </summary>
        public static readonly int                              EPageTypeCount      = (int)EnumUtils.Count<EPageType>();

        // Getters
        public UiAudio UiAudioWrapper                           { get { return m_uiAudio; } }
        public UiStreamLoader StreamLoader                      { get { return m_streamLoader; } }
        /// <summary>
        /// A plain stored value with no checks. Nothing in this class reads it.
        /// </summary>
        public Player.Persona CurrentPlayer                     { get { return m_currentPlayer; } set { m_currentPlayer = value; } }
        public UiTimeDelta TimeDelta                            { get { return m_timeDelta; } }
        public UiTimeDelta TimeDeltaZero                        { get { return m_timeDeltaZero; } }

        // -------------------------------------------------------------------------------
        // Singleton Getter
        // -------------------------------------------------------------------------------
        public static EngineUiModule Instance()
        {
            // Returns null until Initialise has run.
            return s_instance;
        }

        // -------------------------------------------------------------------------------
        // Initialise and Update Functions
        // -------------------------------------------------------------------------------
        public override void Initialise()
        {
            base.Initialise();
            s_instance = this;

            // Subscribing here lets UiAudio be initialised when assets finish loading, even if the
            // "ui" scene was scanned before that.
            GameAssetSystem.AfterGameAssetsLoadedTriggered += AfterGameAssetsLoaded;

            m_streamLoader.Initialise();

            // Only the two delta fields are set here; the other fields of m_timeDeltaZero are
            // never written.
            m_timeDeltaZero.m_deltaTime = 0.0f;
            m_timeDeltaZero.m_unscaledDeltaTime = 0.0f;
        }

        public override void Update()
        {
            // No UI work runs until the "ui" scene has been scanned, but base.Update is still
            // called every frame.
            if( m_uiModuleStarted )
            {
                // A snapshot of Unity's timing for this frame. The same object is passed to every
                // subsystem and to the fade, so they all see the same values.
                m_timeDelta.m_timeScale = Time.timeScale;
                m_timeDelta.m_time = Time.time;
                m_timeDelta.m_unscaledTime = Time.unscaledTime;
                m_timeDelta.m_deltaTime = Time.deltaTime;
                m_timeDelta.m_unscaledDeltaTime = Time.unscaledDeltaTime;
                
                int subSystemCount = (int)EnumUtils.Count<ESubSystem>();

                // While a fade is running no page receives input, but subsystems, the fade and
                // group loading still update below.
                bool isFading = IsUIFadeFading();

                //stop player input and logic while fading
                if( isFading == false )
                {
                    Player.Persona lead = Player.PersonaManager.Instance().LocalLeadPersona;
                    if (lead != null)
                    {
                        // While the connecting overlay is open, only popup pages get input.
                        bool connecting = OverlaySystem.Instance().IsPageOpen(global::UI.OP_Connecting.c_pageId);

                        // The walk starts at the first page with Focus, or else the first page
                        // with input events. GetNextPageWithInput returns null after a page with
                        // Focus, so a focused page takes input alone. Without focus, every page
                        // with input events is visited from highest to lowest priority.
                        for (UiPage page = GetHighestPriorityPageWithInputHandling(); page != null; page = GetNextPageWithInput(page))
                        {
                            if ((!connecting) || page.GetTypeId() == UiPage.EType.Popup)
                            {
                                page.GameHandleInput(lead);
                            }
                        }
                    }
                    else
                    {
                        // With no local lead persona, only popups get input, and they are passed a
                        // null persona.
                        for (UiPage page = GetHighestPriorityPageWithInputHandling(); page != null; page = GetNextPageWithInput(page))
                        {
                            if (page.GetTypeId() == UiPage.EType.Popup)
                            {
                                page.GameHandleInput(lead);
                            }
                        }
                    }
                }
                
                //run logic for controllers, etc
                for (int ii = 0; ii < subSystemCount; ++ii)
                {
                    UiSystemBase uiSystem = m_subSystems[ii];
                    if (uiSystem != null)
                    {
                        uiSystem.GameUpdate(m_timeDelta);
                    }
                }

                // Update fade
                if(m_uiFade != null)
                {
                    m_uiFade.GameUpdate(m_timeDelta);
                }

                // is currently loading UIGroup flag
                if(m_isLoadingUIGroup)
                {
                    // Polled every frame. A subsystem that reports no state for this group does
                    // not hold up completion.
                    if (AreGroupsInLoadState(m_currentLoadingUIGroup, UiLoadingGroup.ELoadState.eLoaded))
                    {
                        m_isLoadingUIGroup = false;

                        for (int ii = 0; ii < subSystemCount; ++ii)
                        {
                            if (m_subSystems[ii] != null)
                            {
                                // Every subsystem's finish handler runs before the world scene
                                // hook below.
                                m_subSystems[ii].OnUILoadingGroupLoadFinish(m_currentLoadingUIGroup);
                            }
                        }

                        // For the world scene subsystem, PostLoadGroup takes the world scene name
                        // back out of the group it was added to in PreLoadGroup.
                        FrontendWorldSceneSystem worldScenes = m_subSystems[(int)ESubSystem.WorldScenes] as FrontendWorldSceneSystem;
                        if( worldScenes )
                        {
                            worldScenes.PostLoadGroup( m_currentLoadingUIGroup );
                        }
                    }
                }

                // The stream loader is only pumped while the module is started.
                m_streamLoader.Update();
            }
            
            base.Update();
        }

        public void SetGameUIModule(IGameUiModule gameUIModule)
        {
            m_gameUIModule = gameUIModule;
        }

        /// <summary>
        /// Does nothing when no game UI module has been set.
        /// </summary>
        public void TriggerUIStart()
        {
            if(m_gameUIModule != null)
            {
                m_gameUIModule.OnUIStart();
            }
        }

        public bool GetStarted()
        {
            return m_uiModuleStarted;
        }
        

        // -------------------------------------------------------------------------------
        // Scene Handling
        // -------------------------------------------------------------------------------


        public override void OnSceneLoaded(string scene)
        {
            // The "ui" scene's arrival starts the module; other scenes are passed to the
            // subsystems only after that.
            if(scene == c_uiPageLoadGroupingsSceneName)
            {
                m_uiPageLoadGroupingsScene = GameManager.Instance().GetSceneByName(c_uiPageLoadGroupingsSceneName);
                InitialiseModules();

                // Set only after InitialiseModules, so Update never runs against unfilled
                // subsystem slots from this call.
                m_uiModuleStarted = true;
            }
            else if(m_uiModuleStarted == true)
            {
                // Empty subsystem slots are skipped, here and in every other subsystem loop.
                int subSystemCount = (int)EnumUtils.Count<ESubSystem>();

                for(int ii = 0; ii < subSystemCount; ++ii)
                {
                    if(m_subSystems[ii] != null)
                    {
                        m_subSystems[ii].OnSceneLoaded(scene);
                    }
                }
            }
        }

        public override void OnSceneUnloaded(string scenePath)
        {
            if(scenePath == c_uiPageLoadGroupingsSceneName)
            {
                // Only clears the flag. The subsystem slots and the fade and audio references keep
                // their old objects.
                m_uiModuleStarted = false;
            }
            else if(m_uiModuleStarted == true)
            {
                int subSystemCount = (int)EnumUtils.Count<ESubSystem>();
                for(int ii = 0; ii < subSystemCount; ++ii)
                {
                    if(m_subSystems[ii] != null)
                    {
                        m_subSystems[ii].OnSceneUnloaded(scenePath);
                    }
                }
            }
        }

        /// <summary>
        /// If the "ui" scene was preloaded it is scanned now. Otherwise a load is requested, and
        /// OnSceneLoaded completes the start when the scene arrives.
        /// </summary>
        public override void OnFinishedProcessingPreloadedScenes()
        {
            GameManager gameManager = GameManager.Instance();
            
            // find the data sources scene
            if(gameManager.IsSceneLoaded(c_uiPageLoadGroupingsSceneName) == true)
            {
                m_uiPageLoadGroupingsScene = gameManager.GetSceneByName(c_uiPageLoadGroupingsSceneName);
                InitialiseModules();

                m_uiModuleStarted = true;
            }
            else
            {
                // for some reason it isn't loaded, so try to load it.
                gameManager.LoadScene(c_uiPageLoadGroupingsSceneName);
            }
        }

        private void InitialiseModules()
        {
            // Returns without scanning if the scene handle is unset or the scene is not loaded
            // yet, and the module is then not started by InitialiseModules itself.
            if(m_uiPageLoadGroupingsScene.IsValid() == false || m_uiPageLoadGroupingsScene.isLoaded == false)
            {
                return;
            }
            
            List<UnityEngine.GameObject> rootObjects = new List<UnityEngine.GameObject>();
            m_uiPageLoadGroupingsScene.GetRootGameObjects(rootObjects);
            int rootObjectCount = rootObjects.Count;
            // Each root object is tested against component types in a fixed order and fills only
            // the first match: MenuSystem, OverlaySystem, PopupSystem, FrontendWorldSceneSystem,
            // then a Canvas for the fade, then UiAudio. Objects matching none are ignored.
            for(int ii = 0; ii < rootObjectCount; ++ii)
            {
                GameObject gameObject = rootObjects[ii];
                MenuSystem menuSystem = gameObject.GetComponent<MenuSystem>();
                if(menuSystem)
                {
                    // Only the first MenuSystem found is kept and initialised. The other subsystem
                    // slots are overwritten and initialised again by each later match.
                    if(m_subSystems[(int)ESubSystem.Menus] == null)
                    {
                        m_subSystems[(int)ESubSystem.Menus] = menuSystem;
                        m_subSystems[(int)ESubSystem.Menus].Initialise();
                    }
                }
                else
                {
                    OverlaySystem overlaySystem = gameObject.GetComponent<OverlaySystem>();
                    if(overlaySystem != null)
                    {
                        m_subSystems[(int)ESubSystem.Overlays] = overlaySystem;
                        m_subSystems[(int)ESubSystem.Overlays].Initialise();
                    }
                    else
                    {
                        PopupSystem popupSystem = gameObject.GetComponent<PopupSystem>();
                        if(popupSystem != null)
                        {
                            m_subSystems[(int)ESubSystem.Popups] = popupSystem;
                            m_subSystems[(int)ESubSystem.Popups].Initialise();
                        }
                        else
                        {
                            FrontendWorldSceneSystem worldScene = gameObject.GetComponent<FrontendWorldSceneSystem>();
                            if (worldScene != null)
                            {
                                m_subSystems[(int)ESubSystem.WorldScenes] = worldScene;
                                m_subSystems[(int)ESubSystem.WorldScenes].Initialise();
                            }
                            else
                            {
                                UnityEngine.Canvas uiFadeCanvas = gameObject.GetComponent<UnityEngine.Canvas>();
                                if(uiFadeCanvas != null)
                                {
                                    // The fade is looked for under the canvas, and the canvas
                                    // object is activated if it was inactive, so the fade can
                                    // show.
                                    m_uiFade = uiFadeCanvas.GetComponentInChildren<UiFade>();
                                    if(uiFadeCanvas.gameObject.activeSelf == false)
                                    {
                                        uiFadeCanvas.gameObject.SetActive(true);
                                    }
                                }
                                else
                                {
                                    UiAudio uiAudio = gameObject.GetComponent<UiAudio>();
                                    if(uiAudio != null)
                                    {
                                        m_uiAudio = uiAudio;
                                        // If assets are already loaded, audio is initialised now;
                                        // otherwise AfterGameAssetsLoaded does it when the asset
                                        // event fires.
                                        if( GameAssetSystem.IsLoaded() )
                                        {
                                            m_uiAudio.Initialise();
                                        }
                                    }
                                    else
                                    {
                                        //unknown entity type
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handler for GameAssetSystem.AfterGameAssetsLoadedTriggered, subscribed in Initialise. It
        /// does nothing if the "ui" scene has not supplied a UiAudio yet.
        /// </summary>
        protected void AfterGameAssetsLoaded()
        {
            // Sound banks for UI need to be loaded after asset database is loaded
            if( m_uiAudio != null )
            {
                m_uiAudio.Initialise();
            }
        }

        public void LoadGroups(UiLoadingGroup.ELoadGroup loadGroup)
        {
            // Ignored before the module starts. In that case the pending flag is not set and no
            // completion is reported.
            if( m_uiModuleStarted )
            {
                // special handling just before loading group
                FrontendWorldSceneSystem worldScenes = m_subSystems[(int)ESubSystem.WorldScenes] as FrontendWorldSceneSystem;
                if( worldScenes )
                {
                    // Runs before any TriggerLoad. This lets the world scene system add the chosen
                    // level's world scene name to the group, so it loads along with that group's
                    // own scenes.
                    worldScenes.PreLoadGroup( loadGroup );
                }

                int subSystemCount = (int)EnumUtils.Count<ESubSystem>();
                for (int ii = 0; ii < subSystemCount; ++ii)
                {
                    if (m_subSystems[ii] != null)
                    {
                        m_subSystems[ii].TriggerLoad(loadGroup);
                    }
                }

                // Completion is not reported here. Update polls AreGroupsInLoadState until every
                // reporting subsystem is in eLoaded, then sends OnUILoadingGroupLoadFinish and
                // PostLoadGroup.
                m_isLoadingUIGroup = true;
                m_currentLoadingUIGroup = loadGroup;
            }
        }

        public void UnloadGroups(UiLoadingGroup.ELoadGroup loadGroup)
        {
            if (m_uiModuleStarted)
            {
                // special handling just before unloading group
                FrontendWorldSceneSystem worldScenes = m_subSystems[(int)ESubSystem.WorldScenes] as FrontendWorldSceneSystem;
                if (worldScenes)
                {
                    // The world scene system may add its current world scene to this group first,
                    // so that scene unloads with the group when the next level needs a different
                    // one.
                    worldScenes.PreUnloadGroup(loadGroup);
                }

                int subSystemCount = (int)EnumUtils.Count<ESubSystem>();

                // first trigger for each system
                for (int ii = 0; ii < subSystemCount; ++ii)
                {
                    if (m_subSystems[ii] != null)
                    {
                        // All unload-start notifications finish before any subsystem's
                        // TriggerUnload runs.
                        m_subSystems[ii].OnUILoadingGroupUnloadStart(loadGroup);
                    }
                }

                // second step triggers then run them
                for (int ii = 0; ii < subSystemCount; ++ii)
                {
                    if (m_subSystems[ii] != null)
                    {
                        m_subSystems[ii].TriggerUnload(loadGroup);
                    }
                }

                // special handling just after unloading group
                if (worldScenes)
                {
                    // Takes the world scene name back out of the group after the unload has been
                    // triggered.
                    worldScenes.PostUnloadGroup(loadGroup);
                }
            }
        }

        /// <summary>
        /// Answers true only if every subsystem that reports a state for loadGroup is in loadState.
        /// Subsystems whose GetLoadState returns false are skipped. For example, if Menus reports
        /// eLoaded and Overlays reports eNotLoaded, a check for eLoaded returns false. If no
        /// subsystem reports a state, the answer is true.
        /// </summary>
        public bool AreGroupsInLoadState(UiLoadingGroup.ELoadGroup loadGroup, UiLoadingGroup.ELoadState loadState)
        {
            if( m_uiModuleStarted )
            {
                int subSystemCount = (int)EnumUtils.Count<ESubSystem>();
                for (int ii = 0; ii < subSystemCount; ++ii)
                {
                    if (m_subSystems[ii] != null)
                    {
                        // Test their loading state
                        UiLoadingGroup.ELoadState currentState = UiLoadingGroup.ELoadState.eNotLoaded;
                        if(m_subSystems[ii].GetLoadState(ref currentState, loadGroup))
                        {
                            if(currentState != loadState)
                            {
                                return false;
                            }
                        }
                    }
                }

                return true;
            }
            else
            {
                // Before the module starts, the answer is always false, so a pending load is never
                // treated as finished.
                return false;
            }
        }

        // -------------------------------------------------------------------------------
        // UI Focus etc
        // -------------------------------------------------------------------------------
        public void OnPageOpen(UiPage newPage)
        {
            // put new page into correct place
            int openPageCount = m_currentOpenPages.Count;
            // m_currentOpenPages is kept in descending Priority order, and index 0 is the top
            // page. An empty list simply takes the page.
            if(openPageCount == 0)
            {
                m_currentOpenPages.Add(newPage);
                ++openPageCount;
            }
            else
            {
                // The new page goes before the first page whose priority is not higher, so among
                // equal priorities the newest comes first. Example: priorities 5,3,1 plus a new
                // page of 3 gives 5,3(new),3,1, and a new page of 0 goes on the end.
                bool inserted = false;
                for(int ii = 0; ii < openPageCount; ++ii)
                {
                    UiPage page = m_currentOpenPages[ii];
                    if(newPage.Priority >= page.Priority)
                    {
                        m_currentOpenPages.Insert(ii, newPage);
                        ++openPageCount;
                        inserted = true;

                        break;
                    }
                }

                if(inserted == false)
                {
                    m_currentOpenPages.Add(newPage);
                    ++openPageCount;
                }
            }

            // now set the focus, work from the top of the stack down
            bool consumedInput = false;
            // Only the new page gets SetSelectedOnOpen, and only if it has input events. The
            // selection of other pages is left alone.
            for(int ii = 0; ii < openPageCount; ++ii)
            {
                UiPage page = m_currentOpenPages[ii];
                if(page.m_hasInputEvents == true)
                {
                    if ((page.ConsumesAllInput == true) && (consumedInput == false))
                    {
                        consumedInput = true;
                    }

                    if (page == newPage)
                    {
                        newPage.SetSelectedOnOpen();
                    }
                }
            }
        }

        public void OnPageClose(UiPage closedPage)
        {
            int openPageCount = m_currentOpenPages.Count;
            // Selection moves only when the closed page handled input and no page with input
            // events sat above it in the list. Closing a lower page leaves the current selection
            // alone.
            bool doUpdateFocus = closedPage.m_hasInputEvents;

            for(int ii = 0; ii < openPageCount; ++ii)
            {
                UiPage page = m_currentOpenPages[ii];
                if(page == closedPage)
                {
                    m_currentOpenPages.RemoveAt(ii);
                    --openPageCount;

                    break;
                }
                else if(page.m_hasInputEvents == true )
                {
                    doUpdateFocus = false;
                }
            }

            if(doUpdateFocus == true)
            {
                // now set the focus, work from the top of the stack down
                bool consumedInput = false;
                bool focussedNewSelected = false;

                // The first remaining page with input events, which is the highest-priority one,
                // gets SetSelectedOnOpen. Later pages are not touched.
                for(int ii = 0; ii < openPageCount; ++ii)
                {
                    UiPage page = m_currentOpenPages[ii];
                    if(page.m_hasInputEvents == true)
                    {
                        if((page.ConsumesAllInput == true) && (consumedInput == false))
                        {
                            consumedInput = true;
                        }

                        if(focussedNewSelected == false)
                        {
                            focussedNewSelected = true;

                            page.SetSelectedOnOpen();
                        }
                    }
                }
            }
        }

        public bool IsConsumingInput()
        {
            // True only when the page chosen for input, the focused page or else the top page with
            // input events, consumes all input.
            UiPage highestPriorityPage = GetHighestPriorityPageWithInputHandling();
            if (highestPriorityPage != null && highestPriorityPage.ConsumesAllInput)
            {
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Returns null when currentPage has Focus, which is how the input walk in Update stops at
        /// a focused page. Otherwise it returns the first page after currentPage in the list that
        /// has input events, or null if there is none or currentPage is not in the list.
        /// </summary>
        public UiPage GetNextPageWithInput(UiPage currentPage)
        {
            UiPage result = null;

            if (currentPage.Focus == false)
            {
                bool isNextLowerPriorityPage = currentPage == null;
                int openPageCount = m_currentOpenPages.Count;
                for (int ii = 0; ii < openPageCount; ++ii)
                {
                    UiPage page = m_currentOpenPages[ii];
                    if (page == currentPage)
                    {
                        isNextLowerPriorityPage = true;
                    }
                    else if (isNextLowerPriorityPage && page.m_hasInputEvents)
                    {
                        result = page;
                        break;
                    }
                }
            }

            return result;
        }

        public int GetCurrentTopPagePriority()
        {
            // Reads index 0 because the list is sorted with the highest priority first. It returns
            // 0 when no page is open.
            if (m_currentOpenPages.Count > 0)
            {
                return m_currentOpenPages[0].Priority;
            }
            return 0;
        }

        public UiPage GetHighestPriorityPageWithInputHandling()
        {
            // Prefers the first page with Focus, even if higher pages have input events. It falls
            // back to the first page with input events, and returns null if neither exists.
            UiPage result = null;

            int openPageCount = m_currentOpenPages.Count;
            for(int ii = 0; ii < openPageCount; ++ii)
            {
                if(m_currentOpenPages[ii].Focus)
                {

                    result = m_currentOpenPages[ii];
                    break;
                }
            }

            if(result == null)
            {
                for(int ii = 0; ii < openPageCount; ++ii)
                {
                    if(m_currentOpenPages[ii].m_hasInputEvents)
                    {
                        result = m_currentOpenPages[ii];
                        break;
                    }
                }
            }

            return result;
        }

        // -------------------------------------------------------------------------------
        // UI Fader
        // -------------------------------------------------------------------------------
        public void SetFadeWithUnscaledTime(bool useUnscaled)
        {
            // This and every other fade setter or trigger is silently ignored when the "ui" scene
            // supplied no fade.
            if(m_uiFade != null)
            {
                m_uiFade.UseUnscaledTime = useUnscaled;
            }
        }

        public void SetFadeTime(float time)
        {
            if(m_uiFade != null)
            {
                m_uiFade.m_fadeDuration = time;
            }
        }

        public void TriggerUIFadeOn(UnityEngine.Color fadeColor, UnityEngine.Color fadeFullColor)
        {
            if(m_uiFade != null)
            {
                m_uiFade.TriggerFadeOn(fadeColor, fadeFullColor);
            }
        }
        public void TriggerUIFadeOn()
        {
            if(m_uiFade != null)
            {
                m_uiFade.TriggerFadeOn();
            }
        }

        public void TriggerUIFadeOff()
        {
            if(m_uiFade != null)
            {
                m_uiFade.TriggerFadeOff();
            }
        }

        public bool IsUIFadeFading()
        {
            // Reports false when there is no fade, so Update then never blocks input for fading.
            if( m_uiFade )
            {
                return m_uiFade.IsFading();
            }
            return false;
        }

        public bool IsUIFadeFullyOn()
        {
            // With no fade, both IsUIFadeFullyOn and IsUIFadeFullyOff return true, so code waiting
            // on either state goes on at once.
            return (m_uiFade == null || m_uiFade.IsFadeOn());
        }

        public bool IsUIFadeFullyOff()
        {
            return (m_uiFade == null || m_uiFade.IsFadeOff());
        }

        public bool IsReadyToLoad()
        {
            // True only when the fade is fully off and the loading menu page is in eState_On.
            return IsUIFadeFullyOff() && ( m_subSystems[(int)ESubSystem.Menus] as MenuSystem ).GetPageById(global::UI.MP_Loading.c_pageId).State == UiPage.EState.eState_On;
        }

        public bool IsInGame()
        {
            // False when no MenuSystem instance exists; otherwise it compares the current menu
            // page with the game page.
            return (MenuSystem.Instance() != null) && (MenuSystem.Instance().GetCurrentPageId() == global::UI.MP_Game.c_pageId);
        }

        // -------------------------------------------------------------------------------
        
        public void OnActionNotifyUi(ref GameDesign.GDContext context, GameDesign.GDActionNotifyUi.ENotificationType notificationType)
        {
            // The array length equals the ESubSystem count, so this covers the same slots as the
            // other loops.
            int subSystemCount = m_subSystems.Length;
            for(int ii = 0; ii < subSystemCount; ++ii)
            {
                if(m_subSystems[ii] != null)
                {
                    m_subSystems[ii].OnActionNotifyUi(ref context, notificationType);
                }
            }
        }
        
        // -------------------------------------
        // Camera
        public void SetCurrentCamera( CameraID id )
        {
            // Exactly one of the two camera constants is left enabled: c_uiGameCamera when it is
            // requested, c_uiFrontendCamera for any other id.
            m_currentCameraId = id;
            if( id == c_uiGameCamera ) // currently the EngineUiModule.c_uiGameCamera matches the "camera takeover" camera.
            {
                CameraManager.Instance().DisableCamera( c_uiFrontendCamera );
                CameraManager.Instance().EnableCamera( c_uiGameCamera );
            }
            else
            {
                CameraManager.Instance().DisableCamera( c_uiGameCamera );
                CameraManager.Instance().EnableCamera( c_uiFrontendCamera );
            }
        }

        public CameraID GetCurrentCamera()
        {
            // Returns the id as last set, which may differ from the camera that SetCurrentCamera
            // actually enabled.
            return m_currentCameraId;
        }

        // -------------------------------------------------------------------------------
    }
}
