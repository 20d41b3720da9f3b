/*
 * Draws one entrant's score as a bar whose width is score over the points limit, times the target
 * size given to SetEntrant. When the level flow enters Intro, _Update reads the points limit and
 * the most points a round can give, then triggers an immediate increment.
 * TriggerIncrementAnimation can also be called with a delay and a duration. After the delay the
 * element fires designer actions for the score change, restarts an alpha pulse, and eases the bar
 * from the current to the target score. Entrants who could reach the limit next round get a
 * looping scale pulse.
 */
using Engine;
using Engine.UI;
using Gameplay;
using UnityEngine;

namespace UI
{
	public class UiEliminationPanelScoreElement : UiControl
	{
		[SerializeField]
		private RectTransform m_rootTransform;
		/// <summary>
		/// Bar rect resized by UpdateEntrant; its position and size, cached in Awake, are the base
		/// for SetEntrant's offset and the fixed bar height.
		/// </summary>
		[SerializeField]
		private RectTransform m_trackScalarTransform;

		// cached to handle element resizing.
		private Vector2 m_initialScalarPosition = new Vector2();
		private Vector2 m_initialScalarSize = new Vector2();

		[SerializeField]
		private PotentialWinnerAnimation m_potentialWinnerAnimation = new PotentialWinnerAnimation();
		[SerializeField]
		private IncrementPulseAnimation m_incrementPulseAnimation = new IncrementPulseAnimation();
		[SerializeField]
		private ColouredElements m_colouredElements = new ColouredElements();

		private GameDesign.GDEntrantObject m_entrant;
		/// <summary>
		/// -1 means no score is shown yet; the current score takes the target value when an
		/// increment tween completes.
		/// </summary>
		private int m_currentScore = -1;
		private int m_targetScore = -1;

		private int m_pointsLimit;
		/// <summary>
		/// Most points one round can give, read at Intro; used in the potential-winner test.
		/// </summary>
		private int m_maxIncrementForEntrantCount;
		private float m_targetSize;

		private bool m_playPotentialWinnerAnim;

		private bool m_incrementAnimPlaying;
		private float m_incrementAnimTimer;
		private float m_incrementAnimOffset;
		private float m_incrementAnimDuration;

		private GameModeEliminationProperties m_properties;
		/// <summary>
		/// Reused context passed by reference to every point-change action.
		/// </summary>
		private GameDesign.GDContext m_defaultContext = new GameDesign.GDContext();
		/// <summary>
		/// Starts as Invalid so the first level flow state seen counts as a change.
		/// </summary>
		private ELevelFlowState m_cachedLevelFlowState = ELevelFlowState.Invalid;

		#region Properties
		public GameDesign.GDEntrantObject Entrant { get { return m_entrant; } }
		#endregion

		public void SetEntrant(GameDesign.GDEntrantObject entrant, float baseOffset, float targetSize)
		{
			m_entrant = entrant;
			bool active = (m_entrant != null);

			_SetActive(active);

			if(active)
			{
				// A new entrant resets score tracking and any pending increment, and clears the
				// potential-winner flag until the next increment.
				m_currentScore = -1;
				m_targetScore = -1;
				m_maxIncrementForEntrantCount = 0;

				m_playPotentialWinnerAnim = false;

				m_incrementAnimPlaying = false;
				m_incrementAnimTimer = 0.0f;

				m_properties = GameModeSpecificProperties.GetCurrentGameModeProperties() as GameModeEliminationProperties;

				m_targetSize = targetSize;

				if(m_trackScalarTransform != null)
				{
					// The offset is applied to the Awake position, so repeated calls do not add
					// up; e.g. initial x 100 with baseOffset 30 puts the bar at x 70.
					Vector3 scalarPosition = m_initialScalarPosition;
					scalarPosition.x -= baseOffset;
					m_trackScalarTransform.localPosition = scalarPosition;
				}

				Color personaColor = m_entrant.Persona.GetColorFromGameModeProperties();
				m_colouredElements.SetColour(personaColor);

				m_incrementPulseAnimation.Reset();
			}
		}

