/*
 * Serializable settings for the billboarded laser ribbon: material, segment count, width curves,
 * UV scrolling and tiling, sprite-sheet layout and timing, color gradients, and pulse curves. The
 * values are read through getters, and CalculateFrameUVs turns a frame index into one cell of the
 * AnimationFrames grid.
 */
using UnityEngine;

namespace GameDesign
{
	[System.Serializable]
	public class GDLaserBillboardedPlaneData
	{
		[SerializeField]
		private Material m_material;
		[SerializeField]
		private int m_segmentsCount = 10;
		[SerializeField]
		private float m_width = 1.0f;
		[SerializeField]
		private AnimationCurve m_widthOverLength = AnimationCurve.Linear( 0.0f, 1.0f, 1.0f, 1.0f );
		[SerializeField]
		private AnimationCurve m_widthOverPower = AnimationCurve.Linear( 0.0f, 1.0f, 1.0f, 1.0f );

		[SerializeField]
		private float m_scrollingSpeed;
		[SerializeField]
		private AnimationCurve m_scrollingSpeedOverPower = AnimationCurve.Linear( 0.0f, 1.0f, 1.0f, 1.0f );
		[SerializeField]
		private float m_tileLength = 1.0f;


		[SerializeField]
		private GDVector2 m_animationFrames = new GDVector2( 1, 1 );
		[SerializeField]
		private bool m_flipFramesHorizontally;
		[SerializeField]
		private float m_frameAnimationDuration = 1.0f;

		[SerializeField]
		private Gradient m_colorOverLength = new Gradient();
		[SerializeField]
		private Gradient m_colorOverPower = new Gradient();

		[SerializeField]
		private float m_pulseDuration = 1.0f;
		[SerializeField]
		private AnimationCurve m_pulseAlpha = AnimationCurve.Linear( 0.0f, 1.0f, 1.0f, 1.0f );
		[SerializeField]
		private AnimationCurve m_pulseWidth = AnimationCurve.Linear( 0.0f, 1.0f, 1.0f, 1.0f );

		public Material Material
		{
			get { return m_material; }
		}

		public int SegmentsCount
		{
			get { return m_segmentsCount; }
		}

		public float Width
		{
			get { return m_width; }
		}

		public AnimationCurve WidthOverLength
		{
			get { return m_widthOverLength; }
		}

		public AnimationCurve WidthOverPower
		{
			get { return m_widthOverPower; }
		}

		public float ScrollingSpeed
		{
			get { return m_scrollingSpeed; }
		}

		public AnimationCurve ScrollingSpeedOverPower
		{
			get { return m_scrollingSpeedOverPower; }
		}

		public float TileLength
		{
			get { return m_tileLength; }
		}

		public GDVector2 AnimationFrames
		{
			get { return m_animationFrames; }
		}

		public float FrameAnimationDuration
		{
			get { return m_frameAnimationDuration; }
		}

		public Gradient ColorOverLength
		{
			get { return m_colorOverLength; }
		}

		public Gradient ColorOverPower
		{
			get { return m_colorOverPower; }
		}

		public float PulseDuration
		{
			get { return m_pulseDuration; }
		}

		public AnimationCurve PulseAlpha
		{
			get { return m_pulseAlpha; }
		}

		public AnimationCurve PulseWidth
		{
			get { return m_pulseWidth; }
		}


		/// <summary>
		/// Row and column come from the frame index, with rows counted down from the top of the
		/// grid. For a 3x2 sheet and frame 4, row = 2-1-1 = 0 and column = 1, giving uvMin = (1/3,
		/// 0) and uvMax = (2/3, 0.5). With the flip flag set, the x bounds are swapped.
		/// </summary>
		public void CalculateFrameUVs( int frame, out Vector2 uvMin, out Vector2 uvMax )
		{
			int optimizedFrame = ( m_animationFrames.Y - 1 ) - ( frame / m_animationFrames.X ); //We optimize the textures so the animation starts on bottom left and ends on top right
			// Equals frame % X, the remainder after whole rows.
			int x = ( frame - ( ( frame / m_animationFrames.X ) * m_animationFrames.X ) );


			float frameHorizontal = 1.0f / m_animationFrames.X;
			float frameVertical = 1.0f / m_animationFrames.Y;

			uvMin.x = x * frameHorizontal;
			uvMin.y = optimizedFrame * frameVertical;

			uvMax = uvMin + new Vector2( frameHorizontal, frameVertical );

			if ( m_flipFramesHorizontally )
			{
				float tmp = uvMin.x;
				uvMin.x = uvMax.x;
				uvMax.x = tmp;
			}
		}
	}
}
