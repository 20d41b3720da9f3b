/*
 * Drives the results panel shown between elimination rounds. Open sizes the window for the entrant
 * count, gives each entrant a pill with the local lead moved to the first pill, and starts an
 * opening transition. Close starts the reverse transition. CustomUpdate, which the owner must call
 * each frame with a time step, advances both transitions and ticks the occupied pills. The
 * background and the pill group each have their own Animator progress bar, offset and duration,
 * and a transition ends only when both are done. TriggerIncrementAnimations staggers the score
 * pulses across the occupied pills.
 */
using Player;
using UnityEngine;
using Engine.UI;

namespace UI
{
	public class EliminationResultsPanel : UiControl
	{
		/// <summary>
		/// Cycle is Off, TransitionOn, On, TransitionOff, Off; only Open enters TransitionOn and
		/// only Close enters TransitionOff.
		/// </summary>
		public enum EState
		{
			Off = 0,
			TransitionOn,
			On,
			TransitionOff,
		}

		/// <summary>
		/// Pill slot reserved for the local lead persona; whoever sits in lobby slot 0 is moved to
		/// the local lead's lobby slot instead.
		/// </summary>
		private const int c_localLeadPillIndex = 0;

		[SerializeField]
		private EliminationResultsPillArray m_pills;
		[SerializeField]
		private AudioEvents m_audioEvents = new AudioEvents();
		[SerializeField]
		private AnimationProperties m_animatedPanelProperties = new AnimationProperties();
		[SerializeField]
		private WindowHeights m_panelHeights = new WindowHeights();
		[SerializeField]
		private AnimationProperties m_animatedPillGroupProperties = new AnimationProperties();

		/// <summary>
		/// Lobby slot of the local lead captured by Open, or -1 when there is none; -1 turns off
		/// the slot swap.
		/// </summary>
		private int m_localLeadLobbyIndex = -1;
		/// <summary>
		/// Time spent in the current transition; zeroed on each state change, except when Close
		/// interrupts an opening transition.
		/// </summary>
		private float m_stateTimer;
		private EState m_animationState;

		/// <summary>
		/// Progress-bar behaviours fetched from the two Animators by Open; CustomUpdate uses them
		/// unchecked, since the transition states are reachable only after Open found both.
		/// </summary>
		private GameDesign.GDAnimationBehaviourProgressBar m_panelAnimation;
		private GameDesign.GDAnimationBehaviourProgressBar m_pillsAnimation;

		#region Properties
		public EState State { get { return m_animationState; } }
		#endregion

		#region Helper methods
		public void Open()
		{
			bool valid = true;
			// The lookup is retried on each Open until both behaviours are found, and each bar it
			// finds starts at zero progress; if either is missing, valid stays false and the panel
			// drops to Off instead of opening.
			if(m_panelAnimation == null || m_pillsAnimation == null)
			{
				m_panelAnimation = m_animatedPanelProperties.Animation.GetBehaviour<GameDesign.GDAnimationBehaviourProgressBar>();
				m_pillsAnimation = m_animatedPillGroupProperties.Animation.GetBehaviour<GameDesign.GDAnimationBehaviourProgressBar>();

				if(m_panelAnimation != null)
				{
					m_panelAnimation.Progress = 0.0f;
				}
				else
				{
					valid = false;
				}

				if(m_pillsAnimation != null)
				{
					m_pillsAnimation.Progress = 0.0f;
				}
				else
				{
					valid = false;
				}
			}

			PersonaManager personaManager = PersonaManager.Instance();
			GameLobbyGroup lobbyGroup = personaManager.GameLobby;

			Gameplay.LevelFlowElimination levelFlow = Gameplay.LevelFlow.Instance() as Gameplay.LevelFlowElimination;
			// Opening also needs an elimination level flow and a game lobby; without them a panel
			// in any state other than Off is forced to Off, with no audio and no transition.
			if(valid && levelFlow != null && lobbyGroup != null)
			{
				m_stateTimer = 0.0f;
				m_animationState = EState.TransitionOn;

				if(m_audioEvents.OnOpenActions != null)
				{
					GameDesign.GDContext context = new GameDesign.GDContext();
					m_audioEvents.OnOpenActions.Execute(ref context);
				}

				// Height comes from the designer-set table for the entrant count, e.g. four
				// entrants use the four-player height; only the vertical size changes.
				if(m_panelHeights.PanelTransform != null)
				{
					Gameplay.EntrantSystem entrantSystem = Gameplay.EntrantSystem.Instance();
					int entrantCount = entrantSystem.GetEntrantCount();

					float windowHeight = m_panelHeights.GetResultsWindowHeight(entrantCount);
					Vector2 windowSize = m_panelHeights.PanelTransform.sizeDelta;
					windowSize.y = windowHeight;
					m_panelHeights.PanelTransform.sizeDelta = windowSize;
				}

				Persona localLeadPersona = PersonaManager.Instance().LocalLeadPersona;
				if(localLeadPersona != null)
				{
					m_localLeadLobbyIndex = localLeadPersona.GetDAO<DAOLobby>().LobbyIndex;
				}
				else
				{
					m_localLeadLobbyIndex = -1;
				}

				Gameplay.EntrantSystem system = Gameplay.EntrantSystem.Instance();
				int entrants = system.GetEntrantCount();
				int pillCount = m_pills.Length;
				// Every pill is cleared first, so pills with no entrant this round stay hidden
				// (SetEntrant(null) scales them to zero).
				for(int i = 0; i < pillCount; ++i)
				{
					m_pills[i].SetEntrant(null);
				}

				for(int i = 0; i < entrants; ++i)
				{
					GameDesign.GDEntrantObject entrant = system.GetEntrant(i);
					DAOLobby entrantLobby = entrant.Persona.GetDAO<DAOLobby>();

					// Swap slots so the local lead takes pill 0 and whoever sat in lobby slot 0
					// moves to the local lead's lobby slot. If there is no local lead, nothing is
					// swapped.
					int index = entrantLobby.LobbyIndex;
					// Example: local lead in lobby slot 2, so the entrant in slot 0 goes to pill
					// 2, the local lead goes to pill 0, and the others keep their slot; a local
					// lead already in slot 0 maps back to 0.
					if(index == c_localLeadPillIndex && m_localLeadLobbyIndex != -1)
					{
						index = m_localLeadLobbyIndex;
					}
					else if(entrant.Persona.IsLocalLead)
					{
						index = c_localLeadPillIndex;
					}

					// Entrants whose slot lies beyond the pill array are not shown.
					if(index < pillCount)
					{
						m_pills[index].SetEntrant(entrant);
					}
				}
			}
			else if(m_animationState != EState.Off)
			{
				m_stateTimer = 0.0f;
				m_animationState = EState.Off;
			}
		}

