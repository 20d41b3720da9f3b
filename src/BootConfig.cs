using UnityEngine;
using Engine.Graphics;
using OnlineServices;

/// <summary>
/// Boot settings asset, read once at start-up and reached through Instance.
/// </summary>
[Engine.GameAsset(GameAssetType.Config, FriendlyName = "Boot")]
public class BootConfig : Engine.ConfigObject
{
    [SerializeField]
    bool m_waitForDebugger = false;

    [SerializeField]
    float m_timeScale = 1.0f;

    [SerializeField]
    bool m_sandboxMode = false;

	[SerializeField]
	bool m_disablePadRumble = false;

	[SerializeField]
	bool m_allowInputWithoutFocus = false;

    [SerializeField]
    bool m_framerateMonitorEnabled = true;

    [SerializeField]
	bool m_enablePlayerInactivity = false;

    [SerializeField]
    Engine.StringArray m_vehiclesToLoad = new Engine.StringArray(1);

    [SerializeField]
    Gameplay.Mutator.MutatorArray m_mutatorArray = new Gameplay.Mutator.MutatorArray(0);

    [SerializeField]
    bool m_uiDebugOverlayEnabled = true;

    /// <summary>
    /// Server environment used unless the asset overrides it.
    /// </summary>
    [SerializeField]
    ServerType m_serverEnvironment = ServerType.SIT;

    [SerializeField]
    bool m_showDebugModeInLists = false;

    [SerializeField]
    bool m_UseLANMatchmaking = false;
    [SerializeField]
    bool m_EnableRealMatchmakingInUI = false;
    [SerializeField]
    bool m_rankedMatchingAlllowsAi = false;
    /// <summary>
    /// Null here means no forced game type, unlike the string fields that default to empty.
    /// </summary>
    [SerializeField]
    string m_ForceMatchMakingGameType = null;
    [SerializeField]
    bool m_UseDebugMatchMaking = false;

    [SerializeField]
    bool m_enableAI = true;

    [SerializeField]
    string m_frontendWorld = string.Empty;

    [SerializeField]
    string m_steamIDOverride = string.Empty;

	[SerializeField]
	bool m_DisableNetworkTimeout = false;

	[SerializeField]
    Engine.ErrorHandlerOptions m_errorHandlerOptions = new Engine.ErrorHandlerOptions();

    [SerializeField]
    bool m_DisablePauseOnLostFocus = false;

    /// <summary>
    /// Stays null until Initialise runs, so Instance is meaningless before that.
    /// </summary>
    private static BootConfig s_instance = null;
    public static BootConfig Instance
    {
        get { return s_instance; }
    }

    /// <summary>
    /// Called first by BootController.OnInitialSceneLoaded, before any other boot step reads
    /// Instance.
    /// </summary>
    public static void Initialise()
    {
        // Loads the asset named "BootConfig", or creates one with the field defaults shown here.
        s_instance = LoadOrCreate<BootConfig>("BootConfig");
    }

    public bool WaitForDebugger
    {
        get
        {
            return m_waitForDebugger;
        }
        set
        {
            m_waitForDebugger = value;
        }
    }

    public float TimeScale
    {
        get
        {
            return m_timeScale;
        }
        set
        {
            m_timeScale = value;
        }
    }

    public bool SandboxMode
    {
        get { return m_sandboxMode; }
        set
        {
            m_sandboxMode = value;
        }
    }

    public bool FramerateMonitorEnabled
    {
        get { return m_framerateMonitorEnabled; }
        set { m_framerateMonitorEnabled = value; }
    }

    public Engine.StringArray VehiclesToLoad
    {
        get { return m_vehiclesToLoad; }
        set { m_vehiclesToLoad = value; }
    }

    public Gameplay.Mutator.MutatorArray MutatorArray
    {
        get { return m_mutatorArray; }
        set { m_mutatorArray = value; }
    }

    public bool UiDebugOverlayEnabled
    {
        get { return m_uiDebugOverlayEnabled; }
        set { m_uiDebugOverlayEnabled = value; }
    }

    public bool ShowDebugModeInLists
    {
        get { return m_showDebugModeInLists; }
        set { m_showDebugModeInLists = value; }
    }

    public ServerType ServerEnvionment
    {
        get { return m_serverEnvironment; }
        set { m_serverEnvironment = value; }
    }

    public bool UseLANMatchmaking
    {
        get { return m_UseLANMatchmaking; }

        set { m_UseLANMatchmaking = value; }
    }

    public bool UseRealMatchMakingInUI
    {
        get { return m_EnableRealMatchmakingInUI; }

        set { m_EnableRealMatchmakingInUI = value; }
    }

    public bool RankedMatchingAlllowsAi
    {
        get { return m_rankedMatchingAlllowsAi; }

        set { m_rankedMatchingAlllowsAi = value; }
    }

    public string ForceMatchMakingGameType
    {
        get { return m_ForceMatchMakingGameType; }

        set { m_ForceMatchMakingGameType = value; }
    }

    public bool UseDebugMatchMaking
    {
        get { return m_UseDebugMatchMaking; }

        set { m_UseDebugMatchMaking = value; }
    }

    public bool EnableAI
    {
        get { return m_enableAI; }

        set { m_enableAI = value; }
    }

    

    public string FrontendWorld
    {
        get
        {
            return m_frontendWorld;
        }
        set
        {
            m_frontendWorld = value;
        }
    }

    public bool DisablePadRumble
    {
        get { return m_disablePadRumble; }
        set { m_disablePadRumble = value; }
    }

    public bool AllowInputWithoutFocus
    {
        get { return m_allowInputWithoutFocus; }
        set { m_allowInputWithoutFocus = value; }
    }
    public string SteamIDOverride
    {
        get { return m_steamIDOverride; }
        set { m_steamIDOverride = value; }
    }

    public Engine.ErrorHandlerOptions ErrorHandlerOptions
    {
        get { return m_errorHandlerOptions; }
        set { m_errorHandlerOptions = value; }
        }

    /// <summary>
    /// Read-only, like DisableNetworkTimeout and DisablePauseOnLostFocus, so these can only come
    /// from the asset.
    /// </summary>
    public bool EnablePlayerInactivity { get { return m_enablePlayerInactivity; } }

    /// <summary>
    /// Not serialized; set only from a "+connect_lobby &lt;id&gt;" pair on the command line,
    /// otherwise null.
    /// </summary>
    public string LobbyToJoin
    {
        get;
        set;
    }

    public bool DisableNetworkTimeout
    {
        get { return m_DisableNetworkTimeout; }
    }

    public bool DisablePauseOnLostFocus
    {
        get { return m_DisablePauseOnLostFocus; }
    }
}
