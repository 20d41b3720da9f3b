using UnityEngine;
using System;
using Gameplay;
using Engine;
using Steam;
using UnityEngine.SceneManagement;

public class BootController : MonoBehaviour
{
    static readonly string BootSceneName = "BootScene";

    public float m_timeToWait = 0.0f;
    public static bool m_waitingForDebugger = false;
    public static float m_timeSinceBoot;

    enum BootState
    {
        eIdle,
        eWaitingForDebugger,
        eInitialisingPlugIns,
        eDone
    };
    private BootState m_bootState = BootState.eIdle;
    private static BootController m_instance;


    /// <summary>
    /// Runs once at start-up without needing an object in the scene, so every instance field is
    /// reached through m_instance.
    /// </summary>
    [RuntimeInitializeOnLoadMethodAttribute]
    public static void OnInitialSceneLoaded()
    {
        Application.SetStackTraceLogType(LogType.Log, StackTraceLogType.None);
        Application.SetStackTraceLogType(LogType.Warning, StackTraceLogType.ScriptOnly);
        Application.SetStackTraceLogType(LogType.Error, StackTraceLogType.ScriptOnly);
        Application.SetStackTraceLogType(LogType.Assert, StackTraceLogType.ScriptOnly);

        BootConfig.Initialise();
        // If the store client check fails the game quits and no other boot step runs.
        if(SteamModule.BootCheck() == false)
        {
            Application.Quit();
            return;
        }
        string[] args = System.Environment.GetCommandLineArgs();
        if (args != null)
        {
            int argLength = args.Length;
            // Starts at 1 because argument 0 is the program path; a trailing "+connect_lobby" with
            // no value is ignored, and if it appears twice the last value wins.
            for(int argIndex = 1; argIndex < argLength; argIndex++)
            {
                if(args[argIndex] == "+connect_lobby" && (argIndex + 1) < argLength)
                {
                    BootConfig.Instance.LobbyToJoin = args[argIndex + 1];
                }
            }
        }
        Engine.Graphics.ScreenSettings.DetermineStartupResolution();
        Scene bootScene = SceneManager.GetSceneByName(BootSceneName);
        // With the boot scene loaded, m_instance must already have been set by Awake, or this call
        // throws.
        if (bootScene.IsValid())
        {
            Time.timeScale = BootConfig.Instance.TimeScale;
            // With WaitForDebugger set, Update holds the boot until a key press or m_timeToWait.
            if (BootConfig.Instance.WaitForDebugger)
            {
                m_instance.m_bootState = BootState.eWaitingForDebugger;
            }
            else
            {
                m_instance.BootGame();
            }
        }
        else
        {
            // Without the boot scene, sandbox mode only adds a time updater and never loads the
            // root scene.
            if (BootConfig.Instance.SandboxMode)
            {
                // we need to make sure we can play sounds for testing things
                GameObject timeUpdater = new GameObject("TimeUpdater");
                timeUpdater.AddComponent<GameTimeSandboxUpdater>();
            }
            else
            {
                Engine.GameManager.LoadRootScene(true);
            }
        }
    }

    // Use this for initialization
    public void Awake()
    {
        m_waitingForDebugger = false;
        m_timeSinceBoot = 0.0f;
        m_instance = this;
    }

    public float m_startRotationSpeed = 20.0f;
    // Update is called once per frame
    public void Update()
    {
        switch (m_bootState)
        {
            case BootState.eIdle:
                // nothing to do. Wait for another script to make us boot
                break;

            case BootState.eWaitingForDebugger:
                // for this time give the player an opportunity to click/key and override the wait for debugger
                bool keyPressed = Input.GetKeyDown(KeyCode.JoystickButton0) || Input.GetKeyDown(KeyCode.A) || Input.GetKeyDown(KeyCode.Space) || Input.GetMouseButtonDown(0);
                // With m_timeToWait at 0 the wait ends on the first frame after the state is
                // entered.
                if (keyPressed || m_timeSinceBoot > m_timeToWait)
                {
                    BootGame();
                }
                else
                {
                    // Spin slows linearly to zero as the wait runs out, e.g. speed 20 at half time
                    // gives 10 degrees per frame.
                    float angle = m_startRotationSpeed * (1.0f - Mathf.Clamp01(m_timeSinceBoot / m_timeToWait));
                    transform.GetChild(0).transform.Rotate(Vector3.up, angle);
                }
                break;

            case BootState.eInitialisingPlugIns:
                if (PlatformPlugInsInitialised())
                {
                    m_bootState = BootState.eDone;
                }
                break;

            // Stays in this state, so LoadRootScene runs again every frame while this object
            // exists.
            case BootState.eDone:
                LoadRootScene();
                break;
        }

        // Counts every frame in every state, so time spent idle already counts toward the debugger
        // wait.
        m_timeSinceBoot += Time.deltaTime;

    }

    private void BootGame()
    {
		InitialisePlatformPlugIns();
    }

    private void InitialisePlatformPlugIns()
    {
        m_bootState = BootState.eInitialisingPlugIns;
    }

    private bool PlatformPlugInsInitialised()
    {
        return true;
    }

    private void LoadRootScene()
    {
        GameManager.LoadRootScene(false);

        // Frees what the boot scene left behind once the root scene load has been requested.
        Resources.UnloadUnusedAssets();
        GC.Collect();
    }
}
