/*
 * Sets three GameManager startup hooks when Unity loads: before engine init the assets scene is
 * set to "GameAssets", after engine init game states are registered, and after game init
 * subsystems are registered.
 */
using UnityEngine;
using Engine;
using Gameplay;
using Gameplay.Progression;
using Tutorials;
using Player;
using VOIP;
using GameDesign;
using Steam;
using Multiplayer;
using UI;

internal static class GameInitCallbacks
{
    /// <summary>
    /// Unity calls this itself on load, and each assignment replaces whatever callback GameManager
    /// held before.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    public static void OnStartup()
    {
        GameManager.PreEngineInitCallback = PreEngineInitCallback;
        GameManager.PostEngineInitCallback = PostEngineInitCallback;
        GameManager.PostGameInitCallback = PostGameInitCallback;
    }

    private static void PreEngineInitCallback()
    {
        GameAssetSystem.SetGameAssetsScene("GameAssets");
    }

    private static void PostEngineInitCallback()
    {
        GameStatesRegistration.Initialise();
    }

    private static void PostGameInitCallback()
    {
        GameSubsystemsRegistration.Initialise();
    }
}
