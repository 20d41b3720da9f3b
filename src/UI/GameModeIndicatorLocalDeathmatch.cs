/*
 * Runs the local deathmatch overlay for two to four entrants on one machine. Initilise picks a
 * two-player pill layout when there are exactly two entrants and the four-player layout otherwise,
 * switches on one ability group per entrant, and builds the appear sounds for that entrant count.
 * Each frame, CustomUpdate plays those sounds when the panel starts its transition on. It also
 * works out from the level flow state and the intro timeline whether the ability meters should
 * show, and runs the layout's appear action when they become visible. Every OSD component is
 * offered to every assigned ability group.
 */
using UnityEngine;
using GameDesign;
using Player;
using Gameplay;
using Engine;
using Engine.UI;
using Engine.Audio;

namespace UI
{
	public class GameModeIndicatorLocalDeathmatch : GameModeIndicator
	{
		/// <summary>
		/// Upper bound for the pill and ability group arrays, and the highest entrant count with
		/// its own appear sound.
		/// </summary>
		private const int c_maxEntrantCount = 4;
		private const int c_minEntrantCount = 2;

		// Serialized fields.
		[SerializeField]
		private UiAbilityGroupLocal[] m_abilityGroups = new UiAbilityGroupLocal[ c_maxEntrantCount ];
		[SerializeField]
		private LocalDeathmatchEntrantPill[] m_fourPlayerEntrantPills = new LocalDeathmatchEntrantPill[ c_maxEntrantCount ];
		[SerializeField]
		private LocalDeathmatchEntrantPill[] m_twoPlayerEntrantPills = new LocalDeathmatchEntrantPill[ c_maxEntrantCount ];
		[SerializeField]
		private LayoutAppearActions m_abilitiesAppearActions = new LayoutAppearActions();

		[SerializeField]
		private AudioProperties m_audioProperties = new AudioProperties();

		// Member variables.
		private GDContext m_defaultContext = default(GDContext);
		/// <summary>
		/// Last applied meter visibility; CustomUpdate runs the appear action only when this flips
		/// to true.
		/// </summary>
		private bool m_abilitiesVisible = false;
		private bool m_usingTwoPlayerLayout = false;

		/// <summary>
		/// Cached by Initilise so CustomUpdate can time the meters' appearance against the intro's
		/// abilities timeline.
		/// </summary>
		private IntroSequencePropertiesEntry m_introSequenceEntry;

		private SoundEvent m_panelAppearSoundEvent = null;
		private SoundEvent m_playersAppearSoundEvent = null;

		#region MonoBehaviour Functions
		public override void Awake()
		{
			base.Awake();
		}

