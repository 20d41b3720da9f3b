/*
 * Holds the setup of the next match: lobby type, game mode, level, lap, point and time limits,
 * allowed vehicles and mutators. It also prepares the lobby members for that match, covering AI
 * backfill, teams, vehicle choices and spawn points. Most settings are read from and written to a
 * DAOLevelLoading, fetched on every access from a DataAccessManager that the context owns; the
 * playlist, the AI flags and the vehicle lists live in plain fields. Each Launch method runs a
 * fixed sequence of setup steps, and most then hand over to the game state manager. The order of
 * those steps matters, because later steps read what earlier ones wrote: game mode before limits,
 * AI before teams, and teams before vehicle choice and spawn points.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.Networking;
using Engine;

using Gameplay;
using Gameplay.Progression;
using Player;
using UI;
using Multiplayer;
using Engine.UI;
using OnlineServices;
using OnlineServices.Contracts;
using Gameplay.Mutator;
using Tutorials;

/// <summary>
/// Derives from GameData; Initialise and OnGameManagerDestroy are the lifecycle hooks, and the
/// public Launch methods are the entry points that menus, the tutorial and the lap tool call.
/// </summary>
public class LevelLoadingContext : GameData
{
    /// <summary>
    /// Set by the constructor, returned by Instance() and cleared in OnGameManagerDestroy, so
    /// Instance() returns null before any construction and after destruction.
    /// </summary>
    private static LevelLoadingContext s_instance;
    /// <summary>
    /// Exposed through LoadNext; the lap tool and tutorial battle launches set it to true just
    /// before TriggerFromGame, when they want the level loaded again.
    /// </summary>
    private bool m_loadNext;
    private bool m_loadingToLevel;
    /// <summary>
    /// True between StartSkirmishLobby and StopSkirmishLobby; reported by IsSkirmishActive.
    /// </summary>
    private bool m_skirmishActive;
    /// <summary>
    /// Owns the DAOs that persist while loading; nearly every game setting property goes through
    /// GetDAO on this manager.
    /// </summary>
    private Engine.DataAccessSystem.DataAccessManager m_dataManager;

    // options    
    private Gameplay.ECarSelection m_carSelection;
    /// <summary>
    /// When false, SetupLocalLevel returns at once and the already chosen LevelName is kept.
    /// </summary>
    private bool m_levelIsRandom;
    /// <summary>
    /// Defaults to false. LaunchLocalContext turns it on when the lobby holds exactly one member,
    /// and nothing in this class turns it off again.
    /// </summary>
    private bool m_hasAi = false;
    private bool m_hasAiMovement = true;
    private bool m_hasAiAbilites = true;

    /// <summary>
    /// Scratch list of candidate level names, rebuilt by SetGameModeAndLevelBasedOnPlaylist and
    /// SetupLocalLevel just before one entry is picked at random as LevelName.
    /// </summary>
    List<string> m_levelList = new List<string>();

    // PlayList
    OnlineServices.Contracts.GetPlaylistsResult m_playlists;
    /// <summary>
    /// Chosen by SetPlaylist or assigned through CurrentPlaylist. SetupMutators tolerates null, but
    /// SetGameModeAndLevelBasedOnPlaylist and SetupAllowedVehicles with usePlaylist both need it to
    /// be set.
    /// </summary>
    OnlineServices.Contracts.Playlist m_currentPlaylist;
    /// <summary>
    /// Written only by SetPlaylist; GetMaxPlayerCount reads it to size non-local matches.
    /// </summary>
    EPlaylistType m_playlistType;

    // rest of player selections.
    List<VehicleChoice> m_playerVehicles;

	/// <summary>
	/// Scratch list used only within SetupTeamsFromMatchMaking, which clears it before and after
	/// use.
	/// </summary>
	List<Persona> m_teamlessPersonae = new List<Persona>();

	#region Init

	/// <summary>
	/// The DataAccessManager receives this context's identity methods as delegates: the id is the
	/// fixed name "LevelLoadingContext", the net id is 0, the platform id is null, and authority
	/// follows IsHost.
	/// </summary>
	public LevelLoadingContext()
	{
        // The most recently constructed context becomes the shared instance. OnGameManagerDestroy
        // clears it.
        s_instance = this;

        // Create the DAO manager that will own the data access objects that are to persist throughout the level loading process.
        m_dataManager = new Engine.DataAccessSystem.DataAccessManager( Engine.DataAccessSystem.DataOwnerType.LevelLoadingContext, GetId, GetNetId, GetAuthority, GetPlatformId );
        m_dataManager.Initialise();
	}

    /// <summary>
    /// Gives static access to the most recently constructed context; SetPlaylist and
    /// SetupLocalLevel also reach their own data through it.
    /// </summary>
    public static LevelLoadingContext Instance()
    {
        return s_instance;
    }

    /// <summary>
    /// Called at the end of mainmenu. Construct a minimal context for level loading
    /// Assigned to the scheduler as it awaits the game asset system being loaded.
    /// </summary>
    override public void Initialise()
	{
        // The vehicle list is created here, so Initialise must run before any Setup method that
        // clears or fills m_playerVehicles.
        m_playerVehicles = new List<VehicleChoice>();

        // If the assets are already loaded the handler runs immediately; otherwise it is
        // subscribed so it runs once loading completes.
        if ( GameAssetSystem.IsLoaded() )
        {
            OnGameAssetsLoaded();
        }
        else
        {
            GameAssetSystem.OnGameAssetsLoaded += OnGameAssetsLoaded;
        }

        // Registers cmdAddMutator as the handler for the console command "mutators_add".
        Engine.Console.RegisterConsoleCommandHandler( "mutators_add", cmdAddMutator );
	}

    /// <summary>
    /// Shuts the DAO manager down first, so data is flushed before the static instance is dropped.
    /// </summary>
    public override void OnGameManagerDestroy()
    {
        // Flush any data that needs to be persisted.
        m_dataManager.Shutdown();

        s_instance = null;
    }

    public void OnGameAssetsLoaded()
    {
        LaunchEmptyContext();
    }

    /// <summary>
    /// The context's fixed name; GetId returns the same string for the data manager.
    /// </summary>
    public string GetName()
    {
        return "LevelLoadingContext";
    }

    public string GetId()
    {
        return GetName();
    }

    /// <summary>
    /// Always 0, because this context is not a networked object.
    /// </summary>
    public uint GetNetId()
    {
        return 0;
    }

    /// <summary>
    /// The data manager gets authority whenever this machine is offline or is the host.
    /// </summary>
    public bool GetAuthority()
    {
        return IsHost;
    }

    /// <summary>
    /// Always null; this context has no platform identity.
    /// </summary>
    public string GetPlatformId()
    {
        return null;
    }

    /// <summary>
    /// Always reports success.
    /// </summary>
    public bool OnCloudLoaded()
    {
        return true;
    }

    #endregion

    #region Properties

    public static bool IsNetworkActive
    {
        get
        {
            // Reads the global Unity NetworkManager; this throws if that singleton does not exist
            // yet.
            return NetworkManager.singleton.isNetworkActive;
        }
    }

    /// <summary>
    /// True offline, and true online only when MMNetworkManager reports host. For example, offline
    /// gives true, a host gives true, and a connected client gives false.
    /// </summary>
    public static bool IsHost
    {
        get
        {
            return !NetworkManager.singleton.isNetworkActive || (NetworkManager.singleton.isNetworkActive && MMNetworkManager.IsHost);
        }
    }

    /// <summary>
    /// Exposed so other code can reach the same DAOs, such as DAOLevelLoading, that this context
    /// reads.
    /// </summary>
    public Engine.DataAccessSystem.DataAccessManager DataManager
    {
        get
        {
            return m_dataManager;
        }
    }

    public bool LoadNext
    {
        get
        {
            return m_loadNext;
        }
        set
        {
            m_loadNext = value;
        }
    }

    public bool LoadingToLevel
    {
        get
        {
            return m_loadingToLevel;
        }
        set
        {
            m_loadingToLevel = value;
        }
    }

    public OnlineServices.Contracts.GetPlaylistsResult Playlists
    {
        get
        {
            return m_playlists;
        }
        set
        {
            m_playlists = value;
        }
    }

    public OnlineServices.Contracts.Playlist CurrentPlaylist
    {
        get
        {
            return m_currentPlaylist;
        }
        set
        {
            m_currentPlaylist = value;
        }
    }

    /// <summary>
    /// Read-only here; SetPlaylist sets it, including the mode-derived type for Event playlists.
    /// </summary>
    public EPlaylistType PlayListType
    {
        get
        {
            return m_playlistType;
        }
    }

    /// <summary>
    /// The value lives in DAOLevelLoading, so every read and write goes to the shared DAO rather
    /// than a field.
    /// </summary>
    public ELobbyType LobbyType
    {
        get
        {
            Gameplay.DAOLevelLoading dao = DataManager.GetDAO<Gameplay.DAOLevelLoading>();
            return dao.LobbyType;
        }
        // Uses the same condition as IsHost, so a networked client's write is silently ignored and
        // the previous lobby type remains.
        set
        {
            // whilst we shouldn't ever be here without NetworkActive + IsHost - cover bases

            if ( !NetworkManager.singleton.isNetworkActive || ( NetworkManager.singleton.isNetworkActive && MMNetworkManager.IsHost ) )
            {
                Gameplay.DAOLevelLoading dao = DataManager.GetDAO<Gameplay.DAOLevelLoading>();
                dao.LobbyType = value;
            }
        }
    }

    public bool IsPrivateLobby
    {
        get
        {
            Gameplay.DAOLevelLoading dao = DataManager.GetDAO<Gameplay.DAOLevelLoading>();
            return dao.IsPrivateLobby;
        }
        set
        {
            Gameplay.DAOLevelLoading dao = DataManager.GetDAO<Gameplay.DAOLevelLoading>();
            dao.IsPrivateLobby = value;
        }
    }

    public EGameMode GameMode
    {
        get
        {
            Gameplay.DAOLevelLoading dao = DataManager.GetDAO<Gameplay.DAOLevelLoading>();
            return dao.GameMode;
        }
        set
        {
            Gameplay.DAOLevelLoading dao = DataManager.GetDAO<Gameplay.DAOLevelLoading>();
            dao.GameMode = value;
        }
    }

    /// <summary>
    /// Recomputed from GameMode on every read, so changing GameMode changes the archetype
    /// immediately.
    /// </summary>
    public EGameArchetype GameArchetype
    {
        get
        {
            return Gameplay.GameMode.GetGameArchetype( GameMode );
        }
    }

    public bool LevelIsRandom
    {
        get
        {
            return m_levelIsRandom;
        }
        set
        {
            m_levelIsRandom = value;
        }
    }
    public string LevelName
    {
        get
        {
            Gameplay.DAOLevelLoading dao = DataManager.GetDAO<Gameplay.DAOLevelLoading>();
            return dao.LevelName;
        }
        set
        {
            Gameplay.DAOLevelLoading dao = DataManager.GetDAO<Gameplay.DAOLevelLoading>();
            dao.LevelName = value;
        }
    }
    /// <summary>
    /// Stored as a short in the DAO; the setter narrows the int.
    /// </summary>
    public int LapLimit
    {
        get
        {
            Gameplay.DAOLevelLoading dao = DataManager.GetDAO<Gameplay.DAOLevelLoading>();
            return dao.LapLimit;
        }
        set
        {
            Gameplay.DAOLevelLoading dao = DataManager.GetDAO<Gameplay.DAOLevelLoading>();
            // The short cast wraps values out of range in an unchecked context; for example, 40000
            // becomes -25536. PointsLimit and TimeLimit narrow the same way.
            dao.LapLimit = (short)value;
        }
    }
    public int PointsLimit
    {
        get
        {
            Gameplay.DAOLevelLoading dao = DataManager.GetDAO<Gameplay.DAOLevelLoading>();
            return dao.PointsLimit;
        }
        set
        {
            Gameplay.DAOLevelLoading dao = DataManager.GetDAO<Gameplay.DAOLevelLoading>();
            dao.PointsLimit = (short)value;
        }
    }
    public int TimeLimit
    {
        get
        {
            Gameplay.DAOLevelLoading dao = DataManager.GetDAO<Gameplay.DAOLevelLoading>();
            return dao.TimeLimit;
        }
        set
        {
            Gameplay.DAOLevelLoading dao = DataManager.GetDAO<Gameplay.DAOLevelLoading>();
            dao.TimeLimit = (short)value;
        }
    }
    public bool TeamsEnabled
    {
        get
        {
            Gameplay.DAOLevelLoading dao = DataManager.GetDAO<Gameplay.DAOLevelLoading>();
            return dao.TeamsEnabled;
        }
        set
        {
            Gameplay.DAOLevelLoading dao = DataManager.GetDAO<Gameplay.DAOLevelLoading>();
            dao.TeamsEnabled = value;
        }
    }
    /// <summary>
    /// ClearAllowedVehicles and SetupAllowedVehicles call Clear and Add on the list this getter
    /// returns; they edit it in place and never assign a new list.
    /// </summary>
    public List<string> AllowedVehicles
    {
        get
        {
            Gameplay.DAOLevelLoading dao = DataManager.GetDAO<Gameplay.DAOLevelLoading>();
            return dao.AllowedVehicles;
        }
        set
        {
            Gameplay.DAOLevelLoading dao = DataManager.GetDAO<Gameplay.DAOLevelLoading>();
            dao.AllowedVehicles = value;
        }
    }
    /// <summary>
    /// Set from Matchmaking.LastReceivedRaceKey at the end of SetGameModeAndLevelBasedOnPlaylist.
    /// </summary>
    public string MatchmakingKey
    {
        get
        {
            Gameplay.DAOLevelLoading dao = DataManager.GetDAO<Gameplay.DAOLevelLoading>();
            return dao.MatchmakingKey;
        }
        set
        {
            Gameplay.DAOLevelLoading dao = DataManager.GetDAO<Gameplay.DAOLevelLoading>();
            dao.MatchmakingKey = value;
        }
    }
    /// <summary>
    /// LaunchLocalContext reads and may set this to decide whether SetupAi runs.
    /// </summary>
    public bool HasAi
    {
        get { return m_hasAi; }
        set { m_hasAi = value; }
    }
    public bool HasAiMovement
    {
        get { return m_hasAiMovement; }
        set { m_hasAiMovement = value; }
    }
    public bool HasAiAbilites
    {
        get { return m_hasAiAbilites; }
        set { m_hasAiAbilites = value; }
    }
    public ECarSelection CarSelection
    {
        get
        {
            return m_carSelection;
        }
        set
        {
            m_carSelection = value;
        }
    }
    /// <summary>
    /// Rebuilt by SetupVehiclesForLoading from AllowedVehicles, or by SetupTutorialVehicleChoice
    /// from the tutorial stage data.
    /// </summary>
    public List<VehicleChoice> PlayerVehicles
    {
        get
        {
            return m_playerVehicles;
        }
        set
        {
            m_playerVehicles = value;
        }
    }
    #endregion

    #region launchContexts

    /// <summary>
    /// This is used in frond end, prior to launching specific scenarios.
    /// </summary>
    private void LaunchEmptyContext()
    {
    }

    /// <summary>
    /// Debug setup for a level that is already loaded. The level type comes from the current
    /// level's properties, or Debug when they are not LevelProperties. Mutators include the boot
    /// config, personae are created from the boot config's vehicle list, and no game state
    /// transition is triggered.
    /// </summary>
    private void LaunchPreloadedContext()
    {
        LobbyType = ELobbyType.Debug;


        LevelProperties levelProperties = Engine.LevelManager.Instance().GetCurrentLevelProperties() as LevelProperties;
        ELevelType levelType = levelProperties != null ? levelProperties.LevelType : ELevelType.Debug;

        // The mode from the level type is set first so that an enabled level layer in the next
        // call can replace it.
        SetGameModeBasedOnLevelType( levelType );
        SetGameModeBasedOnLevelLayers();
        SetupAllowedVehicles(false, false);
        SetupMutators(true);
        SetPropertiesBasedOnLevelType( levelType );
        // Personae must exist before SetupTeams, spawn points and vehicle choice, because all
        // three iterate the lobby members.
        SetupPreloadedPersonae();
        SetupTeams();
        SetupInitialVehicleChoice(false);
        SetupVehicleSpawnPoints();
        SetupVehiclesForLoading();
    }

    /// <summary>
    /// Race setup driven by the lap tool's current state. Outside a game it creates a lead persona
    /// with a "DEBUG" platform id. From a game it sets LoadNext and triggers TriggerFromGame with
    /// Finished instead of TriggerToGame.
    /// </summary>
    public void LaunchLapToolContext( bool fromGame )
    {
        // Set data that was set from the game lobby 'menu'
        LobbyType = ELobbyType.Debug;

        LapToolModule lapToolModule = LapToolModule.Instance();

        // The level type is fixed to Track, so SetPropertiesBasedOnLevelType uses the Racing
        // defaults.
        ELevelType levelType = ELevelType.Track;

        LevelName = lapToolModule.CurrentState.m_trackName;
        
        // Enforce data from modules that would have set this up.
        TeamsEnabled = false;
        GameMode = EGameMode.Race;
        SetupAllowedVehicles(false, false);
        SetupMutators(true);
        SetPropertiesBasedOnLevelType(levelType);
        // Runs after SetPropertiesBasedOnLevelType, so the lap tool's lap count replaces both the
        // default and any RaceLapCount mutator.
        LapLimit = LapToolModule.Instance().Properties.LapCount;

        // Setup player's lead persona, as used by other game contexts.
        if ( !fromGame )
        {
            GameInputModule gameInputModule = GameManager.Instance().GetGameModule<GameInputModule>();
            PersonaManager personaManager = GameManager.Instance().GetGameModule<PersonaManager>();
            GameLobbyGroup gameLobbyGroup = personaManager.GameLobby;
            // The new lead persona is passed to the lobby group, which must happen before
            // SetupTeams iterates the members.
            Persona newLeadPersona = PersonaManager.Instance().NewLeadPersona(new Player.PlatformID("DEBUG"), gameInputModule.GetFirstValidInputProvider());
            gameLobbyGroup.OnNewLeadPersona(newLeadPersona);
        }

        SetupTeams();
        SetupInitialVehicleChoice(false);
        SetupVehicleSpawnPoints();
        SetupVehiclesForLoading();

        if ( fromGame )
        {
            // Setup loading to do the reset for us
            LoadNext = true;
            GameStateManager.Instance().TriggerFromGame(GameStateManager.Error.Finished);
        }
    }

    /// <summary>
    /// LobbyType is set first because both GetLevelTypeBasedOnLobbyType and
    /// SetGameModeBasedOnLevelType read it. The level type then follows the tutorial stage, Arena
    /// at or after BattleSetup and Track otherwise. SetupAi runs before SetupTeams so that the
    /// backfilled NPCs also get a team. SetupTutorialVehicleChoice fills the vehicle list itself,
    /// so SetupVehiclesForLoading is not called.
    /// </summary>
    public void LaunchTutorialRaceContext()
    {
        LobbyType = ELobbyType.Tutorial;

        TutorialProperties tutorialProperties = TutorialModule.Instance().GetProperties();
        ELevelType levelType = GetLevelTypeBasedOnLobbyType(LobbyType);

        LevelName = tutorialProperties.RaceTrack;

        SetGameModeBasedOnLevelType( levelType );
        SetupAllowedVehicles(false, false);
        SetupMutators(false);
        SetPropertiesBasedOnLevelType( levelType );
        SetupAi();
        SetupTeams();
        SetupTutorialVehicleChoice();
        SetupVehicleSpawnPoints();


        GameStateManager.Instance().TriggerToGame();
    }

    /// <summary>
    /// Battle tutorial on the tutorial's arena. It adds AI and tutorial vehicles, then either
    /// reloads from inside a game or enters the game. No teams are assigned here; TeamsEnabled is
    /// false in tutorial arenas anyway.
    /// </summary>
    public void LaunchTutorialBattleContext( bool loadFromGame )
    {
        LobbyType = ELobbyType.Tutorial;
        TutorialProperties tutorialProperties = TutorialModule.Instance().GetProperties();

        LevelName = tutorialProperties.BattleArena;
        ELevelType levelType = ELevelType.Arena;
        SetGameModeBasedOnLevelType( levelType );
        // The allowed list is emptied rather than rebuilt, because the vehicles come from the
        // tutorial stage data instead.
        ClearAllowedVehicles();
        SetupMutators(false);
        SetPropertiesBasedOnLevelType( levelType );
        SetupAi();
        SetupTutorialVehicleChoice();
        SetupVehicleSpawnPoints();

        if ( loadFromGame )
        { 
            LoadNext = true;

            // reload map etc
            GameStateManager.Instance().TriggerFromGame(GameStateManager.Error.Finished);
        }
        else
        {
            GameStateManager.Instance().TriggerToGame();
        }
    }

    /// <summary>
    /// Called by UiMainMenu when we donts play local.
    /// 
    /// </summary>
    public void LaunchLocalContext()
    {
        // Data Setup for Local Play

        SetupLocalLevel();  // random level choice for local

        // if there is not AI. Check whether we need some via single player.
        if ( !m_hasAi )
        {
            // A lobby with exactly one member switches AI on. For example, a count of 1 gives
            // true, while a count of 2 leaves m_hasAi false.
            GameLobbyGroup gameLobby = PersonaManager.Instance().GameLobby;
            m_hasAi = ( gameLobby.MemberCount == 1 );
        }

        // if there is AI, need to know the number required.
        if ( m_hasAi )
        {
            // In a Local lobby, SetupAi fills the lobby up to 4 members, provided UiMatchmaking
            // allows single player.
            SetupAi();
        }

        // Runs after AI backfill so that the NPCs are included in the round-robin team split.
        SetupTeams();

        // Must run before SetupVehiclesForLoading, which builds the vehicle list from
        // AllowedVehicles.
        SetupAllowedVehicles( GameArchetype == EGameArchetype.Battle, false );      

        // Data Setup for All Modes and LobbyTypes (including Network Based and Local)

        SetupInitialVehicleChoice(false);

        // other important setups
        SetupVehicleSpawnPoints();

        // Network and load

        // setup data that needs loading.
        SetupVehiclesForLoading();

        // go to game.
        GameStateManager.Instance().TriggerToGame();
    }

    /// <summary>
    /// called by UiPlaylistLobby when the matchmaking coordinator informs us all clear to go. Public lobby only.
    /// </summary>
    public void LaunchPlaylistAsHost( MatchmakingResult matchMakingResult, bool isPrivateLobby )
    {
        // Teams come from the matchmaking groups rather than round-robin. No AI backfill runs
        // here, so only the current lobby members are placed.
        IsPrivateLobby = isPrivateLobby;

        SetupTeamsFromMatchMaking(matchMakingResult);
        SetupInitialVehicleChoice(false);
        SetupVehicleSpawnPoints();
        SetupVehiclesForLoading();

        GameStateManager.Instance().TriggerToGame();
    }

    /// <summary>
    /// Teams and spawn points are not set here; SetupVehicleSpawnPoints would do nothing on a
    /// client anyway because it checks IsHost.
    /// </summary>
    public void LaunchPlaylistAsClient()
    {
        SetupInitialVehicleChoice(false);
        SetupVehiclesForLoading();

        GameStateManager.Instance().TriggerToGame();
    }

    /// <summary>
    /// Same sequence as a local match but without level picking. SetupAi still returns early unless
    /// single player is allowed.
    /// </summary>
    public void LaunchPlaylistAsOffline()
    {
        SetupAi();
        SetupTeams();
        SetupInitialVehicleChoice(false);
        SetupVehicleSpawnPoints();
        SetupVehiclesForLoading();
        GameStateManager.Instance().TriggerToGame();
    }
    #endregion

    /// <summary>
    /// Finds the first playlist whose Type equals the lowercased lobby type name. An Event playlist
    /// is taken at once, and its playlist type is derived from one randomly drawn game mode. Any
    /// other lobby type also needs SubType to equal the lowercased playlist type name. If nothing
    /// matches, m_currentPlaylist stays null and m_playlistType keeps the requested value.
    /// </summary>
    public void SetPlaylist( ELobbyType lobbyType, EPlaylistType playlistType )
    {
        string lobbyTypeStr = lobbyType.ToString().ToLower();
        string playlistTypeStr = playlistType.ToString().ToLower();

        // Reset first, so that a failed search leaves no playlist rather than the previous one.
        m_currentPlaylist = null;
        m_playlistType = playlistType;

        LevelLoadingContext ctx = LevelLoadingContext.Instance();

        // Playlists must already have been assigned, because the loop dereferences it through the
        // static instance.
        foreach(Playlist playlist in ctx.Playlists.Playlists)
        {
            if( playlist.Type == lobbyTypeStr )
            {
                if( lobbyType == Gameplay.ELobbyType.Event )
                {
                    m_currentPlaylist = playlist;
                    // Random.Range with ints excludes the upper bound, so with 3 modes the index
                    // is 0, 1 or 2. GameModes must be non-empty, because Range(0,0) yields 0 and
                    // indexing an empty list throws.
                    var gameMode = Gameplay.GameMode.GetGameMode( playlist.GameModes[UnityEngine.Random.Range( 0, playlist.GameModes.Count )] );
                    switch ( gameMode )
                    {
                        case EGameMode.Elimination:
                            m_playlistType = EPlaylistType.Elimination;
                            break;
                        case EGameMode.Race:
                            m_playlistType = EPlaylistType.Race;
                            break;
                        // Every mode other than Elimination and Race, including the team modes,
                        // maps to the Battle playlist type.
                        default:
                            m_playlistType = EPlaylistType.Battle;
                            break;
                    }
                    break;
                }
                else if( playlist.SubType == playlistTypeStr )
                {
                    m_currentPlaylist = playlist;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// For Tutorial, the current stage is compared as an int with BattleSetup, so every stage
    /// numbered at or after BattleSetup yields Arena and earlier stages yield Track. Every other
    /// lobby type uses the loaded level's own type, or Debug when no LevelProperties are available.
    /// </summary>
    public ELevelType GetLevelTypeBasedOnLobbyType( ELobbyType lobbyType )
    {
        ELevelType levelType = ELevelType.Debug;

        switch ( lobbyType )
        {
            case ELobbyType.Tutorial:

                if ( (int)TutorialModule.Instance().GetCurrentTutorialStageId() >= (int)TutorialModule.ETutorialStage.BattleSetup )
                {
                    levelType = ELevelType.Arena;
                }
                else
                {
                    levelType = ELevelType.Track;
                }
                break;

            default:

                LevelProperties levelProperties = Engine.LevelManager.Instance().GetCurrentLevelProperties() as LevelProperties;

                if ( levelProperties != null )
                {
                    levelType = levelProperties.LevelType;
                }

                break;
        }

        return levelType;
    }

    /// <summary>
    /// Level types other than Arena, Track and Debug leave both GameMode and TeamsEnabled
    /// unchanged.
    /// </summary>
    public void SetGameModeBasedOnLevelType( ELevelType levelType )
    {
        switch ( levelType )
        {
            case ELevelType.Arena:
                // Teams are disabled in the tutorial arena and enabled in every other arena, such
                // as Elimination.
                TeamsEnabled = LobbyType != ELobbyType.Tutorial;
                GameMode = ( LobbyType == ELobbyType.Tutorial ) ? EGameMode.TutorialBattle : EGameMode.Elimination;
                break;

            case ELevelType.Track:
                TeamsEnabled = false;
                GameMode = ( LobbyType == ELobbyType.Tutorial ) ? EGameMode.TutorialRace : EGameMode.Race;
                break;

            case ELevelType.Debug:
                TeamsEnabled = false;
                GameMode = EGameMode.Debug;
                break;
        }
    }

    /// <summary>
    /// Used for contexts without a playlist setup or when we have a global boot config
    /// </summary>
    public void SetGameModeBasedOnLevelLayers()
    { 
        // check for layers overriding.
        LevelManager levelManager = LevelManager.Instance();
        // Layers are scanned in enum order, skipping MainArt and MainDesign. The first enabled layer
        // decides the mode, and later layers are ignored.
        int layerTypeCount = (int)(LevelLayer)EnumUtils.Count<LevelLayer>();

        // The loop assumes the LevelLayer values run contiguously from 0 to the count minus 1. An
        // enabled layer with no case below still ends the scan, leaving the mode unchanged.
        for ( int layerTypeIndex = 0; layerTypeIndex < layerTypeCount; ++layerTypeIndex )
        {
            LevelLayer layerType = ( LevelLayer ) layerTypeIndex;
            if ( layerType != LevelLayer.MainArt && layerType != LevelLayer.MainDesign && levelManager.IsLayerEnabled(layerType) )
            {
                // we're using a layer based mode - pick the right one.
                switch ( layerType )
                {
                    case LevelLayer.BombDelivery:
                        TeamsEnabled = true;
                        GameMode = EGameMode.BombDelivery;
                        break;
                    case LevelLayer.Bounty:
                        TeamsEnabled = true;
                        GameMode = EGameMode.Bounty;
                        break;
                    case LevelLayer.CaptureTheFlag:
                        TeamsEnabled = true;
                        GameMode = EGameMode.CaptureTheFlag;
                        break;
                    case LevelLayer.TeamDeathmatch:
                        TeamsEnabled = true;
                        GameMode = EGameMode.TeamDeathmatch;
                        break;
                    case LevelLayer.Territories:
                        TeamsEnabled = true;
                        GameMode = EGameMode.Territory;
                        break;
                    case LevelLayer.Elimination:
                        TeamsEnabled = false;
                        GameMode = EGameMode.Elimination;
                        break;
                    case LevelLayer.Race:
                        TeamsEnabled = false;
                        GameMode = EGameMode.Race;
                        break;
                    case LevelLayer.LocalDeathmatch:
                        TeamsEnabled = false;
                        GameMode = EGameMode.LocalDeathmatch;
                        break;
                    default:
                        break;
                }

                // Exits after the first enabled non-main layer, whether or not its case changed
                // the mode.
                break;
            }
        }
    }

    /// <summary>
    /// Sets the base limits for the archetype first, then lets the current GameMode's mutators
    /// replace them. A mutator value of 0 means no override, and the float is truncated to int, so
    /// 2.7 becomes 2. For example, in Race with DefaultLapCount 3 and a RaceLapCount mutator of 5,
    /// LapLimit ends at 5; with the mutator at 0 it stays 3.
    /// </summary>
    public void SetProperties( EGameArchetype archetype )
    {
        // Fetched once for the current mode and cast below to the archetype's type. A mismatched
        // type gives null, and that branch then leaves the limits untouched.
        GameModeProperties properties = GameModeSpecificProperties.GetCurrentGameModeProperties();

        switch ( archetype )
        {
            case EGameArchetype.Racing:

                // In tutorials only LapLimit is taken from the RaceRestart stage; TimeLimit keeps
                // whatever value it had.
                if ( LobbyType == ELobbyType.Tutorial )
                {
                    TutorialProperties tutorialProperties = TutorialModule.Instance().GetProperties();
                    TutorialStagePropertiesRaceRestart raceRestart = tutorialProperties == null ? null : tutorialProperties.GetStageProperties( TutorialModule.ETutorialStage.RaceRestart ) as TutorialStagePropertiesRaceRestart;
                    if ( raceRestart != null )
                    {
                        LapLimit = raceRestart.LapLimit;
                    }
                }
                else
                {
                    GameModeRaceProperties raceProperties = properties as GameModeRaceProperties;
                    if ( raceProperties != null )
                    {
                        LapLimit = raceProperties.DefaultLapCount;
                        TimeLimit = raceProperties.DefaultTimeLimit;
                    }
                }
                break;

            case EGameArchetype.Battle:
                BattleModeProperties battleProperties = properties as BattleModeProperties;
                if ( battleProperties != null )
                {
                    TimeLimit = battleProperties.TimeLimit;
                    PointsLimit = battleProperties.TargetScore;
                }
                break;


            // The Debug archetype, and any archetype without a case, gets the fixed values of 50
            // points and 3 laps. TimeLimit is not touched.
            default:
                PointsLimit = 50;
                LapLimit = 3;
                break;
        }

        // Run mutators last (as any section can overrule others).
        switch ( GameMode )
        {
            case EGameMode.BombDelivery:
                // GetMutator returns a float, so the cast truncates toward zero.
                int bombPointsLimit = (int)GetMutator( MutatorType.BombPointsLimit );
                if ( bombPointsLimit != 0 )
                {
                    PointsLimit = bombPointsLimit;
                }
                int bombTimeLimit = (int)GetMutator( MutatorType.BombTimeLimit );
                if ( bombTimeLimit != 0 )
                {
                    TimeLimit = bombTimeLimit;
                }
                break;

            case EGameMode.CaptureTheFlag:
                int flagPointsLimit = (int)GetMutator( MutatorType.FlagPointsLimit );
                if ( flagPointsLimit != 0 )
                {
                    PointsLimit = flagPointsLimit;
                }
                int flagTimeLimit = (int)GetMutator( MutatorType.FlagTimeLimit );
                if ( flagTimeLimit != 0 )
                {
                    TimeLimit = flagTimeLimit;
                }
                break;

            case EGameMode.Race:
                int raceLapCount = (int)GetMutator( MutatorType.RaceLapCount );
                if ( raceLapCount != 0 )
                {
                    LapLimit = raceLapCount;
                }
                break;

            case EGameMode.Territory:
                int territoryPointsLimit = (int)GetMutator( MutatorType.TerritoryPointsLimit );
                if ( territoryPointsLimit != 0 )
                {
                    PointsLimit = territoryPointsLimit;
                }
                int territoryTimeLimit = (int)GetMutator( MutatorType.TerritoryTimeLimit );
                if ( territoryTimeLimit != 0 )
                {
                    TimeLimit = territoryTimeLimit;
                }
                break;
        }
    }

    /// <summary>
    /// Track maps to Racing and Arena to Battle; every other level type falls to the Debug
    /// archetype and its fixed limits.
    /// </summary>
    public void SetPropertiesBasedOnLevelType( ELevelType levelType )
    {
        switch ( levelType )
        {
            case ELevelType.Track:
                SetProperties( EGameArchetype.Racing );
                break;

            case ELevelType.Arena:
                SetProperties( EGameArchetype.Battle );
                break;

            default:
                SetProperties( EGameArchetype.Debug );
                break;
        }
    }

    /// <summary>
    /// Requires m_currentPlaylist to be set. An Event playlist uses the playlist type chosen by
    /// SetPlaylist: Elimination and Race map directly, and anything else picks a random
    /// Battle-archetype mode from the playlist. Other playlists pick any listed mode at random.
    /// </summary>
    public void SetGameModeAndLevelBasedOnPlaylist()
    {
        if( m_currentPlaylist.Type == ELobbyType.Event.ToString().ToLower() )
        {
            switch(m_playlistType)
            {
                case EPlaylistType.Elimination:
                    GameMode = EGameMode.Elimination;
                    break;
                case EPlaylistType.Race:
                    GameMode = EGameMode.Race;
                    break;
                default:
                    // At least one listed mode must have the Battle archetype, or the random pick
                    // below indexes an empty list and throws.
                    List<EGameMode> gameModes = new List<EGameMode>();
                    for( int i = 0; i < m_currentPlaylist.GameModes.Count; i++ )
                    {
                        EGameMode gameMode = Gameplay.GameMode.GetGameMode( m_currentPlaylist.GameModes[i] );
                        if( Gameplay.GameMode.GetGameArchetype( gameMode ) == EGameArchetype.Battle )
                        {
                            gameModes.Add( gameMode );
                        }
                    }
                    GameMode = gameModes[ UnityEngine.Random.Range( 0, gameModes.Count ) ];
                    break;
            }
        }
        else
        {
            GameMode = Gameplay.GameMode.GetGameMode( m_currentPlaylist.GameModes[ UnityEngine.Random.Range( 0, m_currentPlaylist.GameModes.Count ) ] );
        }

        // From here on, everything depends on the chosen mode's archetype. SetupMutators runs
        // before SetProperties so that the mutator overrides in SetProperties see the playlist's
        // values.
        EGameArchetype archetype = Gameplay.GameMode.GetGameArchetype( GameMode );

        // setup levels.
        LevelManager levelManager = LevelManager.Instance();
        m_levelList.Clear();
        // At least one playlist level must resolve to LevelProperties of the required type, or
        // picking LevelName from the empty list throws.
        int levelCount = m_currentPlaylist.Levels.Count;
        // Battle needs an Arena, and every other archetype needs a Track.
        ELevelType levelTypeRequired = archetype == EGameArchetype.Battle ? ELevelType.Arena : ELevelType.Track;

        for ( int levelIndex = 0; levelIndex < levelCount; ++levelIndex )
        {
            LevelPropertiesBase properties = levelManager.GetPropertiesByLevelName(m_currentPlaylist.Levels[levelIndex]);
            // Level names that are unknown to the LevelManager, or whose properties are not
            // LevelProperties, are skipped.
            if ( properties != null && properties is LevelProperties )
            {
                LevelProperties levelProperties = properties as LevelProperties;
                if ( levelProperties != null && levelProperties.LevelType == levelTypeRequired )
                {
                    m_levelList.Add(m_currentPlaylist.Levels[levelIndex]);
                }
            }
        }

        // Pick level to use for this game.
        LevelName = m_levelList[ UnityEngine.Random.Range( 0, m_levelList.Count ) ];

        // setup vehicles, including AI and player progression data.
        SetupAllowedVehicles(false, true);

        // setup mutators...
        SetupMutators(false);

        // setup team ai choice again
        TeamsEnabled = archetype == EGameArchetype.Battle;

        // setup game mode data
        SetProperties( archetype );

        // setup matchmaking key for race, if returned by matchmaking.
        MatchmakingKey = Matchmaking.LastReceivedRaceKey;
    }

    /// <summary>
    /// Reads from DAOLevelLoading. SetProperties treats a result of 0 as no override.
    /// </summary>
    public float GetMutator( Gameplay.Mutator.MutatorType mutatorType )
    {
        Gameplay.DAOLevelLoading dao = DataManager.GetDAO<Gameplay.DAOLevelLoading>();
        return dao.GetMutator( mutatorType );
    }

    /// <summary>
    /// Stores a flag as a float: true becomes 1.0 and false becomes 0.0.
    /// </summary>
    public void AddMutator(Gameplay.Mutator.MutatorType mutatorType, bool value)
    {
        Gameplay.DAOLevelLoading dao = DataManager.GetDAO<Gameplay.DAOLevelLoading>();
        dao.AddMutator( mutatorType, value ? 1.0f : 0.0f );
    }

    public void AddMutator(Gameplay.Mutator.MutatorType mutatorType, float value)
    {
        Gameplay.DAOLevelLoading dao = DataManager.GetDAO<Gameplay.DAOLevelLoading>();
        dao.AddMutator( mutatorType, value );
    }

    public void ClearMutators()
    {
        Gameplay.DAOLevelLoading dao = DataManager.GetDAO<Gameplay.DAOLevelLoading>();
        dao.ClearMutators();
    }

    /// <summary>
    /// Rebuilds the mutator set from scratch. Playlist mutators go in first, and boot config
    /// entries are added after them, so a boot config entry for the same type is applied last. A
    /// playlist mutator is skipped silently when its name does not parse as a MutatorType, since
    /// the exception is swallowed, or when it has no Parameter1.
    /// </summary>
    public void SetupMutators(bool useBootConfig)
    {
        ClearMutators();

        // Assign from lobby on this machine
        if (m_currentPlaylist != null)
        {
            int mutatorCount = m_currentPlaylist.Mutators.Count;
            for (int mutatorIndex = 0; mutatorIndex < mutatorCount; ++mutatorIndex)
            {
                PlaylistMutator mutator = m_currentPlaylist.Mutators[mutatorIndex];
                try
                {
                    // Enum.Parse is case-sensitive here and also accepts a numeric string as the
                    // underlying value.
                    MutatorType type = (MutatorType)Enum.Parse(typeof(MutatorType), mutator.Name);

                    if (mutator.Parameter1.HasValue)
                    {
                        AddMutator(type, mutator.Parameter1.Value);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        // Then apply from boot config (to override previous settings)
        if (useBootConfig)
        {
            // Only used when requested; the preloaded and lap tool contexts pass true.
            MutatorArray mutators = BootConfig.Instance.MutatorArray;
            int mutatorCount = mutators.Length;
            for (int i = 0; i < mutatorCount; ++i)
            {
                MutatorEntry entry = mutators[i];
                AddMutator(entry.m_type, entry.m_value);
            }
        }
    }
    /// <summary>
    /// Empties the DAO's allowed vehicle list in place.
    /// </summary>
    public void ClearAllowedVehicles()
    {
        AllowedVehicles.Clear();
    }

    /// <summary>
    /// Fills AllowedVehicles either from the playlist's vehicle names or from every vehicle the
    /// loader knows. In both cases a vehicle is kept only if it is AvailableInMaster and not
    /// AvailableInDLC, and the stored value is the properties asset's name. usePlaylist requires
    /// m_currentPlaylist to be set, and a name listed twice in the playlist is added twice.
    /// forBattleSkirmish is not read in this body.
    /// </summary>
    public void SetupAllowedVehicles(bool forBattleSkirmish, bool usePlaylist )
    {
        ClearAllowedVehicles();

        VehicleLoaderModule vehicleLoader = VehicleLoaderModule.Instance();

        // using playlist
        if (usePlaylist)
        {
            List<string> vehicles = m_currentPlaylist.Vehicles;
            int vehicleCount = vehicles.Count;
            for (int vehicleIndex = 0; vehicleIndex < vehicleCount; ++vehicleIndex)
            {
                VehicleProperties vehicleProperties = vehicleLoader.GetVehicleProperties(vehicles[vehicleIndex]);
                if (vehicleProperties != null && vehicleProperties.AvailableInMaster && !vehicleProperties.AvailableInDLC)
                {
                    AllowedVehicles.Add(vehicleProperties.name);
                }
            }
        }
        else
        {
            int vehicleCount = vehicleLoader.GetVehicleCount();
            for (int vehicleIndex = 0; vehicleIndex < vehicleCount; ++vehicleIndex)
            {
                VehicleProperties vehicleProperties = vehicleLoader.GetVehicleProperties(vehicleIndex);
                if (vehicleProperties != null && vehicleProperties.AvailableInMaster && !vehicleProperties.AvailableInDLC)
                {
                    AllowedVehicles.Add(vehicleProperties.name);
                }
            }
        }
    }

	/// <summary>
	/// Picks a random level for local play, but only when m_levelIsRandom is set. Candidates must
	/// match the level type compatible with the current GameMode and be both AvailableInMaster and
	/// AvailableInUi. At least one level must qualify, or the pick indexes an empty list and
	/// throws.
	/// </summary>
	public void SetupLocalLevel()
    {
        if( !m_levelIsRandom )
        {
            return;
        }

        // setup levels
        m_levelList.Clear();
        LevelManager levelManager = LevelManager.Instance();

        int levelCount = levelManager.GetLevelCount();
        // Reads GameMode through the static instance, which is normally this same context.
        ELevelType levelTypeRequired = Gameplay.GameMode.GetCompatibleLevelType(Instance().GameMode);

        // Pick using visibility/selectability and compatibility
        for (int levelIndex = 0; levelIndex < levelCount; ++levelIndex)
        {
            bool requirementsMet = false;
            LevelPropertiesBase properties = levelManager.GetLevelPropertiesAt(levelIndex);

            if ( properties != null && properties is LevelProperties)
            {
                LevelProperties levelProperties = properties as LevelProperties;
                if (levelProperties != null && levelProperties.LevelType == levelTypeRequired && levelProperties.AvailableInMaster && levelProperties.AvailableInUi)
                {
                    requirementsMet = true;
                }
            }

            if (requirementsMet)
            {
                // Stores the name of the level asset at that index, rather than a name taken from
                // its properties.
                string levelName = levelManager.GetLevelAt(levelIndex).name;
                m_levelList.Add(levelName);
            }
        }


        // pick a random level of the type compatible with the game mode
        LevelName = m_levelList[ UnityEngine.Random.Range( 0, m_levelList.Count ) ];
	}

    /// <summary>
    /// Creates one persona per entry in the boot config's VehiclesToLoad list; the vehicle names
    /// themselves are not read here. Entry 0 becomes the local lead. In LocalDeathmatch the other
    /// entries become local personae with a "DEBUG" platform id, and otherwise they become NPCs.
    /// Each gets its position as its LobbyIndex, so three entries in LocalDeathmatch give the lead
    /// plus local personae at indexes 1 and 2. An empty list creates just the lead.
    /// </summary>
    void SetupPreloadedPersonae()
    {
        // Setup personae - we set the SpawnIndex later.
        GameInputModule gameInputModule = GameManager.Instance().GetGameModule<GameInputModule>();
        PersonaManager personaManager = GameManager.Instance().GetGameModule<PersonaManager>();
        StringArray vehiclesToLoad = BootConfig.Instance.VehiclesToLoad;
        int vehicleCount = vehiclesToLoad.Length;
		Player.PlatformID localPlatformId = PersonaManager.ConstructLocalLeadPlatformId();

        if ( vehicleCount == 0 )
        {
            personaManager.NewLeadPersona( localPlatformId, gameInputModule.GetFirstValidInputProvider() );
        }
        else
        {
            GameLobbyGroup gameLobby = personaManager.GameLobby;

            for ( int vehicleIndex = 0; vehicleIndex < vehicleCount; ++vehicleIndex )
            {
                Persona newPersona = null;

                if ( vehicleIndex == 0 )
                {
                    personaManager.NewLeadPersona( localPlatformId, gameInputModule.GetFirstValidInputProvider() );
                }
				// local deathamtch things
				else if ( GameMode == EGameMode.LocalDeathmatch )
				{
					newPersona = personaManager.NewLocalPersona( new Player.PlatformID("DEBUG"), null, -1 );
					gameLobby.AddLobbyMember(newPersona, false);
					// The byte cast limits lobby indexes to 0 through 255.
					newPersona.GetDAO<DAOLobby>().LobbyIndex = (byte)vehicleIndex;                   
				}
				else
                {
                    newPersona = gameLobby.AddNPC( vehicleIndex );
                    newPersona.GetDAO<DAOLobby>().LobbyIndex = (byte)vehicleIndex;
                }
            }
        }

        // We don't want to be setting up other notifications, so instead of normal forward routes, do this.
        // there's a lot that could be refactored here to  not require this special case. as well as loading etc
        personaManager.GameLobby.ActivateLobby( null, 0, false); 
    }

    /// <summary>
    /// Only local members are affected. Each selection goes back to Hovered on its current
    /// UnsafeIndex with ForgetValidated, and is then signalled for network sync; remote members
    /// keep their selection.
    /// </summary>
    public void InvalidateVehicleChoice()
    {
        PersonaManager personaManager = PersonaManager.Instance();
        GameLobbyGroup gameLobbyGroup = personaManager.GameLobby;
		int memberCount = gameLobbyGroup.MemberCount;
		for ( int memberIndex = 0; memberIndex < memberCount; ++memberIndex )
		{
			Persona persona = gameLobbyGroup.GetMemberByArrayIndex(memberIndex);
            if (persona.IsLocal)
            {
                DAOLobby daoLobby = persona.GetDAO<DAOLobby>();
                VehicleSelectionDescription vehicleSelectionDescription = daoLobby.VehicleSelection;
                vehicleSelectionDescription.Set( VehicleSelectionDescription.VehicleSelectionState.Hovered, vehicleSelectionDescription.UnsafeIndex, VehicleSelectionDescription.ValidationMethod.ForgetValidated, -1 );
                persona.TriggerSignalSync(Engine.DataAccessSystem.DataAccessPropertyFlags.NetworkSignal_VehicleSelection, false); 
            }
        }
    }

    /// <summary>
    /// Lets each local member, NPCs included, pick a valid vehicle in the Hovered state for its
    /// TeamChoice, then signals the change for sync. TeamChoice must already be set, so SetupTeams
    /// runs first in every launch. useBootConfig is not read in this body.
    /// </summary>
    public void SetupInitialVehicleChoice( bool useBootConfig )
    {
        // Randomly set up from allowed vehicles - either via match making, tutorialstage or gamemode.
        PersonaManager personaManager = PersonaManager.Instance();
        GameLobbyGroup gameLobbyGroup = personaManager.GameLobby;
		int memberCount = gameLobbyGroup.MemberCount;
		for ( int memberIndex = 0; memberIndex < memberCount; ++memberIndex )
		{
			Persona persona = gameLobbyGroup.GetMemberByArrayIndex(memberIndex);
            if( persona.IsLocal )
            {
                DAOLobby daoLobby = persona.GetDAO<DAOLobby>();
                VehicleSelectionDescription vehicleSelectionDescription = daoLobby.VehicleSelection;
                // NPCs are validated as AI only in a Local lobby with the Battle archetype; for
                // example, an NPC in a local race validates like a player.
                bool validateAsAi = persona.IsNPC && LobbyType == ELobbyType.Local && GameArchetype == EGameArchetype.Battle;
                vehicleSelectionDescription.PickValidVehicle( VehicleSelectionDescription.VehicleSelectionState.Hovered, daoLobby.TeamChoice, validateAsAi );
                persona.TriggerSignalSync(Engine.DataAccessSystem.DataAccessPropertyFlags.NetworkSignal_VehicleSelection, false); 
            }
        }
    }

    /// <summary>
    /// Takes the player and AI vehicles from the tutorial stage data: RaceSetup uses its own stage,
    /// and both HaveFun and BattleSetup use the BattleSetup stage. Other stages leave both null,
    /// and the loop below then dereferences null. The number of non-lead members must not exceed
    /// the number of AI choices.
    /// </summary>
    public void SetupTutorialVehicleChoice()
    {
        VehicleChoice playerVehicleChoice = null;
        VehicleChoiceArray aiVehicleChoices = null;
        TutorialModule.ETutorialStage currentStage = TutorialModule.Instance().GetCurrentTutorialStageId();
        TutorialProperties properties = TutorialModule.Instance().GetProperties();
        switch ( currentStage )
        {
            case TutorialModule.ETutorialStage.RaceSetup:
                TutorialStagePropertiesRaceSetup raceproperties = properties.GetStageProperties( TutorialModule.ETutorialStage.RaceSetup ) as TutorialStagePropertiesRaceSetup;
                if ( raceproperties != null )
                {
                    playerVehicleChoice = raceproperties.PlayerVehicleChoice;
                    aiVehicleChoices = raceproperties.AiVehicleChoices;
                }

                break;
            case TutorialModule.ETutorialStage.HaveFun:
            case TutorialModule.ETutorialStage.BattleSetup:
                TutorialStagePropertiesBattleSetup battleProperties = properties.GetStageProperties( TutorialModule.ETutorialStage.BattleSetup ) as TutorialStagePropertiesBattleSetup;
                if ( battleProperties != null )
                {
                    playerVehicleChoice = battleProperties.PlayerVehicleChoice;
                    aiVehicleChoices = battleProperties.AiVehicleChoices;
                }
                break;
            default:
                break;
        }

        // each por should match to a lobby member

        int aiIndex = 0;

        PersonaManager personaManager = PersonaManager.Instance();
        GameLobbyGroup gameLobbyGroup = personaManager.GameLobby;
		int memberCount = gameLobbyGroup.MemberCount;
		for ( int memberIndex = 0; memberIndex < memberCount; ++memberIndex )
		{
			Persona persona = gameLobbyGroup.GetMemberByArrayIndex(memberIndex);

            VehicleChoice vehicleChoice = playerVehicleChoice;
            if( persona.IsLocalLead == false )
            {
                // Non-lead members consume AI choices in member order. With members lead, NPC,
                // NPC, they receive the player choice, then AI choice 0, then AI choice 1.
                vehicleChoice = aiVehicleChoices[aiIndex++];
            }

            int vehicleIndex = 0; 
            VehicleLoaderModule.Instance().GetVehicleIndex( vehicleChoice.VehicleName, out vehicleIndex );
            DAOLobby daoLobby = persona.GetDAO<DAOLobby>();
            VehicleSelectionDescription vehicleSelectionDescription = daoLobby.VehicleSelection;
            // OverrideValidated marks the choice as validated directly, skipping the Hovered step
            // used for other lobbies.
            vehicleSelectionDescription.Set( VehicleSelectionDescription.VehicleSelectionState.Validated, vehicleIndex, VehicleSelectionDescription.ValidationMethod.OverrideValidated);
            
            // NOTE: no need to synchronise the data - will be handled in the lobbygroup s_activateLobby - via forwarded call
		}

        // Rebuilt with the player choice at index 0, followed by every AI choice in stage order,
        // whether or not each one was assigned to a member.
        m_playerVehicles.Clear();

        m_playerVehicles.Add(playerVehicleChoice);

        // Put the rest accross.
        int aiVehicleCount = aiVehicleChoices.Length;
        for(int i = 0; i < aiVehicleCount; ++i)
        {
            m_playerVehicles.Add(aiVehicleChoices[i]);
        }
    }

    /// <summary>
    /// Works out a target member count and backfills NPCs up to it, but only when UiMatchmaking
    /// allows single player. A Local lobby targets 4. Race and the team modes target 12,
    /// Elimination targets 6, and the tutorial modes target their stage's AI choice count plus 1.
    /// Any other mode leaves the target at 0, so no NPC is added.
    /// </summary>
    public void SetupAi()
    {
        // How many "player targetted" AI's do we need
        if (!UiMatchmaking.Instance().GetAllowSinglePlayer())
            return;
           
        int totalNumPlayersRequired = 0;

        if (LobbyType == ELobbyType.Local)
        {
            totalNumPlayersRequired = 4;
        }
        else
        {
            switch ( GameMode )
            {
                // to backfill the race we need to know how many slots are "allowed" - not just how many "human" players.
                case EGameMode.Race:
                case EGameMode.TeamDeathmatch:
                case EGameMode.KingOfTheHill:
                case EGameMode.CaptureTheFlag:
                case EGameMode.Bounty:
                case EGameMode.BombDelivery:
                case EGameMode.Territory:
                    totalNumPlayersRequired = 12;
                    break;

                case EGameMode.TutorialBattle:
                    TutorialModule.ETutorialStage currentStageBattle = TutorialModule.ETutorialStage.BattleSetup;
                    TutorialProperties properties = TutorialModule.Instance().GetProperties();
                    TutorialStagePropertiesBattleSetup battleStageProperties = properties.GetStageProperties(currentStageBattle) as TutorialStagePropertiesBattleSetup;
                    if (battleStageProperties != null)
                    {
                        totalNumPlayersRequired = battleStageProperties.AiVehicleChoices.Length + 1;
                    }
                    break;

                case EGameMode.TutorialRace:
                    TutorialModule.ETutorialStage currentStageRace = TutorialModule.ETutorialStage.RaceSetup;
                    TutorialProperties raceProperties = TutorialModule.Instance().GetProperties();
                    TutorialStagePropertiesRaceSetup raceStageProperties = raceProperties.GetStageProperties(currentStageRace) as TutorialStagePropertiesRaceSetup;
                    if (raceStageProperties != null)
                    {
                        totalNumPlayersRequired = raceStageProperties.AiVehicleChoices.Length + 1;
                    }
                    break;

                case EGameMode.Elimination:
                    totalNumPlayersRequired = 6;
                    break;

            }
        }

        BackFillWithAIForTotalNumPlayers(totalNumPlayersRequired);
    }

    /// <summary>
    /// numNPC is the target minus the current member count, and a result of zero or less adds
    /// nobody. For example, a target of 12 with 3 members adds 9 NPCs; outside Local lobbies they
    /// take lobby indexes 3 to 11. A Local lobby asks the group for its next free index instead.
    /// </summary>
    public void BackFillWithAIForTotalNumPlayers(int totalNumPlayersRequired)
    {
        PersonaManager personaManager = GameManager.Instance().GetGameModule<PersonaManager>();
        GameLobbyGroup gameLobby = personaManager.GameLobby;
		int numValidPersonas = gameLobby.MemberCount;
        int numNPC = totalNumPlayersRequired - numValidPersonas;

        for (int vehicleIndex = 0; vehicleIndex < numNPC; ++vehicleIndex)
        {
            int newLobbyIndex = (LobbyType == ELobbyType.Local ? gameLobby.GetNextAvailableLobbyIndex() : numValidPersonas + vehicleIndex);
            Persona newPersona = gameLobby.AddNPC(newLobbyIndex);
            newPersona.GetDAO<DAOLobby>().LobbyIndex = (byte)newLobbyIndex;
        }
    }

    /// <summary>
    /// Assigns teams round-robin by member array index: with N teams, member i gets team i mod N.
    /// With N of 2 and five members, that gives 0, 1, 0, 1, 0. With teams disabled, N is 1 and
    /// everyone gets team 0.
    /// </summary>
    public void SetupTeams()
    {
        int numTeams = TeamsEnabled ? TeamManager.GetNumTeams() : 1;

        // Setup teams - either via match making, tutorialstage or gamemode.
        PersonaManager personaManager = PersonaManager.Instance();
        GameLobbyGroup gameLobbyGroup = personaManager.GameLobby;
		int memberCount = gameLobbyGroup.MemberCount;
		for ( int memberIndex = 0; memberIndex < memberCount; ++memberIndex )
		{
			Persona persona = gameLobbyGroup.GetMemberByArrayIndex(memberIndex);
			DAOLobby daoLobby = persona.GetDAO<DAOLobby>();
            int teamIndex = ( memberIndex % numTeams );
            daoLobby.TeamChoice = ( TeamManager.TeamID ) teamIndex;
		}
    }

    /// <summary>
    /// With teams enabled, three passes fill two team counters. First, each human whose
    /// FELobbyGroupID string equals a group's GroupLobbyId gets that group's Team minus 1, floored
    /// at 0, so Team 1 gives 0, Team 2 gives 1 and Team 0 gives 0; humans not matched are set
    /// aside. Second, each set-aside human joins the smaller team. Third, each NPC does the same.
    /// Because the counters are sized 2, matchmaking Team values above 2 index out of range.
    /// </summary>
    public void SetupTeamsFromMatchMaking( MatchmakingResult matchMakingResult )
    {
        // Setup teams - either via match making, tutorialstage or gamemode.
        if( TeamsEnabled )
        { 
            int[] numPersonaeAssignedToTeam = new int[2];

            PersonaManager personaManager = PersonaManager.Instance();
            GameLobbyGroup gameLobbyGroup = personaManager.GameLobby;

		    m_teamlessPersonae.Clear();

            int memberCount = gameLobbyGroup.MemberCount;
            for( int memberIndex = 0; memberIndex < memberCount; ++memberIndex )
            {
				Persona persona = gameLobbyGroup.GetMemberByArrayIndex(memberIndex);
			DAOLobby daoLobby = persona.GetDAO<DAOLobby>();

			string grouid = daoLobby.FELobbyGroupID.ToString();
                 
                int assignedToTeam = 0;

                if(persona.IsNPC == false)
                {
                    bool requirementsMet = false;
                    int groupCount = matchMakingResult.Groups.Count;
                    for(int groupIndex = 0; groupIndex < groupCount; ++groupIndex)
                    {
                        if (grouid == matchMakingResult.Groups[groupIndex].GroupLobbyId)
                        {
                            assignedToTeam = Mathf.Max(matchMakingResult.Groups[groupIndex].Team - 1, 0);
                            requirementsMet = true;
                            break;
                        }
                    }

                    if(requirementsMet)
                    {
                        daoLobby.TeamChoice = (TeamManager.TeamID)assignedToTeam;
                        numPersonaeAssignedToTeam[assignedToTeam]++;
                    }
                    else
                    {                  
                        m_teamlessPersonae.Add(persona);
                    }
                }
            }

            int teamlessCount = m_teamlessPersonae.Count;
            for( int teamlessIndex = 0; teamlessIndex < teamlessCount; teamlessIndex++)
            {
                int assignedToTeam = 0;
                Persona persona = m_teamlessPersonae[teamlessIndex];
                DAOLobby daoLobby = persona.GetDAO<DAOLobby>();

                assignedToTeam = 0;
                // Ties go to team 0. With counts of 3 and 1, the next member gets team 1; with 2
                // and 2, it gets team 0.
                if ( numPersonaeAssignedToTeam[1] < numPersonaeAssignedToTeam[0] )
                {
                    assignedToTeam = 1;
                }
                daoLobby.TeamChoice = (TeamManager.TeamID)assignedToTeam;
                numPersonaeAssignedToTeam[assignedToTeam]++;
            }

            m_teamlessPersonae.Clear();

            // The target team is recomputed before each member, so NPCs alternate toward balance
            // as the counts change.
            for ( int memberIndex = 0; memberIndex < memberCount; ++memberIndex )
            {
				Persona persona = gameLobbyGroup.GetMemberByArrayIndex(memberIndex);
			DAOLobby daoLobby = persona.GetDAO<DAOLobby>();
                
                int assignedToTeam = 0;
                if ( numPersonaeAssignedToTeam[1] < numPersonaeAssignedToTeam[0] )
                {
                    assignedToTeam = 1;
                }

                if (persona.IsNPC)
                {
                    daoLobby.TeamChoice = (TeamManager.TeamID)assignedToTeam;
                    numPersonaeAssignedToTeam[assignedToTeam]++;
                }
            }
        }
        else
        { 
            PersonaManager personaManager = PersonaManager.Instance();
            GameLobbyGroup gameLobbyGroup = personaManager.GameLobby;
			int memberCount = gameLobbyGroup.MemberCount;
            for ( int memberIndex = 0; memberIndex < memberCount; ++memberIndex )
            {
				Persona persona = gameLobbyGroup.GetMemberByArrayIndex(memberIndex);
			DAOLobby daoLobby = persona.GetDAO<DAOLobby>();
				daoLobby.TeamChoice = TeamManager.TeamID.TeamA;
            }
        }
    }

    /// <summary>
    /// Only the host assigns spawn points. Each member gets the next spawn index within its own
    /// team, so teams A, B, A give 0, 0, 1. The two counters require TeamChoice to be 0 or 1. In
    /// Elimination these indexes are then replaced by a random permutation of 0 to memberCount
    /// minus 1, so every member gets a distinct index across teams.
    /// </summary>
    public void SetupVehicleSpawnPoints()
    {
        if ( IsHost )
        {
            int[] assignedIndexes = null;
            int[] validSpawnsGiven = new int[ 2 ];

            PersonaManager personaManager = PersonaManager.Instance();
            GameLobbyGroup gameLobbyGroup = personaManager.GameLobby;
            int memberCount = gameLobbyGroup.MemberCount;
            for ( int memberIndex = 0; memberIndex < memberCount; ++memberIndex )
            {
                Persona persona = gameLobbyGroup.GetMemberByArrayIndex( memberIndex );
                DAOLobby daoLobby = persona.GetDAO<DAOLobby>();
                daoLobby.SpawnIndex = (byte)validSpawnsGiven[ ( int ) daoLobby.TeamChoice ]++;
            }

            // overriding spawn index for current game modes
            bool shuffleSpawns = GameMode == EGameMode.Elimination;
            if ( shuffleSpawns )
            {
                assignedIndexes = new int[ memberCount ];
                for ( int assignIndex = 0; assignIndex < memberCount; ++assignIndex )
                {
                    assignedIndexes[ assignIndex ] = assignIndex;
                }

                GenericUtils.Shuffle( assignedIndexes );

                for ( int memberIndex = 0; memberIndex < memberCount; ++memberIndex )
                {
                    Persona persona = gameLobbyGroup.GetMemberByArrayIndex( memberIndex );
                    DAOLobby daoLobby = persona.GetDAO<DAOLobby>();
                    daoLobby.SpawnIndex = (byte)assignedIndexes[ memberIndex ];
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds m_playerVehicles with one entry per allowed vehicle, in AllowedVehicles order. Each
    /// entry uses the local lead persona's customisation and unlocks, so a local lead must exist.
    /// An empty allowed list leaves the vehicle list empty.
    /// </summary>
    public void SetupVehiclesForLoading()
    {
        m_playerVehicles.Clear();

        PersonaManager personaManager = PersonaManager.Instance();
        Persona persona = personaManager.LocalLeadPersona;
        DAOPlayerCustomisation daoPlayerCustomisation = persona.GetDAO<DAOPlayerCustomisation>();
        DAOPlayerUnlocks daoPlayerUnlocks = persona.GetDAO<DAOPlayerUnlocks>();

        int vehicleCount = AllowedVehicles.Count;
        for (int vehicleIndex = 0; vehicleIndex < vehicleCount; ++vehicleIndex)
        {
            VehicleProperties properties = VehicleLoaderModule.Instance().GetVehicleProperties(AllowedVehicles[vehicleIndex]);
            VehicleChoice newChoice = daoPlayerCustomisation.GetVehicleCustomisation(properties, daoPlayerUnlocks, false);
            m_playerVehicles.Add(newChoice);
        }
    }

    /// <summary>
    /// Returns null when LevelName is unknown to the LevelManager or its properties are not
    /// LevelProperties.
    /// </summary>
    public LevelProperties GetLevelProperties()
    {
        LevelProperties properties = LevelManager.Instance().GetPropertiesByLevelName(LevelName) as LevelProperties;
        return properties;
    }

    /// <summary>
    /// Chooses the same loading image as GetLevelImageItem: the bomb image in BombDelivery when its
    /// path is set, otherwise the normal image. Returns false only while that item is in the
    /// Loading state. With no properties or no usable path it returns true, and any other state
    /// also counts as ready.
    /// </summary>
    public bool GetLevelImageLoaded()
    {
        LevelProperties properties = GetLevelProperties();

        if(properties != null)
        {
            bool usedBomb = false;
            
            if(GameMode == EGameMode.BombDelivery && !string.IsNullOrEmpty(properties.LoadingBombImagePath.Path))
            {
                UiStreamLoader.Item item = EngineUiModule.Instance().StreamLoader.Get(properties.LoadingBombImagePath.Path);
                if (item.m_state == UiStreamLoader.Item.EState.Loading)
                {
                    return false;
                }

                usedBomb = true;
            }

            if(!usedBomb && !string.IsNullOrEmpty(properties.LoadingImagePath.Path))
            {
                UiStreamLoader.Item item = EngineUiModule.Instance().StreamLoader.Get(properties.LoadingImagePath.Path);
                if (item.m_state == UiStreamLoader.Item.EState.Loading)
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Returns the stream loader item for the image that GetLevelImageLoaded checks, or null when
    /// there are no level properties or no usable path.
    /// </summary>
    public UiStreamLoader.Item GetLevelImageItem()
    {
        UiStreamLoader.Item item = null;

        LevelProperties properties = GetLevelProperties();

        if (properties != null)
        {
            bool usedBomb = false;

            if (GameMode == EGameMode.BombDelivery && !string.IsNullOrEmpty(properties.LoadingBombImagePath.Path))
            {
                item = EngineUiModule.Instance().StreamLoader.Get(properties.LoadingBombImagePath.Path);
                usedBomb = true;
            }

            if (!usedBomb && !string.IsNullOrEmpty(properties.LoadingImagePath.Path))
            {
                item = EngineUiModule.Instance().StreamLoader.Get(properties.LoadingImagePath.Path);
            }
        }

        return item;
    }

    /// <summary>
    /// Gives 4 for a Local lobby, including LocalDeathmatch. Otherwise the playlist type decides: 6
    /// for Elimination and 12 for everything else, matching the targets SetupAi uses for those
    /// modes.
    /// </summary>
    public int GetMaxPlayerCount()
    {
        int maxPlayerCount = 0;

		// applicable even for LocalDeathmatch
        if (LobbyType == ELobbyType.Local)
        {
            maxPlayerCount = 4;
        }
        else
        {
            EPlaylistType type = PlayListType;
            switch (type)
            {
                case EPlaylistType.Elimination:
                    maxPlayerCount = 6;
                    break;
                default:
                    maxPlayerCount = 12;
                    break;
            }
        }

        return maxPlayerCount;
    }

    public bool IsSkirmishActive()
    {
        return m_skirmishActive;
    }

    /// <summary>
    /// The flag is set first. An active lobby is shut down before the lobby is activated again with
    /// its last argument true, whereas the preloaded setup passes false.
    /// </summary>
    public void StartSkirmishLobby()
    {
        // Switch off network lobby - and setup singleplayer one
        PersonaManager personaManager = PersonaManager.Instance();
        GameLobbyGroup gameLobbyGroup = personaManager.GameLobby;

        m_skirmishActive = true;

        if(gameLobbyGroup.IsActive)
        {
            gameLobbyGroup.ShutdownLobby( null );
        }

        gameLobbyGroup.ActivateLobby( null, 0, true );
    }

    /// <summary>
    /// Shuts the lobby down without checking whether it is active, clears local input providers and
    /// returns input to single player before the flag is cleared.
    /// </summary>
    public void StopSkirmishLobby()
    {
        PersonaManager personaManager = PersonaManager.Instance();
        GameLobbyGroup gameLobbyGroup = personaManager.GameLobby;

        // shut down lobby
        gameLobbyGroup.ShutdownLobby( null );
        personaManager.ClearLocalInputProviders();

        // setup for single player
        GameInputModule.Instance().SetInputType( GameInputModule.eInputType.SinglePlayer );

        m_skirmishActive = false;
    }

    /// <summary>
    /// Expects exactly two arguments, a MutatorType name and a float; for example, "RaceLapCount"
    /// and "5" reply "Added Mutator RaceLapCount with value 5". A bad name or number gives the
    /// failure message. The value is stored through AddOverrideMutator rather than AddMutator.
    /// </summary>
    public string cmdAddMutator(string[] args)
    {
        if (args.Length != 2)
        {
            return "Invalid parameters";
        }

        try
        {
            MutatorType mutatorType = (MutatorType)Enum.Parse(typeof(MutatorType), args[0]);
            // float.Parse uses the current culture, so the decimal separator depends on the
            // machine's locale.
            float value = float.Parse(args[1]);

            DataManager.GetDAO<Gameplay.DAOLevelLoading>().AddOverrideMutator(mutatorType, value);

            return String.Format("Added Mutator {0} with value {1}", mutatorType, value);

        }
        catch (Exception)
        {
            return String.Format("Failed to add Mutator");
        }
    }
}
