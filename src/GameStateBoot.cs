/*
 * Startup game state that brings up the UI and audio before handing off to front-end or level
 * loading. OnFinishedActivating requests the persistent UI groups and starts the boot music and
 * audio flow. UpdateActivating is polled until the boot UI groups are loaded and dynamic audio
 * banks are no longer busy, and then starts the UI. UpdateActive waits for the persistent UI
 * groups, game assets and audio banks, opens the button prompt overlay and triggers the next
 * state.
 */
using Engine.UI;
using Engine.Audio;
using Engine;

public class GameStateBoot : GameStateCommon
{
    /// <summary>
    /// Each construction overwrites the static instance that Instance() returns.
    /// </summary>
    public GameStateBoot() { s_instance = this; }

    public static GameStateBoot Instance()
    {
        return s_instance;
    }

    public override bool IsDefaultStartupState()
    {
        return true;
    }

    public override bool InBoot()
    {
        return true;
    }

    public override string GetName()
    {
        return "GameStateBoot";
    }

    public override void OnFinishedActivating(GameState previousState)
    {
        EngineUiModule.Instance().LoadGroups(UiLoadingGroup.ELoadGroup.Persistent);

        // Set requested music
        AudioSystem audioSystem = AudioSystem.Instance();
        audioSystem.m_musicManager.StartMusic(MusicType.Boot, false);
        audioSystem.m_flowManager.StartFlow(FlowType.Boot);
    }

    public override void UpdateActivating(GameState previousState)
    {
        // Each flag makes its request fire once; until the UI module reports started or audio
        // reports initialised, the check repeats on later updates.
        if (!m_triggeredUIBootGroupLoad && EngineUiModule.Instance().GetStarted())
        {
            EngineUiModule.Instance().LoadGroups(UiLoadingGroup.ELoadGroup.Boot);
            m_triggeredUIBootGroupLoad = true;
        }

        if (!m_triggeredAudioPersistent && AudioSystem.Instance().Initialised)
        {
            AudioSystem.Instance().m_bankManager.RequestDynamicBankLoading();
            m_triggeredAudioPersistent = true;
        }

        // Completion is tested only after both requests were issued, so an idle bank manager seen
        // before RequestDynamicBankLoading cannot end activation early.
        if (m_triggeredUIBootGroupLoad && m_triggeredAudioPersistent)
        {
            bool finishedActivating = true;
            finishedActivating &= EngineUiModule.Instance().AreGroupsInLoadState(UiLoadingGroup.ELoadGroup.Boot, UiLoadingGroup.ELoadState.eLoaded);
            finishedActivating &= !AudioSystem.Instance().m_bankManager.isBusy();

            if (finishedActivating)
            {
                EngineUiModule.Instance().TriggerUIStart();

                HasFinishedActivating = true;
            }
        }
    }

    public override void UpdateActive()
    {
        bool frontEndLoaded = true;

        frontEndLoaded &= EngineUiModule.Instance().AreGroupsInLoadState(
            UiLoadingGroup.ELoadGroup.Persistent, UiLoadingGroup.ELoadState.eLoaded);
        frontEndLoaded &= GameAssetSystem.IsLoaded();
        frontEndLoaded &= !AudioSystem.Instance().m_bankManager.isBusy();

        if (frontEndLoaded)
        {
            Engine.UI.OverlaySystem.Instance().Open(UI.OP_ButtonPrompt.c_pageId, null);

            // An already loaded level takes the game path through level loading; otherwise boot
            // continues to the front end.
            if (LevelManager.Instance().IsLevelLoaded())
            {
                GameStateManager.Instance().TriggerToGameFromDebug();
                GameState.TriggerStateChange<GameStateLoadingLevel>();
            }
            else
            {
                GameState.TriggerStateChange<GameStateLoadingFrontend>();
            }
        }
    }

    private static GameStateBoot s_instance;

    private bool m_triggeredUIBootGroupLoad;
    private bool m_triggeredAudioPersistent;
}
