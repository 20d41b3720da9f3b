//=============================================================================
// UI.MP_Victory 
//=============================================================================

using System.Collections.Generic;
using Gameplay.Progression;
using UnityEngine;

namespace UI
{
/// <summary>
/// Results page that stages the frontend world scene at the end of a match. In team mode it shows
/// the entrants of one team under a banner; otherwise it shows every entrant sorted by rank on the
/// podium. Each shown entrant gets a player pill moved to an editor-set anchor and an avatar
/// vehicle spawned at a scene car position. Deactivate removes both and closes the scene.
/// </summary>
public class MP_Victory : Engine.UI.MenuPage
{
    public static readonly int   c_pageId = Engine.HashUtils.HashString("MP_Victory");

    /// <summary>
    /// MaxVehicles sizes the vehicle, animation-flag and pill arrays; the podium layout uses half
    /// of it, 6 / 2 = 3 anchors.
    /// </summary>
    public enum EConstants
    {
        MaxVehicles     = 6,
    };

    [Engine.UI.ShowInUiEditor]      public Engine.UI.UiImage                                            m_resultBanner;
    [Engine.UI.ShowInUiEditor]      public Engine.UI.UiText                                             m_resultText;
    /// <summary>
    /// GameUpdate subtracts timeDelta.m_deltaTime from this value, so its unit follows that delta.
    /// For example, 60 with a delta of 0.5 per update makes IsReady true after 120 updates.
    /// </summary>
    [Engine.UI.ShowInUiEditor]      public int                                                          m_minDisplayTime                    = 60;

    [Engine.UI.ShowInUiEditor]      public Engine.UI.GameObjectFixedArray                               m_positionsThreeCars                = new Engine.UI.GameObjectFixedArray((int)EConstants.MaxVehicles / 2);
    [Engine.UI.ShowInUiEditor]      public Engine.UI.GameObjectFixedArray                               m_positionsSixCars                  = new Engine.UI.GameObjectFixedArray((int)EConstants.MaxVehicles);

    [Engine.UI.ShowInUiEditor]      public PlayerPillFixedArray                                         m_playerPills                       = new PlayerPillFixedArray((int)EConstants.MaxVehicles);

    private float                   m_countdown;
    /// <summary>
    /// Chooses which set of scene car positions LoadPlayerVehicles uses. Open sets it to
    /// VictoryTeam or VictoryPodium, matching the anchor array it picks for m_pillPositions.
    /// </summary>
    private Engine.UI.UiFrontendWorldScene.EPosition                       m_numObjects = Engine.UI.UiFrontendWorldScene.EPosition.VictoryPodium;
    /// <summary>
    /// Points at either the three- or the six-anchor array, chosen in Open. Its Length caps how
    /// many entrants get a pill and a vehicle.
    /// </summary>
    private Engine.UI.GameObjectFixedArray                               m_pillPositions;

    private GameDesign.GDAvatarVehicleObject[]                          m_currentVehicle                    = new GameDesign.GDAvatarVehicleObject[(int)EConstants.MaxVehicles];
    /// <summary>
    /// Per-slot flag so that UpdatePlayerVehicles starts each vehicle's animation only once.
    /// </summary>
    private bool[]                                                      m_currentVehicleAnimating           = new bool[(int)EConstants.MaxVehicles];
    private List<GameDesign.GDEntrantObject>                            m_entrantList                       = new List<GameDesign.GDEntrantObject>();

    public override int GetPageId()
    {
        return c_pageId;
    }

    public override void Initialise()
    {
        for( int i = 0; i < (int) EConstants.MaxVehicles; ++i )
        {
            m_currentVehicle[i] = null;
            m_currentVehicleAnimating[i] = false;
        }
    }

