/*
 * Drives the in-level HUD. Initialise subscribes to GameStateLevel's activating and deactivating
 * events, and those handlers bring up and tear down the mini-map, the world component manager, the
 * objective direction logic and the game-mode indicator. The indicator is chosen by using
 * LevelLoadingContext's GameMode as an integer index into m_gameModeIndicators. Open, close,
 * per-frame update, UI notifications, GD events and OSD registration are all forwarded to that one
 * indicator. OSD components are routed by runtime type: mini-map components go to the mini-map and
 * world components to the world component manager, while every component also goes to the
 * direction logic and the indicator. Shutdown removes the two level-state subscriptions that
 * Initialise added.
 */
using UnityEngine;
using Engine;
using Engine.UI;
using System;
using System.Collections.Generic;
using Gameplay.Progression;

namespace UI
{
    /// <summary>
    /// In-game generic unviersal HUD.
    /// </summary>
    public class OP_HUD : OverlayPage
    {
        /// <summary>
        /// Cache the page id for faster access.
        /// </summary>
        public static readonly int c_pageId = UiPage.GetPageIdFromName("OP_HUD");

        private const int c_framerateTextCapacity = 32;

        /// <summary>
        /// Access to this page ID.
        /// </summary>
        public override int GetPageId()
        {
            return c_pageId;
        }

        /// <summary>
        /// Provide which CameraID this page would like to have.
        /// </summary>
        public override CameraID GetCameraId()
        {
            return base.GetCameraId();
        }

        /// <summary>
        /// Initialise HUD.
        /// </summary>
        public override void Initialise()
        {
            base.Initialise();

            // Register callbacks.
            GameStateLevel.Instance().OnAfterStartedActivating += OnVehiclesSpawned;
            // Shutdown must remove these same two handlers. Otherwise GameStateLevel keeps calling
            // into this page after it has shut down.
            GameStateLevel.Instance().OnAfterStartedDeactivating += OnLevelFinished;

            // The deserter indicator starts hidden. OnVehiclesSpawned shows it, and
            // OnLevelFinished hides it again.
            if (m_deserterMessageIndicator != null)
            {
                m_deserterMessageIndicator._SetActive(false);
            }
            if (m_exampleOSDFR != null)
            {
                m_exampleOSDFR._SetActive(false);
            }
            // The background is deactivated only if it is currently active itself.
            if(m_fRCBackground != null && m_fRCBackground.activeSelf)
            {
                m_fRCBackground.SetActive(false);
            }
        }

        /// <summary>
        /// Shutdown followup: cancel subscribed events.
        /// </summary>
        public override void Shutdown()
        {
            // Unregister callbacks.
            GameStateLevel.Instance().OnAfterStartedDeactivating -= OnLevelFinished;
            // The handlers are removed before base.Shutdown runs, in the reverse order of how
            // Initialise added them.
            GameStateLevel.Instance().OnAfterStartedActivating -= OnVehiclesSpawned;

            base.Shutdown();
        }

        public override void Open(UiPage openingPage)
        {
            int gameModeAsInt = (int)LevelLoadingContext.Instance().GameMode;
            // Slots in m_gameModeIndicators can be null because CreateInstance returns null, so
            // every indexed access in this class is guarded. The indicator hears about the opening
            // before base.Open runs, whereas Close calls the base first and notifies the indicator
            // afterwards.
            if (m_gameModeIndicators[gameModeAsInt] != null)
            {
                m_gameModeIndicators[gameModeAsInt].OnPageOpened();
            }

            base.Open(openingPage);
        }


        public override void Close(UiPage causativePage, bool force = false)
        {
            base.Close(causativePage, force);

            int gameModeAsInt = (int)LevelLoadingContext.Instance().GameMode;
            if (m_gameModeIndicators[gameModeAsInt] != null)
            {
                m_gameModeIndicators[gameModeAsInt].OnPageClosed();
            }
        }

        // GameObject Update().
        public override void GameUpdate(UiTimeDelta timeDelta)
        {
            // Indicator and direction updates happen only while the page is in eState_On. Both run
            // before the base update.
            if (m_state == EState.eState_On)
            {
                int gameModeAsInt = (int)LevelLoadingContext.Instance().GameMode;
                GameModeIndicator gameModeIndicator = m_gameModeIndicators[gameModeAsInt];
                if (gameModeIndicator != null)
                {
                    gameModeIndicator.CustomUpdate(timeDelta);
                }

                if (m_directionIndicatorLogic != null)
                {
                    // m_directionIndicatorLogic is set only in OnVehiclesSpawned and is nulled in
                    // OnLevelFinished, so between levels this check skips it.
                    m_directionIndicatorLogic.Update();
                }
            }

            base.GameUpdate(timeDelta);
        }

