/*
 * Runs the local-play setup page as four panels stepped through in order: game mode, track,
 * options and launch. The stage held in m_stage decides which panel gets PanelUpdate each frame
 * and where OnBack leads. SetStage moves between stages, marking earlier panels Completed, the
 * current one On and later ones Off, and plays the forward or back sound. The UiActionable
 * handlers advance one stage at a time, and the last one hands off to
 * LevelLoadingContext.LaunchLocalContext. Returning from the mutators page keeps the current stage
 * and panel states instead of resetting them.
 */
using UnityEngine;
using Player;
using Engine;
using Gameplay;
using Engine.UI;

namespace UI
{
	public class MP_Local_Play_Select_Options : MenuPage
	{
        //--------------------------------------------------------------------------------
        // Inspector
        [ShowInUiEditor] public SkirmishPanelBase m_panelGameMode;
        [ShowInUiEditor] public SkirmishPanelBase m_panelLevel;
        [ShowInUiEditor] public SkirmishPanelBase m_panelOptions;
        [ShowInUiEditor] public SkirmishPanelBase m_panelLaunch;

        //--------------------------------------------------------------------------------
        // Members
        private EStage m_stage;
        [ShowInUiEditor] public SkirmishPanelBase.ColourArray m_panelBackgroundColour = new SkirmishPanelBase.ColourArray();
        [ShowInUiEditor] public SkirmishPanelBase.ColourArray m_panelPatternColour = new SkirmishPanelBase.ColourArray();
        [ShowInUiEditor] public Color m_buttonOverrideColourImage = Color.black;
        [ShowInUiEditor] public Color m_buttonOverrideColourText = Color.black;
        /// <summary>
        /// These sound overrides are attached to this page's object in Open and detached in Close;
        /// SetStage and OnOpenMutators play them.
        /// </summary>
        [ShowInUiEditor] public UiSoundOverride m_backOverride = new UiSoundOverride(UiAudio.ESoundEvent.MenuBack);
        [ShowInUiEditor] public UiSoundOverride m_buttonPressOverride = new UiSoundOverride(UiAudio.ESoundEvent.ButtonPress);
        [ShowInUiEditor] public UiSoundOverride m_buttonHighlightOverride = new UiSoundOverride(UiAudio.ESoundEvent.ButtonHighlight);
        //--------------------------------------------------------------------------------
        // Construction
        public MP_Local_Play_Select_Options()
		{
		}
        //--------------------------------------------------------------------------------
        // Properties
        public static readonly int c_pageId = HashUtils.HashString("MP_Local_Play_Select_Options");
		//--------------------------------------------------------------------------------
		// IUiPageArg
		public override int GetPageId()
		{
			return c_pageId;
		}
        //--------------------------------------------------------------------------------
        // UiPage
        public override void Open(UiPage originatorPage)
        {
            base.Open(originatorPage);
            //Don't activate Stage if panel is active (will happen when you come back from the Mutators screen then)
            if (originatorPage.GetPageId() != MP_Local_Play_Select_Mutators.c_pageId)
            {
                m_panelGameMode.PanelInit();
                m_panelLevel.PanelInit();
                m_panelOptions.PanelInit();
                m_panelLaunch.PanelInit();

                // A fresh open always starts at the game mode stage, and the true flag plays the
                // button press sound rather than the back sound.
                SetStage(EStage.SelectGameMode, true);
            }

			// Initialised on every open, including returns from the mutators page, to pair with
			// the Shutdown calls in Close.
			m_backOverride.Initialise(this.gameObject);
			m_buttonPressOverride.Initialise(this.gameObject);
			m_buttonHighlightOverride.Initialise(this.gameObject);
        }
		//--------------------------------------------------------------------------------
		public override void Close(UiPage causativePage, bool force = false)
		{
			m_backOverride.Shutdown();
			m_buttonPressOverride.Shutdown();
			m_buttonHighlightOverride.Shutdown();
            base.Close(causativePage, force);
		}
        //--------------------------------------------------------------------------------
        // IUpdateable
        public override void GameUpdate(UiTimeDelta timeDelta)
        {
            base.GameUpdate(timeDelta);
            // Only the panel for the current stage is updated; the others keep the state SetStage
            // gave them.
            switch (m_stage)
            {
                case EStage.SelectGameMode: m_panelGameMode.PanelUpdate(); break;
                case EStage.SelectTrack: m_panelLevel.PanelUpdate(); break;
                case EStage.SetOptions: m_panelOptions.PanelUpdate(); break;
                case EStage.LaunchGame: m_panelLaunch.PanelUpdate(); break;
            }
        }
        //--------------------------------------------------------------------------------
        // Private
        private void SetStage(EStage stageId, bool forward=true)
        {
            // The stage is stored before the sound and panel changes, so GameUpdate and OnBack act
            // on the new stage from here on.
            m_stage = stageId;
			if(forward)
			{
				m_buttonPressOverride.Play();
			}
			else
			{
				m_backOverride.Play();
			}

            // For example, SetStage(SetOptions) leaves game mode and track Completed, options On
            // and launch Off; forward is also passed to each panel.
            switch (m_stage)
            {
                case EStage.SelectGameMode:
                    {
                        m_panelGameMode.SetState(SkirmishPanelBase.EState.On, forward);
                        m_panelLevel.SetState(SkirmishPanelBase.EState.Off, forward);
                        m_panelOptions.SetState(SkirmishPanelBase.EState.Off, forward);
                        m_panelLaunch.SetState(SkirmishPanelBase.EState.Off, forward);
                    }
                    break;
                case EStage.SelectTrack:
                    {
                        m_panelGameMode.SetState(SkirmishPanelBase.EState.Completed, forward);
                        m_panelLevel.SetState(SkirmishPanelBase.EState.On, forward);
                        m_panelOptions.SetState(SkirmishPanelBase.EState.Off, forward);
                        m_panelLaunch.SetState(SkirmishPanelBase.EState.Off, forward);
                    }
                    break;
                case EStage.SetOptions:
                    {
                        m_panelGameMode.SetState(SkirmishPanelBase.EState.Completed, forward);
                        m_panelLevel.SetState(SkirmishPanelBase.EState.Completed, forward);
                        m_panelOptions.SetState(SkirmishPanelBase.EState.On, forward);
                        m_panelLaunch.SetState(SkirmishPanelBase.EState.Off, forward);
                    }
                    break;
                case EStage.LaunchGame:
                    {
                        m_panelGameMode.SetState(SkirmishPanelBase.EState.Completed, forward);
                        m_panelLevel.SetState(SkirmishPanelBase.EState.Completed, forward);
                        m_panelOptions.SetState(SkirmishPanelBase.EState.Completed, forward);
                        m_panelLaunch.SetState(SkirmishPanelBase.EState.On, forward);
                    }
                    break;
            }
        }
        //--------------------------------------------------------------------------------
        //Menu Events
        [UiActionable]
        public void OnSelectGameMode()
        {
            // Ui
            m_panelGameMode.OnPressed();

            // Stage
            SetStage(EStage.SelectTrack);
        }
        /// <summary>
        /// Each confirm handler lets its panel react to the press, then advances exactly one stage.
        /// </summary>
        [UiActionable]
        public void OnSelectTrack()
        {
            // Ui
            m_panelLevel.OnPressed();

            // Stage
            SetStage(EStage.SetOptions);
        }
        [UiActionable]
        public void OnSetOptions()
        {
            // Ui
            m_panelOptions.OnPressed();

            // Stage
            SetStage(EStage.LaunchGame);
        }
        [UiActionable]
        public void OnOptionToggle()
        {

        }
        /// <summary>
        /// Launches with whatever settings the context holds, including mutators written by the
        /// mutators page when it closed.
        /// </summary>
        [UiActionable]
        public void OnLaunchGame()
        {
            LevelLoadingContext.Instance().LaunchLocalContext();
        }
        /// <summary>
        /// Plays the press sound itself, then opens the mutators page; when that page closes, Open
        /// here skips its reset because the originator is that page.
        /// </summary>
        public void OnOpenMutators()
        {
            m_buttonPressOverride.Play();
            MenuSystem.Instance().Forward(MP_Local_Play_Select_Mutators.c_pageId, false);
        }
        /// <summary>
        /// Steps back one stage with the back sound; at the first stage it leaves the page through
        /// the menu system instead.
        /// </summary>
        [UiActionable]
        public void OnBack()
        {
            switch (m_stage)
            {
                case EStage.SelectGameMode: MenuSystem.Instance().Back(0, false); break;
                case EStage.SelectTrack: SetStage(EStage.SelectGameMode, false); break;
                case EStage.SetOptions: SetStage(EStage.SelectTrack, false); break;
                case EStage.LaunchGame: SetStage(EStage.SetOptions, false); break;
            }
        }
        /// <summary>
        /// Clears the Consume flag on the UI gamepad of the local lead persona.
        /// </summary>
        [UiActionable]
        public void OnEmpty()
        {
            PersonaManager personaManager = PersonaManager.Instance();
            Persona persona = personaManager.LocalLeadPersona;
            UiGamePad uiGamePad = persona.InputCollector.UiGamePad;
            uiGamePad.Consume = false;
        }
        
        /// <summary>
        /// SetStage, GameUpdate and OnBack all switch on these four values, one per panel.
        /// </summary>
        public enum EStage {SelectGameMode, SelectTrack, SetOptions, LaunchGame}
    }
}