    public override void Open(Engine.UI.UiPage originatorPage)
    {
        base.Open(originatorPage);
        Engine.UI.EngineUiModule.Instance().TriggerUIFadeOff();

        Gameplay.EntrantSystem entrantSystem = Gameplay.EntrantSystem.Instance();
        // The slots are reset on every open as well as in Initialise. UnloadPlayerVehicles in
        // Deactivate destroys and nulls the vehicles but does not clear the animation flags, so
        // this loop is what clears them.
        for( int i = 0; i < (int)EConstants.MaxVehicles; ++i )
        {
            m_currentVehicle[i] = null;
            m_currentVehicleAnimating[i] = false;
        }

        m_countdown = m_minDisplayTime;

        // The scene is opened first because the camera and podium setup below read it back through
        // GetCurrentScene.
        Engine.UI.FrontendWorldSceneSystem.Instance().OpenSceneBasedOnCurrentLevel();

        // Team mode uses the VictoryTeam camera, hides the podium and uses six anchors. The other
        // branch uses the VictoryPodium camera, shows the podium and uses three anchors.
        if (LevelLoadingContext.Instance().TeamsEnabled)
        {
            Engine.UI.UiFrontendWorldScene scene = Engine.UI.FrontendWorldSceneSystem.Instance().GetCurrentScene();
            if (scene != null)
            {
                Engine.UI.UiFrontendWorldScene.UiSceneCamera cam = scene.GetSceneCamera(Engine.UI.UiFrontendWorldScene.ECamera.VictoryTeam);

                if (cam != null)
                {
                    // Camera logic and post-processing are applied to this page's UI camera, which
                    // is made current after both branches.
                    Engine.CameraManager.Instance().SetCameraLogic(GetCameraId(), cam.m_logic, null);
                    Engine.CameraManager.Instance().SetPostProcessLogic(GetCameraId(), cam.m_postProcess);
                }
            }

            if (scene != null)
            {
                scene.GetObject(Engine.UI.UiFrontendWorldScene.EObjects.Podium)._SetActive(false);
            }
            m_pillPositions = m_positionsSixCars;
            m_numObjects = Engine.UI.UiFrontendWorldScene.EPosition.VictoryTeam;
        }
        else
        {
            Engine.UI.UiFrontendWorldScene scene = Engine.UI.FrontendWorldSceneSystem.Instance().GetCurrentScene();
            if (scene != null)
            {
                Engine.UI.UiFrontendWorldScene.UiSceneCamera cam = scene.GetSceneCamera(Engine.UI.UiFrontendWorldScene.ECamera.VictoryPodium);

                if (cam != null)
                {
                    Engine.CameraManager.Instance().SetCameraLogic(GetCameraId(), cam.m_logic, null);
                    Engine.CameraManager.Instance().SetPostProcessLogic(GetCameraId(), cam.m_postProcess);
                }
            }

            if (scene != null)
            {
                scene.GetObject(Engine.UI.UiFrontendWorldScene.EObjects.Podium)._SetActive(true);
            }
            m_pillPositions = m_positionsThreeCars;
            m_numObjects = Engine.UI.UiFrontendWorldScene.EPosition.VictoryPodium;
        }

        // This runs in both modes, even when the scene or its camera was missing. Deactivate
        // switches back to GameCamera0.
        Engine.UI.EngineUiModule.Instance().SetCurrentCamera(GetCameraId());

        // The list is rebuilt from scratch on each open; Deactivate also clears it.
        m_entrantList.Clear();

        if (LevelLoadingContext.Instance().TeamsEnabled)
        {
            Gameplay.LevelFlow level = Gameplay.LevelFlow.Instance();

            int teamAScore = level.GetTeamScore(Gameplay.TeamManager.TeamID.TeamA);
            int teamBScore = level.GetTeamScore(Gameplay.TeamManager.TeamID.TeamB);

            // TeamA is shown unless TeamB scored more. On a draw, the local lead persona's own
            // team choice is shown instead. Example: A 3, B 5 shows TeamB; A 4, B 4 shows the
            // local player's team.
            Gameplay.TeamManager.TeamID exitTeam = Gameplay.TeamManager.TeamID.TeamA;

            // do draw
            if (teamAScore == teamBScore)
            {
                exitTeam = Player.PersonaManager.Instance().LocalLeadPersona.GetDAO<Player.DAOLobby>().TeamChoice;

                m_resultText.text = "lng_results_draw";
            }
            else
            {
                if (teamBScore > teamAScore)
                {
                    exitTeam = Gameplay.TeamManager.TeamID.TeamB;
                }

                m_resultText.text = "lng_results_winners";
            }

            int numEntries = entrantSystem.GetEntrantCount();
            for (int i = 0; i < numEntries; ++i)
            {
                GameDesign.GDEntrantObject entrant = entrantSystem.GetEntrant(i);

                // Only entrants whose lobby team choice equals the chosen team are listed, in
                // entrant-system order.
                if (entrant.Persona.GetDAO<Player.DAOLobby>().TeamChoice == exitTeam)
                {
                    m_entrantList.Add(entrant);
                }
            }

            m_resultBanner._SetActive(true);
            m_resultText._SetActive(true);
        }
        else
        {
            Gameplay.LevelFlow level = Gameplay.LevelFlow.Instance();

            int numEntries = entrantSystem.GetEntrantCount();
            for (int i = 0; i < numEntries; ++i)
            {
                GameDesign.GDEntrantObject entrant = entrantSystem.GetEntrant(i);

                int rank = level.GetEntrantRank(entrant);

                // Insertion sort by ascending rank: each entrant goes before the first listed
                // entrant with a strictly greater rank, or at the end if there is none, so equal
                // ranks keep entrant-system order. Example: ranks arriving 2, 1, 2 give [2], then
                // [1, 2], then [1, 2, 2].
                int insertAt = -1;
                for (int j = 0; j < m_entrantList.Count; ++j)
                {
                    if (rank < level.GetEntrantRank(m_entrantList[j]) )
                    {
                        insertAt = j;
                        break;
                    }
                }

                if (insertAt == -1)
                {
                    m_entrantList.Add(entrant);
                }
                else
                {
                    m_entrantList.Insert(insertAt, entrant);
                }
            }

            // The banner and result text are only used for team results.
            m_resultBanner._SetActive(false);
            m_resultText._SetActive(false);
        }

        // Pills come before vehicles; both read m_entrantList and m_pillPositions, which are set
        // above.
        SetPlayerPills();
        LoadPlayerVehicles();
    }