        public override void OnActionNotifyUi(ref GameDesign.GDContext context, GameDesign.GDActionNotifyUi.ENotificationType notificationType)
        {
            base.OnActionNotifyUi(ref context, notificationType);

            int gameModeAsInt = (int)LevelLoadingContext.Instance().GameMode;
            if (m_gameModeIndicators[gameModeAsInt] != null)
            {
                m_gameModeIndicators[gameModeAsInt].OnActionNotifyUi(ref context, notificationType);
            }
        }

        /// <summary>
        /// One component can reach up to four receivers. The mini-map gets it only if the mini-map
        /// exists, is enabled and the component is a GDMiniMapComponent. The world manager gets it
        /// only if it exists and the component is a GDOsdWorldComponent. The direction logic and
        /// the current indicator get it whenever they exist. UnregisterGDOsdComponent applies the
        /// same type and enablement tests in the reverse order.
        /// </summary>
        public void RegisterGDOsdComponent(GameDesign.GDOsdComponent osdComponent)
        {
            // Register OSD components with the mini-map.
            if (m_miniMap != null && MiniMap.MiniMapEnabled() && osdComponent is GameDesign.GDMiniMapComponent)
            {
                GameDesign.GDMiniMapComponent miniMapComponent = osdComponent as GameDesign.GDMiniMapComponent;
                m_miniMap.RegisterGDOsdComponent(miniMapComponent);
            }

            if (m_worldComponentManager != null && osdComponent is GameDesign.GDOsdWorldComponent)
            {
                GameDesign.GDOsdWorldComponent worldComponent = osdComponent as GameDesign.GDOsdWorldComponent;
                m_worldComponentManager.RegisterGDOsdComponent(worldComponent);
            }

            if (m_directionIndicatorLogic != null)
            {
                m_directionIndicatorLogic.RegisterGDOsdComponent(osdComponent);
            }

            int gameModeAsInt = (int)LevelLoadingContext.Instance().GameMode;
            if (m_gameModeIndicators[gameModeAsInt] != null)
            {
                m_gameModeIndicators[gameModeAsInt].RegisterGDOsdComponent(osdComponent);
            }
        }

        public void UnregisterGDOsdComponent(GameDesign.GDOsdComponent osdComponent)
        {
            int gameModeAsInt = (int)LevelLoadingContext.Instance().GameMode;
            if (m_gameModeIndicators[gameModeAsInt] != null)
            {
                m_gameModeIndicators[gameModeAsInt].UnregisterGDOsdComponent(osdComponent);
            }

            if (m_directionIndicatorLogic != null)
            {
                m_directionIndicatorLogic.UnregisterGDOsdComponent(osdComponent);
            }

            if (m_worldComponentManager != null && osdComponent is GameDesign.GDOsdWorldComponent)
            {
                GameDesign.GDOsdWorldComponent worldComponent = osdComponent as GameDesign.GDOsdWorldComponent;
                m_worldComponentManager.UnregisterGDOsdComponent(worldComponent);
            }

            if (m_miniMap != null && MiniMap.MiniMapEnabled() && osdComponent is GameDesign.GDMiniMapComponent)
            {
                GameDesign.GDMiniMapComponent miniMapComponent = osdComponent as GameDesign.GDMiniMapComponent;
                m_miniMap.UnregisterGDOsdComponent(miniMapComponent);
            }
        }

        /// <summary>
        /// Restarts the level flow without tearing down the mini-map or the direction logic. The
        /// indicator restarts, the world component manager is shut down and then initialised again,
        /// and the countdown client is notified.
        /// </summary>
        public void OnRestartLevelFlow()
        {
            int gameModeAsInt = (int)LevelLoadingContext.Instance().GameMode;
            if (m_gameModeIndicators[gameModeAsInt] != null)
            {
                m_gameModeIndicators[gameModeAsInt].Restart();
            }

            if (m_worldComponentManager != null)
            {
                // Shutdown runs before Init so the manager is rebuilt from a torn-down state
                // rather than initialised on top of its previous one.
                m_worldComponentManager.Shutdown();
                m_worldComponentManager.Init();
            }

            if (m_countdownClient != null)
            {
                m_countdownClient.OnLevelFlowRestart();
            }
        }

