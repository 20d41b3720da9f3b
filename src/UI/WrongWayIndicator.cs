/*
 * Shows a wrong-way warning during race and tutorial-race play, fading its text in while the local
 * lead vehicle's race flow asks for it and fading it out afterwards. Each _Update recomputes
 * whether the warning is needed and moves a timer toward the fade duration or toward zero, using
 * timer divided by duration as the text's alpha.
 */
using UnityEngine;
using UnityEngine.UI;
using Gameplay;
using GameDesign;
using Engine;
using Engine.UI;

namespace UI
{
	public class WrongWayIndicator : UiControl
	{
		[SerializeField]
		private UiText m_wrongWayIndicator;
		[SerializeField]
		private float m_wrongWayFadeDuration = 0.8f;
		private bool m_wrongWayRequired = false;
		private float m_wrongWayTimer = 0.0f;

		public WrongWayIndicator()
		{
		}



		public override void Awake()
		{
			base.Awake();
		}



		public void OnRestart()
		{
			m_wrongWayRequired = false;
			m_wrongWayTimer = 0.0f;
		}



		public override void _Update()
		{
			base._Update();

			// Reset every update, so the warning is wanted only while a race flow reports it in
			// the current frame.
			m_wrongWayRequired = false;

			LevelFlow levelFlow = LevelFlow.Instance();

			EGameMode gameMode = LevelLoadingContext.Instance().GameMode;

			if(gameMode == EGameMode.Race || gameMode == EGameMode.TutorialRace)
			{

				if(levelFlow != null && levelFlow.CurrentState == ELevelFlowState.Playing)
				{
					GDVehicleObject vehicle = EntrantSystem.Instance().LocalLeadEntrant.Vehicle;

					if(vehicle != null && vehicle.IsValid)
					{
						GDPlayerFlowComponent vehiclePlayerFlow = vehicle.Entrant.PlayerFlow;

						if(vehiclePlayerFlow != null)
						{
							PlayerFlow playerFlow = vehiclePlayerFlow.PlayerFlow;

							if(playerFlow.CurrentState == EPlayerFlowState.Playing)
							{
								PlayerFlowRace playerFlowRace = playerFlow as PlayerFlowRace;
								if(playerFlowRace != null)
								{
									m_wrongWayRequired = playerFlowRace.ShowWrongWayWarning();
								}

								PlayerFlowTutorialRace playerFlowTutorialRace = playerFlow as PlayerFlowTutorialRace;
								if(playerFlowTutorialRace != null)
								{
									m_wrongWayRequired = playerFlowTutorialRace.ShowWrongWayWarning();
								}
                            }
						}
					}
				}
			}

			bool wrongWayVisible = false;

			if(m_wrongWayRequired == true)
			{
				wrongWayVisible = true;

				// For example, with a duration of 0.8 and a frame time of 0.2, alpha goes 0.25,
				// 0.5, 0.75, then 1.0, after which the timer stops changing.
				if(m_wrongWayTimer < m_wrongWayFadeDuration)
				{
					m_wrongWayTimer += Time.deltaTime;
					GenericUtils.Clamp(m_wrongWayTimer, 0.0f, m_wrongWayFadeDuration);

					float alpha = m_wrongWayTimer/m_wrongWayFadeDuration;

					Color color = m_wrongWayIndicator.color;
					color.a = alpha;
					m_wrongWayIndicator.color = color;
				}
			}
			else if(m_wrongWayTimer > 0.0f)
			{
				wrongWayVisible = true;

				m_wrongWayTimer -= Time.deltaTime;
				GenericUtils.Clamp(m_wrongWayTimer, 0.0f, m_wrongWayFadeDuration);

				float alpha = m_wrongWayTimer/m_wrongWayFadeDuration;

				Color color = m_wrongWayIndicator.color;
				color.a = alpha;
				m_wrongWayIndicator.color = color;
			}

			// Turns the text off only when the warning is not needed and the timer has reached
			// zero.
			m_wrongWayIndicator._SetActive(wrongWayVisible);
		}
	}
}
