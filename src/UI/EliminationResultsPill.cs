/*
 * Shows one player row of the elimination results. SetEntrant fills the row with an entrant's
 * name, title, avatar, last-round score icon and persona colour, or hides the row by scaling its
 * root to zero when given null. A score pulse plays once when the entrant is set, and
 * TriggerIncrementAnimation schedules it to replay after a delay. The owner must call CustomUpdate
 * each frame to advance both.
 */
using Engine.UI;
using Gameplay;
using UnityEngine;

namespace UI
{
	public class EliminationResultsPill : UiControl
	{
		[SerializeField]
		private RectTransform m_rootTransform;
		[SerializeField]
		private UiText m_nameText;
		[SerializeField]
		private UiText m_titleText;
		[SerializeField]
		private UiImage m_scoreIcon;
		[SerializeField]
		private PlayerAvatar m_avatar;
		[SerializeField]
		private IncrementPulseAnimation m_incrementPulseAnimation = new IncrementPulseAnimation();
		[SerializeField]
		private ImageArray m_colouredElements = new ImageArray(1);

		private GameDesign.GDEntrantObject m_entrant;
		private bool m_incrementAnimPlaying;
		private float m_incrementAnimTimer;
		private float m_incrementAnimOffset;

		#region Properties
		public GameDesign.GDEntrantObject Entrant { get { return m_entrant; } }
		#endregion

		public void SetEntrant(GameDesign.GDEntrantObject entrant)
		{
			m_entrant = entrant;

			Vector3 targetScale = Vector3.zero;
			bool active = (m_entrant != null);
			if(active)
			{
				targetScale = Vector3.one;

				// A new entrant cancels any pending delayed pulse.
				m_incrementAnimPlaying = false;
				m_incrementAnimTimer = 0.0f;

				m_nameText.text = entrant.Persona.GetName();

				m_titleText.text = entrant.Persona.GetDAO<Player.DAOPlayerCustomisation>().GetTitleLoctag();
				m_avatar.SetPlatformId(entrant.Persona.PlatformID);
				LevelFlowElimination levelFlow = Gameplay.LevelFlow.Instance() as LevelFlowElimination;
				if(levelFlow != null)
				{
					UiProperties uiProperties = GameUiModule.Instance().UIProperties;

					// The icon reflects the points the entrant gained last round; if no icon
					// exists for that score, the icon is hidden.
					int score = levelFlow.GetEntrantLastIncrement(entrant);
					Sprite scoreIcon = uiProperties.EliminationProperties.GetScoreIcon(score);

					m_scoreIcon._SetActive(scoreIcon != null);
					m_scoreIcon.sprite = scoreIcon;
				}
				else
				{
					m_scoreIcon._SetActive(false);
				}

				Color c = m_entrant.Persona.GetColorFromGameModeProperties();
				int colouredElements = m_colouredElements.Length;
				for(int i = 0; i < colouredElements; ++i)
				{
					if(m_colouredElements[i] != null)
					{
						// Each coloured image keeps its own alpha and takes only the persona's
						// RGB.
						c.a = m_colouredElements[i].color.a;
						m_colouredElements[i].color = c;
					}
				}

				m_incrementPulseAnimation.Reset();
			}

			if(m_rootTransform != null)
			{
				m_rootTransform.localScale = targetScale;
			}
		}

		#region Update methods
		/// <summary>
		/// Only the delay is stored; the pulse runs for its own designer-set duration.
		/// </summary>
		public void TriggerIncrementAnimation(float offset, float duration)
		{
			m_incrementAnimPlaying = true;
			m_incrementAnimTimer = 0.0f;
			m_incrementAnimOffset = offset;
		}

		public void CustomUpdate()
		{
			if(m_incrementAnimPlaying)
			{
				m_incrementAnimTimer += Time.deltaTime;
				// Once the delay has passed, resetting the pulse restarts it from base alpha.
				if(m_incrementAnimTimer >= m_incrementAnimOffset)
				{
					m_incrementPulseAnimation.Reset();
					m_incrementAnimPlaying = false;
				}
			}

			if(m_incrementPulseAnimation.IsValid())
			{
				m_incrementPulseAnimation.Animate();
			}
		}
		#endregion

		#region Inner classes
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
				// A zero or negative duration turns the pulse off, which also keeps the weight
				// division in Animate away from zero.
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

	/// <summary>
	/// Serializable array of pills whose size is handed to the base ExtendedArray.
	/// </summary>
	[System.Serializable]
	public class EliminationResultsPillArray : Engine.ExtendedArray<EliminationResultsPill>
	{
		#region Constructor methods
		public EliminationResultsPillArray(int size) : base(size) { }
		#endregion
	}
}