        /// <summary>
        /// When all vehicles are spawned.
        /// </summary>
        void OnVehiclesSpawned()
        {
            // A missing mini-map is accepted silently, and an existing one is told about the spawn
            // only while MiniMapEnabled returns true.
            if (m_miniMap != null)
            {
                if (MiniMap.MiniMapEnabled())
                {
                    m_miniMap.OnVehiclesSpawned();
                }
            }
            else
            {
                // Don't even print a warning. It's reasonable.
            }

            if (m_deserterMessageIndicator != null)
            {
                // Make sure it's active. Just enabled/disabled.
                m_deserterMessageIndicator._SetActive(true);
            }

            if (m_worldComponentManager != null)
            {
                m_worldComponentManager.Init();
            }
            else
            {
                // Don't even print a warning. It's reasonable.
            }

            // A fresh objective logic is fetched for each spawn. It may come back null, in which
            // case the HUD simply runs without direction indicators.
            m_directionIndicatorLogic = ObjectiveIndicatorLogic.GetObjectiveLogic();
            if (m_directionIndicatorLogic != null)
            {
                m_directionIndicatorLogic.Initialise();
            }

            // Identify game game mode and activate it's indicator.
            int gameModeAsInt = (int)LevelLoadingContext.Instance().GameMode;
            int gameModeCount = m_gameModeIndicators.Count;
            // Deactivates every assigned indicator except the one for the current mode. For
            // example, if GameMode is 2 and three indicators are assigned, indicators 0 and 1 are
            // deactivated here, and 2 is activated and initialised below.
            for (int counter = 0; counter < gameModeCount; ++counter)
            {
                GameModeIndicator indicator = m_gameModeIndicators[counter];
                if (indicator != null && counter != gameModeAsInt)
                {
                    // Otherwise bad bad bad things happen when we hide it (see Update).
                    indicator._SetActive(false);
                }
            }

            GameModeIndicator gameModeIndicator = m_gameModeIndicators[gameModeAsInt];
            if (gameModeIndicator != null)
            {
                gameModeIndicator._SetActive(true);
                gameModeIndicator.Initilise();
            }

            // From here on, GD events reach the current mode's indicator through
            // OnEventSystemTriggered.
            GameDesign.GDEventSystem.Instance().OnGDEvent += OnEventSystemTriggered;
        }
        
        /// <summary>
        /// When level finishes, not the event but the flow. Stop refreshing HUD components.
        /// </summary>
        void OnLevelFinished()
        {
            // Mirrors OnVehiclesSpawned for the level's end. Nulling the direction logic stops
            // GameUpdate and the OSD registration methods from using it until the next spawn.
            if (m_deserterMessageIndicator != null)
            {
                m_deserterMessageIndicator._SetActive(false);
            }

            int gameModeAsInt = (int)LevelLoadingContext.Instance().GameMode;
            if (m_gameModeIndicators[gameModeAsInt] != null)
            {
                m_gameModeIndicators[gameModeAsInt].Shutdown();
            }

            if (m_directionIndicatorLogic != null)
            {
                m_directionIndicatorLogic.Shutdown();
                m_directionIndicatorLogic = null;
            }

            if (m_worldComponentManager != null)
            {
                m_worldComponentManager.Shutdown();
            }

            if (m_miniMap != null && MiniMap.MiniMapEnabled())
            {
                m_miniMap.OnLevelFinished();
            }
        }

        /// <summary>
        /// The event data is passed on by reference to the current mode's indicator only.
        /// </summary>
        void OnEventSystemTriggered(ref GameDesign.GDEventData eventData)
        {
            int gameModeAsInt = (int)LevelLoadingContext.Instance().GameMode;
            if (m_gameModeIndicators[gameModeAsInt] != null)
            {
                m_gameModeIndicators[gameModeAsInt].OnGDEvent(ref eventData);
            }
        }

        // Required components.
        [ShowInUiEditor]
        public UiCanvas m_canvas;
        [ShowInUiEditor]
        public GameObject m_sceneElementsRoot;
        [ShowInUiEditor]
        public MiniMap m_miniMap;
        [ShowInUiEditor]
        public CountdownClient m_countdownClient;
        [ShowInUiEditor]
        public DeserterPenaltyIndicator m_deserterMessageIndicator;
        [ShowInUiEditor]
        public UiText m_exampleOSDFR;
        [ShowInUiEditor]
        public GameObject m_fRCBackground;

        [ShowInUiEditor]
        public WorldComponentManager m_worldComponentManager;

        /// <summary>
        /// Not editor-assigned; it is filled at runtime by OnVehiclesSpawned.
        /// </summary>
        private ObjectiveIndicatorLogic m_directionIndicatorLogic;

        [ShowInUiEditor]
        public List<UiCanvas> m_toggleableCanvases = new List<UiCanvas>(1);

        #region Indicators
        /// <summary>
        /// Holds one GameModeIndicator per EGameMode value. CreateInstance returns null, so a slot
        /// holds an indicator only if one is assigned in the editor.
        /// </summary>
        [Serializable]
        public class GameModeIndicators : EnumeratedProperties<Gameplay.EGameMode, GameModeIndicator> 
        {
            protected override GameModeIndicator CreateInstance(int enumIndex)
            {
                return null;
            }
        }

        [ShowInUiEditor]
        public GameModeIndicators m_gameModeIndicators = new GameModeIndicators();
        #endregion
    }
}