		public void TriggerIncrementAnimation(float offset, float duration)
		{
			m_incrementAnimPlaying = true;
			m_incrementAnimTimer = 0.0f;
			m_incrementAnimOffset = offset;
			m_incrementAnimDuration = duration;

			// The target stays at the current score when there is no level flow.
			m_targetScore = m_currentScore;
			LevelFlow levelFlow = LevelFlow.Instance();
			if(levelFlow != null)
			{
				m_targetScore = levelFlow.GetEntrantPoints(m_entrant);
			}

			LevelFlowElimination elimintionLevelFlow = levelFlow as LevelFlowElimination;
			if(elimintionLevelFlow != null)
			{
				if(elimintionLevelFlow.IsFinalRoundResults())
				{
					m_playPotentialWinnerAnim = false;
				}
				else
				{
					// Example: limit 10, max round points 3 and target 7 give 10 ≥ 10, so the
					// scale pulse plays; during final round results it is off.
					m_playPotentialWinnerAnim = ((m_targetScore + m_maxIncrementForEntrantCount) >= m_pointsLimit);
				}

				// A pulse that is switched off snaps back to base scale.
				if(!m_playPotentialWinnerAnim && m_potentialWinnerAnimation.IsValid())
				{
					m_potentialWinnerAnimation.Reset();
				}
			}
		}

		#region Update methods
		/// <summary>
		/// Visibility is the root's scale, one or zero; with no root transform nothing changes.
		/// </summary>
		public override void _SetActive(bool active)
		{
			if(m_rootTransform != null)
			{
				Vector3 targetScale = (active)? Vector3.one : Vector3.zero;
				m_rootTransform.localScale = targetScale;
			}
		}