    public override void Close(Engine.UI.UiPage causativePage, bool force = false)
    {
        base.Close(causativePage, force);
    }

    /// <summary>
    /// All teardown happens here, since Close only calls the base: vehicles are destroyed, pills
    /// hidden, the list cleared, the podium hidden, the scene closed and the game camera restored.
    /// </summary>
    public override void Deactivate()
    {
        UnloadPlayerVehicles();
        UnsetPlayerPills();

        m_entrantList.Clear();

        Engine.UI.UiFrontendWorldScene scene = Engine.UI.FrontendWorldSceneSystem.Instance().GetCurrentScene();
        if (scene)
        {
            scene.GetObject(Engine.UI.UiFrontendWorldScene.EObjects.Podium)._SetActive(false);
        }
        Engine.UI.FrontendWorldSceneSystem.Instance().CloseScene();
        Engine.UI.EngineUiModule.Instance().SetCurrentCamera(Engine.CameraID.GameCamera0);

        base.Deactivate();
    }

    public override void GameUpdate( Engine.UI.UiTimeDelta timeDelta )
    {
        base.GameUpdate( timeDelta );

        // The countdown and the animation starts advance only while the page state is not off.
        if( m_state != EState.eState_Off )
        {
            m_countdown -= timeDelta.m_deltaTime;
            UpdatePlayerVehicles();
        }
    }

    public bool IsReady()
    {
        // True once m_minDisplayTime has been used up since Open. The countdown keeps going
        // negative after that, so the result stays true.
        return (m_countdown <= 0.0f);
    }

    public override Engine.CameraID GetCameraId()
    {
        return Engine.CameraID.UiCamera0;
    }

    /// <summary>
    /// Pill i is moved to anchor i and filled with the persona, the rank and the translated vehicle
    /// name. Only min(entrants, anchors, pills) pills are used, and every pill from usedPositions
    /// onward is hidden. Example: podium with 5 entrants shows pills 0 to 2 and hides 3 to 5.
    /// </summary>
    private void SetPlayerPills()
    {
        int usedPositions = 0;

        Gameplay.LevelFlow level = Gameplay.LevelFlow.Instance();

        bool teamsEnabled = LevelLoadingContext.Instance().TeamsEnabled;

        int numEntries = m_entrantList.Count;
        for (int i = 0; i < numEntries; ++i)
        {
            Player.Persona persona = m_entrantList[i].Persona;

            if (i < m_pillPositions.Length && i < m_playerPills.Length)
            {
                // In team mode -1 is passed in place of a rank.
                int rankingToUse = -1;

                if (!teamsEnabled)
                {
                    rankingToUse = level.GetEntrantRank(m_entrantList[i]);
                }

                m_playerPills[i].transform.position = m_pillPositions[i].transform.position;
                m_playerPills[i]._SetActive(true);
                m_playerPills[i].Set(persona, rankingToUse);

                // vehicle data
                GameDesign.GDEntrantObject entrant = m_entrantList[i];
                Gameplay.VehicleProperties properties = entrant.VehiclePropertiesSafe;

                m_playerPills[i].SetVehicleName( Engine.Localisation.GetTranslation( properties.LocalisationTag ));

                usedPositions++;
            }
        }

        for (int i = usedPositions; i < m_playerPills.Length; ++i)
        {
            m_playerPills[i]._SetActive(false);
        }
    }

