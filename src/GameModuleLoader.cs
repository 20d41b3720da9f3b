/*
 * Gives GameManager two module-registration hooks at Unity load time. The first registers the
 * error handler before the engine starts. The second registers the platform, DLC, network, input,
 * persona, UI, vehicle, level, progression, customisation, achievement, voice, design, tutorial
 * and focus-pause modules after it. Each hook fetches the GameManager singleton and calls Register
 * with new instances, so every call to a hook creates fresh module objects.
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
using Engine.Achievements;

internal static class GameModuleLoader
{
    [RuntimeInitializeOnLoadMethod]
    public static void OnStartup()
    {
        GameManager.PreEngineModuleRegistration = RegisterPreEngineModules;
        GameManager.PostEngineModuleRegistration = RegisterPostEngineModules;
    }

    private static void RegisterPreEngineModules()
    {
        GameManager gm = GameManager.Instance();

        // External
        gm.Register(new ErrorHandler());
    }

    /// <summary>
    /// Modules are registered in the order written, so moving a line changes the order in which
    /// GameManager receives them.
    /// </summary>
    private static void RegisterPostEngineModules()
    {
        GameManager gm = GameManager.Instance();

        // Externals
        gm.Register(new SteamModule());
        gm.Register(new DLCModule());

        // Online
        gm.Register(new NetworkStateController());
        gm.Register(new NetworkFlooder());

        // Game
        gm.Register(new GameInputModule());
        gm.Register(new PersonaManager());
        gm.Register(new GameSubsystemManager());
        gm.Register(new GameUiModule());
        gm.Register(new VehicleLoaderModule());
        gm.Register(new Gameplay.AvatarVehicleModule());
        gm.Register(new LapToolModule());

        // Data Modules
        gm.Register(new LevelLoadingContext());

        // GameData
        gm.Register(new ProgressionSystem());

        gm.Register(new CustomisationSystem());

        gm.Register(new Engine.Achievements.AchievementSystem());

        gm.Register(new VOIPGameModule());

        gm.Register(new GDModule());

        gm.Register(new TutorialModule());

        gm.Register(new UnreasonableBehaviourSystem());

        gm.Register(new PauseOnFocus());
    }
}