		public override void _Update()
		{
			// Elements with no entrant skip the base update and all animation.
			if(m_entrant == null)
			{
				return;
			}

			base._Update();

			LevelFlow levelFlow = LevelFlow.Instance();
			if(levelFlow != null)
			{
				ELevelFlowState levelFlowState = levelFlow.CurrentState;
				if(m_cachedLevelFlowState != levelFlowState)
				{
					bool triggerInitialAnimation = false;
					// Only a change into Intro starts the initial increment.
					switch(levelFlowState)
					{
						case ELevelFlowState.Intro:
						{
							triggerInitialAnimation = true;
						}
						break;
					}

					if(triggerInitialAnimation)
					{
						LevelFlowElimination eliminationLevelFlow = levelFlow as LevelFlowElimination;
						if(eliminationLevelFlow != null)
						{
							m_pointsLimit = eliminationLevelFlow.PointsLimit;
							m_maxIncrementForEntrantCount = eliminationLevelFlow.GetMaxAvailableRoundPoints();

							float offset = 0.0f;
							float duration = 0.0f;
							// With zero offset and duration the bar snaps to the current points in
							// this same update; the timer already sits at the offset, so no
							// point-change actions fire and the pulse is not restarted.
							TriggerIncrementAnimation(offset, duration);
						}
					}

					m_cachedLevelFlowState = levelFlowState;
				}

				if(m_incrementAnimPlaying)
				{
					float previousAnimationTimer = m_incrementAnimTimer;
					m_incrementAnimTimer += Time.deltaTime;
					// The point-change step below runs only on the frame the timer first crosses
					// the offset.
					if(m_incrementAnimTimer >= m_incrementAnimOffset)
					{
						if(previousAnimationTimer < m_incrementAnimOffset)
						{
							m_incrementPulseAnimation.Reset();
							if(m_properties != null)
							{
								GameModeEliminationProperties.GameModeIndicatorEvents.EPointsIncrements increment = GameModeEliminationProperties.GameModeIndicatorEvents.EPointsIncrements.NoChange;

								// Deltas from -3 to +3 each select their own action set; any other
								// delta, zero included, uses NoChange; e.g. current 4 and target 6
								// give PlusTwo.
								int scoreIncrement = m_targetScore - m_currentScore;
								switch(scoreIncrement)
								{
									case -3:
									{
										increment = GameModeEliminationProperties.GameModeIndicatorEvents.EPointsIncrements.NegativeThree;
									}
									break;
									case -2:
									{
										increment = GameModeEliminationProperties.GameModeIndicatorEvents.EPointsIncrements.NegativeTwo;
									}
									break;
									case -1:
									{
										increment = GameModeEliminationProperties.GameModeIndicatorEvents.EPointsIncrements.NegativeOne;
									}
									break;
									case 1:
									{
										increment = GameModeEliminationProperties.GameModeIndicatorEvents.EPointsIncrements.PlusOne;
									}
									break;
									case 2:
									{
										increment = GameModeEliminationProperties.GameModeIndicatorEvents.EPointsIncrements.PlusTwo;
									}
									break;
									case 3:
									{
										increment = GameModeEliminationProperties.GameModeIndicatorEvents.EPointsIncrements.PlusThree;
									}
									break;
								}

								GameDesign.GDActionArray pointChangeActions = m_properties.GameModeIndicatorEvent.PointIncrementActions[(int)increment];
								if(pointChangeActions != null)
								{
									pointChangeActions.Execute(ref m_defaultContext);
								}
							}
						}

						float adjustedTimer = m_incrementAnimTimer - m_incrementAnimOffset;
						float tweenFactor = 1.0f;
						// A zero duration completes the tween at once.
						if(m_incrementAnimDuration > 0.0f)
						{
							tweenFactor = Engine.GenericUtils.Clamp(adjustedTimer / m_incrementAnimDuration, 0.0f, 1.0f);
						}

						if(m_trackScalarTransform != null)
						{
							UpdateEntrant(m_trackScalarTransform, tweenFactor);
						}

						// Storing the target as the current score makes the next increment ease
						// from here.
						if(tweenFactor >= 1.0f)
						{
							m_currentScore = m_targetScore;

							m_incrementAnimPlaying = false;
							m_incrementAnimTimer = 0.0f;
						}
					}
				}

				if(m_playPotentialWinnerAnim && m_potentialWinnerAnimation.IsValid())
				{
					m_potentialWinnerAnimation.Animate();
				}
				if(m_incrementPulseAnimation.IsValid())
				{
					m_incrementPulseAnimation.Animate();
				}
			}
		}

		public override void Awake()
		{
			base.Awake();

			if(m_trackScalarTransform != null)
			{
				m_initialScalarPosition = m_trackScalarTransform.localPosition;
				m_initialScalarSize = m_trackScalarTransform.sizeDelta;
			}

			// Elements start hidden until SetEntrant gives them an entrant.
			_SetActive(false);
		}

		private void UpdateEntrant(RectTransform scalarRect, float animTween)
		{
			// Proportions are of the points limit, and the width is clamped to 0..m_targetSize;
			// e.g. limit 10, current 4, target 7 and tween 0.5 give 0.4 + 0.707 × 0.3 ≈ 0.61, so a
			// target size of 200 gives a width of about 122.
			float currentProportion = (float)m_currentScore / (float)m_pointsLimit;
			float targetProportion = (float)m_targetScore / (float)m_pointsLimit;

			// Ease out.
			float scoreProportion = currentProportion + Mathf.Sin(animTween * Mathf.PI * 0.5f) * (targetProportion - currentProportion);

			float fullSize = m_targetSize;
			float targetWidth = Engine.GenericUtils.Clamp(fullSize * scoreProportion, 0.0f, fullSize);
			scalarRect.sizeDelta = new Vector2(targetWidth, m_initialScalarSize.y);
		}
		#endregion