    private void UnsetPlayerPills()
    {
        for (int i = 0; i < m_playerPills.Length; ++i)
        {
            m_playerPills[i]._SetActive(false);
        }
    }

    /// <summary>
    /// Vehicle i is created at the scene's car position i for the current layout, using the
    /// entrant's vehicle properties and the customisation resolved from the persona's customisation
    /// and unlock data. Nothing is created without a current scene, and entrants past the anchor
    /// count get no vehicle.
    /// </summary>
    private void LoadPlayerVehicles()
    {
        Engine.UI.UiFrontendWorldScene scene = Engine.UI.FrontendWorldSceneSystem.Instance().GetCurrentScene();
        if (scene != null)
        {
            int numEntries = m_entrantList.Count;
            for (int i = 0; i < numEntries; ++i)
            {
                if( i < m_pillPositions.Length )
                {
                    GameDesign.GDEntrantObject entrant = m_entrantList[i];

                    Gameplay.VehicleProperties properties = null;
                    Gameplay.Progression.VehicleChoice vehicleChoice = null;

                    Player.Persona persona = m_entrantList[i].Persona;
                    Player.DAOPlayerCustomisation customisation = persona.GetDAO<Player.DAOPlayerCustomisation>();
                    Player.DAOPlayerUnlocks unlocks = persona.GetDAO<Player.DAOPlayerUnlocks>();

                    properties = entrant.VehiclePropertiesSafe;
                    vehicleChoice = customisation.GetVehicleCustomisation(properties, unlocks);

                    // m_numObjects selects the team or podium position set that matches the
                    // anchors chosen in Open.
                    Transform t = scene.GetCarPosition(m_numObjects, i).transform;

                    m_currentVehicle[i] = Gameplay.AvatarVehicleModule.Instance().CreateAvatarVehicle(properties.LocalisationTag, vehicleChoice, t);
                }
            }
        }
    }

    /// <summary>
    /// Walks every MaxVehicles slot, not just the filled ones, skipping nulls. Each destroyed
    /// vehicle's slot is nulled so UpdatePlayerVehicles ignores it.
    /// </summary>
    private void UnloadPlayerVehicles()
    {
        for( int i = 0; i < (int) EConstants.MaxVehicles; ++i )
        {
            if (m_currentVehicle[i] != null)
            {
                Gameplay.AvatarVehicleModule.Instance().DestroyAvatarVehicle(m_currentVehicle[i]);
                m_currentVehicle[i] = null;
            }
        }
    }

    /// <summary>
    /// Polled every update because a vehicle is animated only once it reports IsValid, and then
    /// only once. Team mode plays the battle podium animation on all vehicles. Otherwise slot 0,
    /// the best-ranked entrant because the list is sorted, plays the podium animation and the
    /// others idle.
    /// </summary>
    private void UpdatePlayerVehicles()
    {
        for( int i = 0; i < (int) EConstants.MaxVehicles; ++i )
        {
            if (m_currentVehicle[i] != null && m_currentVehicle[i].IsValid)
            {
                if (m_currentVehicleAnimating[i] == false)
                {
                    if (LevelLoadingContext.Instance().TeamsEnabled)
                    {
                        m_currentVehicle[i].Animations.PlayBattlePodiumAnim();
                    }
                    else
                    {
                        if (i == 0)
                        {
                            m_currentVehicle[i].Animations.PlayPodiumAnim();
                        }
                        else
                        {
                            m_currentVehicle[i].Animations.PlayIdleAnim();
                        }
                    }

                    m_currentVehicleAnimating[i] = true;
                }
            }
        }
    }
}
}