		public void Close()
		{
			bool playCloseAudioEvent = false;
			// Close from Off only zeroes the timer and from TransitionOff does nothing; the close
			// audio plays only when an open or opening panel starts to close.
			switch(m_animationState)
			{
				case EState.Off :
				{
					m_stateTimer = 0.0f;
				}
				break;
				case EState.On :
				{
					playCloseAudioEvent = true;
					m_stateTimer = 0.0f;
					m_animationState = EState.TransitionOff;
				}
				break;
				case EState.TransitionOn:
				{
					playCloseAudioEvent = true;
					// An interrupted opening starts the close part-way by setting the timer to the
					// time the opening still had left; e.g. panel offset 0 and duration 0.5 with
					// pills offset 0.2 and duration 0.5 give 0.7, so closing at 0.3 sets the timer
					// to 0.4.
					float animationTimeRemaining = Mathf.Max(m_animatedPanelProperties.Offfset + m_animatedPanelProperties.Duration, m_animatedPillGroupProperties.Offfset + m_animatedPillGroupProperties.Duration);
					m_stateTimer = animationTimeRemaining - m_stateTimer;
					m_animationState = EState.TransitionOff;
				}
				break;
			}

			if(playCloseAudioEvent && m_audioEvents.OnCloseActions != null)
			{
				GameDesign.GDContext context = new GameDesign.GDContext();
				m_audioEvents.OnCloseActions.Execute(ref context);
			}
		}

