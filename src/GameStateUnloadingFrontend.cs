using UnityEngine;
using Engine;
using Engine.UI;

public class GameStateUnloadingFrontend : GameStateCommon
{
	public enum EState
	{
		Idle,
		Unloading,
	}

	private static GameStateUnloadingFrontend s_instance;
	private EState m_state = EState.Idle;
	private UnityEngine.AsyncOperation m_resourcesUnloadedOperation = null;

	public GameStateUnloadingFrontend()
	{
		s_instance = this;
	}

	public static GameStateUnloadingFrontend Instance()
	{
		return s_instance;
	}

	//
	// GameState

	public override bool InLoading() { return true; }

	public override string GetName()
	{
		return "GameStateUnloadingFrontend";
	}

	public override string GetUpdateState()
	{
		return m_state.ToString();
	}

	public override void OnStartActivating(GameState previousState)
	{
		// Unload the front end.
		EngineUiModule.Instance().TriggerUIFadeOff();

		// Don't stop the music or you'll hear the entire
		// attract music reload, which sounds very nasty!
		// Load race audio flow
		Engine.Audio.AudioSystem.Instance().m_flowManager.StartFlow( Engine.Audio.FlowType.Loading );
		Engine.Audio.AudioSystem.Instance().m_musicManager.StartMusic( Engine.Audio.MusicType.LoadingToRace, false );

		EngineUiModule.Instance().UnloadGroups(UiLoadingGroup.ELoadGroup.Frontend);

		//Unused assets should be unloaded
		m_resourcesUnloadedOperation = Resources.UnloadUnusedAssets();

		m_state = EState.Unloading;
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

					wantsToLoadNextState &= EngineUiModule.Instance().AreGroupsInLoadState(UiLoadingGroup.ELoadGroup.Frontend, UiLoadingGroup.ELoadState.eNotLoaded);
					//wait for resources to be unloaded
					wantsToLoadNextState = wantsToLoadNextState && m_resourcesUnloadedOperation != null && m_resourcesUnloadedOperation.isDone;

					//When unloaded, load the next level/UI
					if(wantsToLoadNextState)
					{
						// If idle go to level loading, if coming in with error then head back to frontend
						if ( GameStateManager.Instance().ErrorId == GameStateManager.Error.None )
						{
							GameState.TriggerStateChange<GameStateLoadingLevel>();
						}
						else
						{
							GameState.TriggerStateChange<GameStateLoadingFrontend>();
						}

						// Loading, will always have been unloaded after switching states
						m_resourcesUnloadedOperation = null;
						m_state = EState.Idle;
					}

					break;
				}
		}
	}
}
