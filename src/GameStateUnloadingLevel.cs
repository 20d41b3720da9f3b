using UnityEngine;
using Engine;
using Engine.UI;
using Engine.Audio;
using Gameplay;
using UI;
using Multiplayer;
using Player;
using UnityEngine.Networking;

public class GameStateUnloadingLevel : GameStateCommon
{
	public enum EState
	{
		Idle,
		Unloading,
	}

	private static GameStateUnloadingLevel s_instance;
	private UnityEngine.AsyncOperation m_resourcesUnloadedOperation = null;
	private EState m_state = EState.Idle;

	public GameStateUnloadingLevel()
	{
		s_instance = this;
	}

	public static GameStateUnloadingLevel Instance()
	{
		return s_instance;
	}

	//
	// GameState

	public override bool InLoading() { return true; }

	public override string GetName()
	{
		return "GameStateUnloadingLevel";
	}

	public override string GetUpdateState()
	{
		return m_state.ToString();
	}

	public override void OnStartActivating(GameState previousState)
	{
		// Cleared first so a previous quit reason does not carry into the next state.
		GameStateManager.Instance().ClearQuitId();

		// Unload the level.
		EngineUiModule.Instance().TriggerUIFadeOff();

		EngineUiModule.Instance().UnloadGroups(UiLoadingGroup.ELoadGroup.InGame);

		LevelManager.Instance().UnloadLevel();
		VehicleLoaderModule.Instance().StartUnloadingVehicles();

		//Unused assets should be unloaded
		// Leaving this enabled slightly otherwise multiple loading screens in a row and a menu (which lacks many of the op benefit splashes) risks running out of memory
		m_resourcesUnloadedOperation = Resources.UnloadUnusedAssets();

		// Load race audio flow
		AudioSystem.Instance().m_flowManager.StartFlow( FlowType.Loading );
		AudioSystem.Instance().m_musicManager.StartMusic(MusicType.LoadingToFE, false);

		m_state = EState.Unloading;
	}

	public override void OnFinishedDeactivating(GameState nextState)
	{
		if(nextState is GameStateLoadingFrontend)
		{
			bool isMultiplayer = NetworkManager.singleton.isNetworkActive;
			bool isServer = NetworkServer.active;

			// We are currently in the race with people remove all NPC personas from the game lobby
			if(!isMultiplayer || isServer)
			{
				PersonaManager.Instance().GameLobby.RemoveAllNPCs();
			}

			MMNetworkManager.StopMMNetworkGameSession(true);
		}
		// Runs for every next state, unlike the game-lobby cleanup above.
		PersonaManager.Instance().FrontendLobby.RemoveAllNPCs();
		GameSubsystemManager.Instance().DestroyGroup(GameSubsystemGroup.LevelIncludingLoading);
	}

	public override void UpdateCommon()
	{
		s_loadingTimer += Time.deltaTime;
	}

	public override void UpdateActive()
	{
		switch(m_state)
		{
			case EState.Idle:
				{
					break;
				}
			case EState.Unloading:
				{
					bool wantsToLoadNextState = true;

					wantsToLoadNextState &= EngineUiModule.Instance().AreGroupsInLoadState(UiLoadingGroup.ELoadGroup.InGame, UiLoadingGroup.ELoadState.eNotLoaded);
					wantsToLoadNextState &= LevelManager.Instance().IsLevelUnloaded();
					wantsToLoadNextState &= VehicleLoaderModule.Instance().AreVehiclesUnloaded();

					//wait for resources to be unloaded
					wantsToLoadNextState = wantsToLoadNextState && m_resourcesUnloadedOperation != null && m_resourcesUnloadedOperation.isDone;

					//When unloaded, load the next level/UI
					if(wantsToLoadNextState)
					{
						m_resourcesUnloadedOperation = null;

						// LoadNext is reset after use so a later unload goes back to the frontend
						// unless it is set again.
						if(LevelLoadingContext.Instance().LoadNext)
						{
							GameState.TriggerStateChange<GameStateLoadingLevel>();
							LevelLoadingContext.Instance().LoadNext = false;
						}
						else
						{
							GameState.TriggerStateChange<GameStateLoadingFrontend>();
						}

						m_state = EState.Idle;
					}

					break;
				}
		}
	}
}