		public void CustomUpdate(float timeStep)
		{
			// Transitions advance by the caller's timeStep, while pills advance on Time.deltaTime
			// in their own update.
			switch(m_animationState)
			{
				case EState.TransitionOn:
				{
					bool endTransition = true;

					m_stateTimer += timeStep;

					//Panel background transition
					float bgTransitionPercentage = Engine.GenericUtils.Clamp((m_stateTimer - m_animatedPanelProperties.Offfset) / m_animatedPanelProperties.Duration, 0.0f, 1.0f);
					m_panelAnimation.Progress = bgTransitionPercentage;
					endTransition &= (bgTransitionPercentage >= 1.0f);

					//pill element transition
					float pillsTransitionPercentage = Engine.GenericUtils.Clamp((m_stateTimer - m_animatedPillGroupProperties.Offfset) / m_animatedPillGroupProperties.Duration, 0.0f, 1.0f);
					m_pillsAnimation.Progress = pillsTransitionPercentage;
					endTransition &= (pillsTransitionPercentage >= 1.0f);

					// On is reached only when both the background and the pills are fully shown.
					if(endTransition)
					{
						m_animationState = EState.On;
						m_stateTimer = 0.0f;
					}
				}
				break;
				case EState.TransitionOff:
				{
					bool endTransition = true;

					m_stateTimer += timeStep;

					//Panel background transition
					float bgTransitionPercentage = Engine.GenericUtils.Clamp((m_stateTimer + m_animatedPanelProperties.Offfset) / m_animatedPanelProperties.Duration, 0.0f, 1.0f);
					m_panelAnimation.Progress = 1.0f - bgTransitionPercentage;
					endTransition &= (bgTransitionPercentage >= 1.0f);

					//pill element transition
					float pillsTransitionPercentage = Engine.GenericUtils.Clamp((m_stateTimer + m_animatedPillGroupProperties.Offfset) / m_animatedPillGroupProperties.Duration, 0.0f, 1.0f);
					m_pillsAnimation.Progress = 1.0f - pillsTransitionPercentage;
					endTransition &= (pillsTransitionPercentage >= 1.0f);

					if(endTransition)
					{
						m_animationState = EState.Off;
						m_stateTimer = 0.0f;
					}
				}
				break;
			}

			// Occupied pills are ticked in every state, including Off.
			int pillCount = m_pills.Length;
			for(int i = 0; i < pillCount; ++i)
			{
				if(m_pills[i] != null && m_pills[i].Entrant != null)
				{
					m_pills[i].CustomUpdate();
				}
			}
		}

		/// <summary>
		/// The offset advances only across occupied pills; with InitialOffset 0.5 and
		/// IncrementOffset 0.25, occupied pills 0, 1 and 3 start after 0.5, 0.75 and 1.0.
		/// </summary>
		public void TriggerIncrementAnimations(GameModeEliminationIndicator.IncrementAnimProperties properties)
		{
			int pillLength = m_pills.Length;
			float offset = properties.InitialOffset;
			for(int i = 0; i < pillLength; ++i)
			{
				if(m_pills[i] != null && m_pills[i].Entrant != null)
				{
					m_pills[i].TriggerIncrementAnimation(offset, properties.IncrementDuration);
					offset += properties.IncrementOffset;
				}
			}
		}
		#endregion

		#region Inner classes
		/// <summary>
		/// Designer-set Animator plus the delay and length of one part of the transition, in the
		/// same units as the time step.
		/// </summary>
		[System.Serializable]
		private class AnimationProperties
		{
			[SerializeField]
			private Animator m_animator;
			[SerializeField]
			private float m_offset;
			[SerializeField]
			private float m_duration;

			public Animator Animation { get { return m_animator; } }
			public float Offfset { get { return m_offset; } }
			public float Duration { get { return m_duration; } }
		}

		[System.Serializable]
		private class WindowHeights
		{
			[SerializeField]
			private RectTransform m_panelTransform;
			[SerializeField]
			private float m_twoPlayerHeight = 50.0f;
			[SerializeField]
			private float m_threePlayerHeight = 50.0f;
			[SerializeField]
			private float m_fourPlayerHeight = 50.0f;
			[SerializeField]
			private float m_fivePlayerHeight = 50.0f;
			[SerializeField]
			private float m_sixPlayerHeight = 50.0f;

			#region Properties
			public RectTransform PanelTransform { get { return m_panelTransform; } }
			#endregion

			#region Helper methods
			/// <summary>
			/// Counts outside 2–6, such as 1 or 7, fall back to the six-player height.
			/// </summary>
			public float GetResultsWindowHeight(int entrantCount)
			{
				float windowHeight = m_sixPlayerHeight;
				switch(entrantCount)
				{
					case 2 :
					{
						windowHeight = m_twoPlayerHeight;
					}
					break;
					case 3 :
					{
						windowHeight = m_threePlayerHeight;
					}
					break;
					case 4 :
					{
						windowHeight = m_fourPlayerHeight;
					}
					break;
					case 5 :
					{
						windowHeight = m_fivePlayerHeight;
					}
					break;
					case 6 :
					{
						windowHeight = m_sixPlayerHeight;
					}
					break;
				}
				return windowHeight;
			}
			#endregion
		}

		/// <summary>
		/// Each action array runs with a fresh context when the panel starts opening or starts
		/// closing.
		/// </summary>
		[System.Serializable]
		private class AudioEvents
		{
			[SerializeField]
			private GameDesign.GDActionArray m_onOpenActions = new GameDesign.GDActionArray();
			[SerializeField]
			private GameDesign.GDActionArray m_onCloseActions = new GameDesign.GDActionArray();

			public GameDesign.GDActionArray OnOpenActions { get { return m_onOpenActions; } }
			public GameDesign.GDActionArray OnCloseActions { get { return m_onCloseActions; } }
		}
		#endregion
	}
}