		public override void Initilise ()
		{
			base.Initilise();

			int entrantCount = EntrantSystem.Instance().GetEntrantCount();

			// Get the current intro sequence for now,
			// since we currently infer entrant active state
			// from the intro sequence.
			IntroSequenceProperties introProperties = GameAssetSystem.GetAsset<IntroSequenceProperties>();
			// Only CustomUpdate reads this entry, and only while the level flow is in the Intro
			// state.
			m_introSequenceEntry = introProperties.GetCurrentIntroSequence();

			m_usingTwoPlayerLayout = entrantCount == 2;

			// Update and show/hide out entrant pills.
			for (int lobbyIndex = c_maxEntrantCount - 1; lobbyIndex >= 0; --lobbyIndex)
			{
				if(lobbyIndex < entrantCount)
				{
					GDEntrantObject entrant = EntrantSystem.Instance().GetEntrant(lobbyIndex);
					DAOLobby lobbyDAO = entrant.Persona.GetDAO<DAOLobby>();

					// Pills are chosen by the entrant's lobby index, not by their position in the
					// entrant list.
					int entrantIndex = lobbyDAO.LobbyIndex;

					if(entrantIndex < c_maxEntrantCount)
					{
						m_fourPlayerEntrantPills[entrantIndex].SetVisible(!m_usingTwoPlayerLayout);
						m_fourPlayerEntrantPills[entrantIndex].SetEntrant(m_usingTwoPlayerLayout ? null : entrant);
					}

					// Only slots 0 and 1 exist in the two-player layout. For example, with two
					// entrants at lobby indices 0 and 1, the two-player pills 0 and 1 get the
					// entrants, and the four-player pills 0 and 1 are hidden with no entrant.
					if(entrantIndex < 2)
					{
						m_twoPlayerEntrantPills[entrantIndex].SetVisible(m_usingTwoPlayerLayout);
						m_twoPlayerEntrantPills[entrantIndex].SetEntrant(m_usingTwoPlayerLayout ? entrant : null);
					}
				}
				else
				{
					m_fourPlayerEntrantPills[lobbyIndex].SetVisible(false);
					m_fourPlayerEntrantPills[lobbyIndex].SetEntrant(null);

					// In the two-player layout, empty two-player slots stay visible but hold no
					// entrant.
					if(lobbyIndex < 2)
					{
						m_twoPlayerEntrantPills[lobbyIndex].SetVisible(m_usingTwoPlayerLayout);
						m_twoPlayerEntrantPills[lobbyIndex].SetEntrant(null);
					}
				}
			}

			// Activate and initialise the ability groups.
			int abilityGroupCount = m_abilityGroups.Length;
			for (int i = 0; i < abilityGroupCount; i++)
			{
				if ( m_abilityGroups[i] != null )
				{
					m_abilityGroups[i]._SetActive (true);

					// Groups up to the entrant count are left active and initialised, and the
					// remaining groups are switched off. For example, with three entrants, groups
					// 0 to 2 are active and group 3 is off.
					if ( i < entrantCount )
					{
						m_abilityGroups[i]._SetActive (true);
						m_abilityGroups[i].Initialise ();
					}
					else
					{
						m_abilityGroups[i]._SetActive (false);
					}
				}
			}

			SoundEventDescription playerEntrantAppearSoundDescription = null;

			// Any count other than 2, 3 or 4 leaves the description null, so no player appear
			// sound is created.
			switch ( entrantCount )
			{
			case 2:
				{
					playerEntrantAppearSoundDescription = m_audioProperties.TwoPlayerAppearEvent;
				}
				break;
			case 3:
				{
					playerEntrantAppearSoundDescription = m_audioProperties.ThreePlayerAppearEvent;
				}
				break;
			case 4:
				{
					playerEntrantAppearSoundDescription = m_audioProperties.FourPlayerAppearEvent;
				}
				break;
			}

			// Both events are reset first, so a repeat Initilise never keeps a sound from an
			// earlier setup. They are created only from valid descriptions.
			m_panelAppearSoundEvent = null;
			if ( m_audioProperties.PanelAppearEvent != null
				&& m_audioProperties.PanelAppearEvent.IsValid ( ) )
			{
				m_panelAppearSoundEvent = UiAudio.CreateUISoundEvent ( m_audioProperties.PanelAppearEvent );
			}

			m_playersAppearSoundEvent = null;
			if ( playerEntrantAppearSoundDescription != null
				&& playerEntrantAppearSoundDescription.IsValid ( ) )
			{
				m_playersAppearSoundEvent = UiAudio.CreateUISoundEvent ( playerEntrantAppearSoundDescription );
			}
		}

		public override void Shutdown ()
		{
			base.Shutdown ();

			m_panelAppearSoundEvent = null;
			m_playersAppearSoundEvent = null;
		}

		/// <summary>
		/// Clearing the flag means the next frame that wants the meters visible runs the appear
		/// action again.
		/// </summary>
		public override void Restart()
		{
			base.Restart();

			m_abilitiesVisible = false;
		}

		public override void OnPageOpened()
		{
			base.OnPageOpened();

			for (int i = 0; i < c_maxEntrantCount; ++i)
			{
				if (m_fourPlayerEntrantPills[i] != null)
				{
					m_fourPlayerEntrantPills[i].OnPageOpened();
				}

				// The two-player pill array is only touched at slots 0 and 1.
				if(i < 2)
				{
					if (m_twoPlayerEntrantPills[i] != null)
					{
						m_twoPlayerEntrantPills[i].OnPageOpened();
					}
				}
			}
		}
		#endregion

		#region Base overrides
		/// <summary>
		/// Each assigned ability group gets every component and applies its own filtering; the same
		/// goes for unregistering below.
		/// </summary>
		public override void RegisterGDOsdComponent(GDOsdComponent component)
		{
			base.RegisterGDOsdComponent(component);

			int itemCount = m_abilityGroups.Length;
			for(int i = 0;i < itemCount;++i)
			{
				if(m_abilityGroups[i] != null)
				{
					m_abilityGroups[i].RegisterOsdComponent(component);
				}
			}
		}

		public override void UnregisterGDOsdComponent(GDOsdComponent component)
		{
			base.UnregisterGDOsdComponent(component);

			int itemCount = m_abilityGroups.Length;
			for (int i = 0; i < itemCount; ++i)
			{
				if (m_abilityGroups[i] != null)
				{
					m_abilityGroups[i].UnregisterOsdComponent(component);
				}
			}
		}

