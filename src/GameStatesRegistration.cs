// Register new game states here
using UnityEngine;
using Engine;
using Rendering;

public class GameStatesRegistration
{
    /// <summary>
    /// Creates a fresh instance of each game state and passes it to the manager singleton, which
    /// must already exist because the result of Instance() is used without a null check.
    /// </summary>
    public static void Initialise()
    {
        GameStateManager stateMgr = GameStateManager.Instance();
        stateMgr.RegisterGameState(new GameStateBoot());
        stateMgr.RegisterGameState(new GameStateFrontend());
        stateMgr.RegisterGameState(new GameStateSpawnVehicles());
        stateMgr.RegisterGameState(new GameStateLevel());
        stateMgr.RegisterGameState(new GameStateLoadingFrontend());
        stateMgr.RegisterGameState(new GameStateLoadingLevel());
        stateMgr.RegisterGameState(new GameStateUnloadingFrontend());
        stateMgr.RegisterGameState(new GameStateUnloadingLevel());
    }
}