		#region Inner classes
		[System.Serializable]
		private class ColouredElements
		{
			[SerializeField]
			private UnityEngine.UI.Image m_baseElement;
			[SerializeField]
			private UnityEngine.UI.Image m_mainBar;
			[SerializeField]
			private UnityEngine.UI.Image m_fadedBar;
			[SerializeField]
			private UnityEngine.UI.Image m_barTip;

			#region Helper methods
			/// <summary>
			/// Solid parts take the full colour, alpha included; the faded bar keeps its own alpha.
			/// </summary>
			public void SetColour(Color colour)
			{
				if(m_baseElement != null)
				{
					m_baseElement.color = colour;
				}

				if(m_mainBar != null)
				{
					m_mainBar.color = colour;
				}

				if(m_barTip != null)
				{
					m_barTip.color = colour;
				}

				if(m_fadedBar != null)
				{
					float alpha = m_fadedBar.color.a;
					Color fadedBarColor = new Color(colour.r, colour.g, colour.b, alpha);
					m_fadedBar.color = fadedBarColor;
				}
			}
			#endregion
		}

		[System.Serializable]
		private class PotentialWinnerAnimation
		{
			[SerializeField]
			private RectTransform m_animatedObject;
			[SerializeField]
			private float m_baseScale = 1.0f;
			[SerializeField]
			private float m_maxScale = 1.5f;
			[SerializeField]
			private float m_duration = 0.8f;

			private float m_animationTimer;

			#region Helper methods
			public void Reset()
			{
				m_animationTimer = 0.0f;
				if(IsValid())
				{
					m_animatedObject.localScale = new Vector3(m_baseScale, m_baseScale, m_baseScale);
				}
			}

			public bool IsValid()
			{
				return (m_animatedObject != null && m_duration > 0.0f);
			}

			public void Animate()
			{
				m_animationTimer += Time.deltaTime;
				// Subtracting whole periods keeps the timer within [0, duration); the caller
				// checks IsValid first, which ensures a positive duration so the loop ends.
				while(m_animationTimer >= m_duration)
				{
					m_animationTimer -= m_duration;
				}

				float weight = m_animationTimer / m_duration;
				float scaleAmplitude = (m_maxScale - m_baseScale) * 0.5f;
				float scale = m_baseScale + scaleAmplitude + Mathf.Cos(2.0f * Mathf.PI * weight) * scaleAmplitude;
				m_animatedObject.localScale = new Vector3(scale, scale, scale);
			}
			#endregion
		}

		[System.Serializable]
		private class IncrementPulseAnimation
		{
			[SerializeField]
			private float m_offset;
			[SerializeField]
			private UiAlphaScale m_animatedObject;
			[SerializeField]
			private float m_baseAlpha = 0.2f;
			[SerializeField]
			private float m_maxAlpha = 0.6f;
			[SerializeField]
			private float m_duration = 0.8f;

			private float m_animationTimer;
			[SerializeField]
			private AnimationCurve m_animCurve = new AnimationCurve();

			#region Helper methods
			public void Reset()
			{
				m_animationTimer = 0.0f;
				if(IsValid())
				{
					m_animatedObject.SetAlphaScale(m_baseAlpha);
				}
			}

			public bool IsValid()
			{
				return (m_animatedObject != null && m_duration > 0.0f);
			}

			public void Animate()
			{
				if(m_animationTimer < m_offset + m_duration)
				{
					m_animationTimer += Time.deltaTime;
					float offsetDelta = m_animationTimer - m_offset;
					float weight = Engine.GenericUtils.Clamp(offsetDelta / m_duration, 0.0f, 1.0f);
					float alphaScale = m_baseAlpha + m_animCurve.Evaluate(weight) * (m_maxAlpha - m_baseAlpha);
					m_animatedObject.SetAlphaScale(alphaScale);
				}
			}
			#endregion
		}
		#endregion
	}
}