		public override void CustomUpdate(UiTimeDelta timeDelta)
		{
			// Reads the animation state before and after the base update to spot a switch from Off
			// to TransitionOn this frame. Without animation properties both reads stay Off and the
			// sounds never play.
			EAnimState lastState = EAnimState.Off;
			if ( m_animProperties != null )
			{
				lastState = m_animProperties.State;
			}

			base.CustomUpdate(timeDelta);

			EAnimState animState = EAnimState.Off;
			if ( m_animProperties != null )
			{
				animState = m_animProperties.State;
			}

			// Works out whether the local abilities meters should be shown (they are intermixed
			// with entrant pill animations and therefore cannot part of the same module).
			bool desiredAbilitiesVisible = true;

			LevelFlow levelFlow = LevelFlow.Instance();

			ELevelFlowState currentFlowState = levelFlow != null ? levelFlow.CurrentState : ELevelFlowState.Init;

			// Abilities are hidden before Intro, from Outro onward, and when there is no level
			// flow; this relies on the ordering of ELevelFlowState values.
			if(levelFlow == null || currentFlowState < ELevelFlowState.Intro || currentFlowState >= ELevelFlowState.Outro)
			{
				// Hidden at the edges of the level flow; this does not run the appear action or
				// any hide action, it only records the new state below.
				desiredAbilitiesVisible = false;
			}
			else
			{
				if(levelFlow.CurrentState == ELevelFlowState.Intro)
				{
					// We currently only want this osd to display after the avatars have arrived.
					// So piggy back off the intro sequence to know when this should be.
					if(m_introSequenceEntry != null)
					{
						// The time in the intro state is looked up against the intro's abilities
						// timeline, so the meters show once it reaches Visible.
						float currentTime = (float)levelFlow.CurrentStateTime;
						// Looks up the abilities timeline at the seconds spent in Intro. With no
						// cached intro entry, the meters count as visible for the whole Intro.
						EStartSequenceOsdElement currentOsdElement = (EStartSequenceOsdElement)m_introSequenceEntry.AbilitiesTimes.GetStateAtTime(currentTime);

						desiredAbilitiesVisible &= currentOsdElement >= EStartSequenceOsdElement.Visible;
					}
				}
				else if(levelFlow.CurrentState == ELevelFlowState.EliminationDance || levelFlow.CurrentState == ELevelFlowState.EliminationRespawning)
				{
					// Don't show local player abilities during the escape pod sequence.
					desiredAbilitiesVisible = false;
				}
			}

			// Do the appearance animation of the pills and the abilities if
			// we are appearing.
			if ( animState == GameModeIndicator.EAnimState.TransitionOn
				&& lastState == GameModeIndicator.EAnimState.Off )
			{
				if ( m_panelAppearSoundEvent != null )
				{
					m_panelAppearSoundEvent.Play ( );
				}

				if ( m_playersAppearSoundEvent != null )
				{
					m_playersAppearSoundEvent.Play ( );
				}
			}

			if(m_abilitiesVisible != desiredAbilitiesVisible)
			{
				m_abilitiesVisible = desiredAbilitiesVisible;

				if ( desiredAbilitiesVisible )
				{
					GDActionArray appearAction = null;
					int entrantCount = Gameplay.EntrantSystem.Instance().GetEntrantCount();

					// Positions 0, 1 and 2 match the declared order of ELayoutType: TwoPlayer,
					// ThreePlayer, FourPlayer. Any count other than 2 or 3 uses the four-player
					// actions.
					switch ( entrantCount )
					{
					case 2:
						appearAction = m_abilitiesAppearActions[0];
						break;
					case 3:
						appearAction = m_abilitiesAppearActions[1];
						break;
					default:
						appearAction = m_abilitiesAppearActions[2];
						break;
					}

					if ( appearAction != null )
					{
						appearAction.Execute ( ref m_defaultContext );
					}
				}
			}
		}
		#endregion

		#region Public Types
		/// <summary>
		/// Holds one GDActionArray per layout type, indexed from CustomUpdate by entrant count.
		/// </summary>
		[System.Serializable]
		public class LayoutAppearActions : EnumeratedProperties<ELayoutType,GDActionArray>
		{
		}

		public enum ELayoutType
		{
			TwoPlayer,
			ThreePlayer,
			FourPlayer
		}
		#endregion

		#region Private Types
		/// <summary>
		/// Sound descriptions set in the editor: one panel appear event and one player appear event
		/// for each entrant count.
		/// </summary>
		[System.Serializable]
		private class AudioProperties
		{
			// Serialized Member Variables.
			[SerializeField]
			private SoundEventDescription m_panelAppearEvent;

			[SerializeField]
			private SoundEventDescription m_twoPlayerAppearEvent;

			[SerializeField]
			private SoundEventDescription m_threePlayerAppearEvent;

			[SerializeField]
			private SoundEventDescription m_fourPlayerAppearEvent;

			// Public Interface.
			public SoundEventDescription PanelAppearEvent
			{
				get
				{
					return m_panelAppearEvent;
				}
			}

			public SoundEventDescription TwoPlayerAppearEvent
			{
				get
				{
					return m_twoPlayerAppearEvent;
				}
			}

			public SoundEventDescription ThreePlayerAppearEvent
			{
				get
				{
					return m_threePlayerAppearEvent;
				}
			}

			public SoundEventDescription FourPlayerAppearEvent
			{
				get
				{
					return m_fourPlayerAppearEvent;
				}
			}
		}
		#endregion
	}
}
