/*
 * Shows the victim half of a kill feed row. AttachEntrant tints the row's images in the entrant's
 * team colour and hands the entrant to the details widget. UpdateComponent is driven by the
 * message's elapsed timer, from which it derives an icon pop-in scale and a highlight fade, so
 * both animations depend only on that timer.
 */
using System;
using Engine;
using Engine.UI;
using GameDesign;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
	public class KillFeedVictim : UiControl
	{
		[SerializeField]
		private KillFeedEntrantDetails m_entrantDetails = null;

		[Serializable]
		private class IconAnimation
		{
			[SerializeField]
			private RectTransform m_scaleTransform = null;

			[SerializeField]
			private float m_startOffset = 1.0f;

			[SerializeField]
			private float m_duration = 1.0f;

			public RectTransform ScaleTransform { get { return m_scaleTransform; } }
			public float StartOffset { get { return m_startOffset; } }
			public float Duration { get { return m_duration; } }
		}
		[SerializeField]
		private IconAnimation m_iconAnimation = new IconAnimation();

		[Serializable]
		private class HighlightAnimation
		{
			[SerializeField]
			private UiAlphaScale m_alphaScalar = null;

			[SerializeField]
			private float m_finalAlpha = 0.4f;

			[SerializeField]
			private float m_startOffset = 1.0f;

			[SerializeField]
			private float m_duration = 1.0f;

			public UiAlphaScale AlphaScalar { get { return m_alphaScalar; } }
			public float FinalAlpha { get { return m_finalAlpha; } }
			public float StartOffset { get { return m_startOffset; } }
			public float Duration { get { return m_duration; } }
		}
		[SerializeField]
		private HighlightAnimation m_highlightAnimation = new HighlightAnimation();

		[SerializeField]
		private ImageArray m_colouredElements = new ImageArray(3);

		/// <summary>
		/// Null until AttachEntrant is given an entrant, and set back to null by Reset.
		/// </summary>
		private GDEntrantObject m_attachedEntrant = null;


		public GDEntrantObject AttachedEntrant { get { return m_attachedEntrant; } }

		public void AttachEntrant(GDEntrantObject entrant)
		{
			m_attachedEntrant = entrant;

			if (m_entrantDetails != null)
				m_entrantDetails.AttachEntrant(entrant);

			// With a null entrant the tint loop is skipped, so the images keep whatever colour
			// they last had.
			if (m_attachedEntrant != null)
			{
				Color entrantColor = m_attachedEntrant.Team.GetColor();

				for (int i = m_colouredElements.Length, iter = 0; iter != i; ++iter)
				{
					if (m_colouredElements[iter] != null)
					{
						// Only the RGB comes from the team; each image keeps its own alpha so
						// authored transparency survives the tint.
						entrantColor.a = m_colouredElements[iter].color.a;

						m_colouredElements[iter].color = entrantColor;
					}
				}
			}
		}
		public void Reset()
		{
			AttachEntrant(null);
		}

		public void UpdateComponent(KillFeedMessage message)
		{
			if (m_entrantDetails != null)
				m_entrantDetails.UpdateComponent(message);

			if (m_iconAnimation != null)
			{
				float animTimeAlpha = 0.0f;
				// Elapsed time past StartOffset as a 0–1 fraction of Duration, eased with a
				// quarter sine: StartOffset 1, Duration 1, timer 1.5 gives 0.5 and a scale of
				// sin(π/4) ≈ 0.71, so the icon grows quickly and settles at 1.
				float animTimer = message.MessageTimer - m_iconAnimation.StartOffset;
				animTimeAlpha = GenericUtils.Clamp(animTimer / m_iconAnimation.Duration, 0.0f, 1.0f);
				float iconScale = Mathf.Sin((animTimeAlpha * Mathf.PI) * 0.5f);
				m_iconAnimation.ScaleTransform.localScale = new Vector3(iconScale, iconScale, 1.0f);
			}

			if (m_highlightAnimation != null)
			{
				float animTimeAlpha = 0.0f;
				float animTimer = message.MessageTimer - m_highlightAnimation.StartOffset;
				// Same 0–1 progress as the icon, but passed on linearly as the alpha scale.
				animTimeAlpha = GenericUtils.Clamp(animTimer / m_highlightAnimation.Duration, 0.0f, 1.0f);
				if (m_highlightAnimation.AlphaScalar != null)
					m_highlightAnimation.AlphaScalar.SetAlphaScale(animTimeAlpha);
			}
		}
	}
}
