// The start: plays the engine player's part and no more. It registers what the two scenes that
// the boot needs hold (BootScene: a GameObject with BootController; GameManagerScene: one with
// Engine.GameManager, the OSD and boot cameras, the sound engine's object, the coroutine runner of
// the online calls, and the network manager, Multiplayer.MMNetworkManager, with its player
// prefab), loads BootScene, calls the game's [RuntimeInitializeOnLoadMethod] methods and runs
// frames until Application.Quit, or for the number of frames given as the first argument.
// Scripts are found by name in the game's assembly, as the engine finds them from a scene file.
// The engine has no assets here: a prefab is an object kept under an inactive holder, so it never
// wakes, and Instantiate copies it as an active object.
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

public static class EnginePlayer
{
    public const string BootSceneName = "BootScene";
    public const string GameManagerSceneName = "GameManagerScene";

    public static Assembly GameAssembly
    {
        get { return Assembly.Load("Game"); }
    }

    /// <summary>Registers what BootScene and GameManagerScene hold.</summary>
    public static void RegisterScenes()
    {
        Type bootController = GameAssembly.GetType("BootController", true);
        Type gameManager = GameAssembly.GetType("Engine.GameManager", true);
        Type coroutineRunner = GameAssembly.GetType("Engine.Coroutines.CoroutineRunner", true);
        Type networkManager = GameAssembly.GetType("Multiplayer.MMNetworkManager", true);
        Type networkProxy = GameAssembly.GetType("Multiplayer.MMNetworkProxy", true);
        SceneManager.RegisterScene(BootSceneName, () => new GameObject("BootController").AddComponent(bootController));
        SceneManager.RegisterScene(GameManagerSceneName, () =>
        {
            new GameObject("GameManager").AddComponent(gameManager);
            // The cameras that CameraManager finds by name in the root scene.
            new GameObject("OSDCamera").AddComponent<Camera>();
            new GameObject("BootCamera").AddComponent<Camera>();
            // The sound engine's object, under which AudioSystem keeps its audio objects.
            new GameObject("WwiseIntegration");
            // The runner of the coroutines that the online services' calls run on.
            new GameObject("CoroutineRunner").AddComponent(coroutineRunner);
            // The network manager, and its player prefab (a NetworkIdentity with the persona's
            // proxy) under an inactive holder of its own, so that it goes where the manager goes.
            NetworkManager manager = (NetworkManager)new GameObject("NetworkManager").AddComponent(networkManager);
            GameObject prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            prefabs.transform.SetParent(manager.transform, false);
            GameObject player = new GameObject("MMNetworkProxy");
            player.transform.SetParent(prefabs.transform, false);
            player.AddComponent(networkProxy);
            manager.playerPrefab = player;
        });
    }

    /// <summary>
    /// Boots the game as the engine player would and runs frames until Application.Quit, or for
    /// at most maxFrames (none: no limit); returns the frames run.
    /// </summary>
    public static int Boot(int maxFrames)
    {
        RegisterScenes();
        Console.WriteLine("start: registered " + BootSceneName + " and " + GameManagerSceneName);
        int before = EngineLoop.RunInitializeOnLoadMethods(GameAssembly, RuntimeInitializeLoadType.BeforeSceneLoad);
        SceneManager.LoadScene(BootSceneName);
        EngineLoop.LoadPendingScenes();
        Console.WriteLine("start: loaded " + BootSceneName);
        int after = EngineLoop.RunInitializeOnLoadMethods(GameAssembly, RuntimeInitializeLoadType.AfterSceneLoad);
        Console.WriteLine("start: called " + (before + after) + " [RuntimeInitializeOnLoadMethod] methods");
        int frames = EngineLoop.Run(maxFrames);
        if (EngineLoop.IsRunning)
        {
            Console.WriteLine("start: stopped after " + frames + " frames, the frame limit");
        }
        else
        {
            Console.WriteLine("start: Application.Quit ended the loop after " + frames + " frames");
        }
        return frames;
    }

    public static int Main(string[] args)
    {
        int maxFrames = args.Length > 0 ? int.Parse(args[0]) : 0;
        Boot(maxFrames);
        return 0;
    }
}
