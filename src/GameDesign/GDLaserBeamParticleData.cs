/*
 * Serializable settings for laser beam particles: material, emit source, emission rate, pool size,
 * lifetime, size, speed, sprite-sheet animation, color and pulse curves. Fields stored as
 * GDRandomFloat or GDRandomInt are exposed through getters that call GetValue on every read
 * instead of caching a result. Curves and gradients are returned as the stored references, so
 * edits through a getter change these settings. CalculateFrameUVs maps a frame index to one cell
 * of the AnimationFrames grid. The horizontal flip flag has no getter and reaches callers only
 * through that method.
 */
using UnityEngine;

namespace GameDesign
{
	[System.Serializable]
	public class GDLaserBeamParticleData
	{
		public enum EEmitSource
		{
			Start,
			End
		}

		[SerializeField]
		private Material m_material;
		[SerializeField]
		private EEmitSource m_emitFrom;
		[SerializeField]
		private bool m_moveProportionally;
		[SerializeField]
		private float m_baseProportionalLength = 50.0f;
		[SerializeField]
		private bool m_onlyEmitWhenHasTarget;
		[SerializeField]
		private GDRandomFloat m_emissionFrequency = new GDRandomFloat(1.0f, 1.0f);

		/// <summary>
		/// The pool built from this data creates exactly this many particles up front and never
		/// grows past it.
		/// </summary>
		[SerializeField]
		private int m_maxParticleCount = 10;

		[SerializeField]
		private GDRandomFloat m_lifeTime = new GDRandomFloat(0.0f, 0.0f);


		[SerializeField]
		private GDRandomFloat m_size = new GDRandomFloat(1.0f, 1.0f);
		[SerializeField]
		private AnimationCurve m_sizeOverLifetime = AnimationCurve.Linear(0.0f, 1.0f, 1.0f, 1.0f);
		[SerializeField]
		private AnimationCurve m_sizeOverPower = AnimationCurve.Linear(0.0f, 1.0f, 1.0f, 1.0f);


		[SerializeField]
		private GDRandomFloat m_speed = new GDRandomFloat(1.0f, 1.0f);
		[SerializeField]
		private AnimationCurve m_speedOverLifetime = AnimationCurve.Linear(0.0f, 1.0f, 1.0f, 1.0f);
		[SerializeField]
		private AnimationCurve m_speedOverPower = AnimationCurve.Linear(0.0f, 1.0f, 1.0f, 1.0f);


		/// <summary>
		/// X is the number of columns and Y the number of rows of the sprite sheet. Both must be
		/// nonzero, since CalculateFrameUVs divides by them.
		/// </summary>
		[SerializeField]
		private GDVector2 m_animationFrames = new GDVector2(1, 1);
		[SerializeField]
		private bool m_flipFramesHorizontally;
		[SerializeField]
		private bool m_randomizeStartFrame;
		/// <summary>
		/// Defaults to a straight ramp from 0 to 1 over the particle's life.
		/// </summary>
		[SerializeField]
		private AnimationCurve m_framesOverLifetime = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, 1.0f);


		[SerializeField]
		private GDRandomInt m_cycles = new GDRandomInt(1, 1);


		[SerializeField]
		private Gradient m_colorOverLifetime = new Gradient();
		[SerializeField]
		private Gradient m_colorOverPower = new Gradient();


		[SerializeField]
		private GDRandomFloat m_pulseDuration = new GDRandomFloat(1.0f, 1.0f);
		[SerializeField]
		private AnimationCurve m_pulseAlpha = AnimationCurve.Linear(0.0f, 1.0f, 1.0f, 1.0f);
		[SerializeField]
		private AnimationCurve m_pulseSize = AnimationCurve.Linear(0.0f, 1.0f, 1.0f, 1.0f);

		public Material Material
		{
			get { return m_material; }
		}

		public EEmitSource EmitFrom
		{
			get { return m_emitFrom; }
		}

		public bool MoveProportionally
		{
			get { return m_moveProportionally; }
		}

		public float BaseProportionalLength
		{
			get { return m_baseProportionalLength; }
		}

		public bool OnlyEmitWhenHasTarget
		{
			get { return m_onlyEmitWhenHasTarget; }
		}

		/// <summary>
		/// Each read samples GetValue again, so a caller that needs one consistent value must read
		/// it once and keep it.
		/// </summary>
		public float EmissionFrequency
		{
			get { return m_emissionFrequency.GetValue(); }
		}

		public int MaxParticleCount
		{
			get { return m_maxParticleCount; }
		}

		public float LifeTime
		{
			get { return m_lifeTime.GetValue(); }
		}

		public float Size
		{
			get { return m_size.GetValue(); }
		}

		public AnimationCurve SizeOverLifetime
		{
			get { return m_sizeOverLifetime; }
		}

		public AnimationCurve SizeOverPower
		{
			get { return m_sizeOverPower; }
		}

		public float Speed
		{
			get { return m_speed.GetValue(); }
		}

		public AnimationCurve SpeedOverLifetime
		{
			get { return m_speedOverLifetime; }
		}

		public AnimationCurve SpeedOverPower
		{
			get { return m_speedOverPower; }
		}

		public GDVector2 AnimationFrames
		{
			get { return m_animationFrames; }
		}

		public bool RandomizeStartFrame
		{
			get { return m_randomizeStartFrame; }
		}

		public AnimationCurve FramesOverLifetime
		{
			get { return m_framesOverLifetime; }
		}

		public int Cycles
		{
			get { return m_cycles.GetValue(); }
		}

		public Gradient ColorOverLifetime
		{
			get { return m_colorOverLifetime; }
		}

		public Gradient ColorOverPower
		{
			get { return m_colorOverPower; }
		}

		public float PulseDuration
		{
			get { return m_pulseDuration.GetValue(); }
		}

		public AnimationCurve PulseAlpha
		{
			get { return m_pulseAlpha; }
		}

		public AnimationCurve PulseSize
		{
			get { return m_pulseSize; }
		}

		/// <summary>
		/// Converts a frame index into a UV rectangle inside an X-by-Y sprite sheet. With a 4x4
		/// sheet, frame 5 gives row 4-1-1 = 2, column 5%4 = 1, so uvMin = (0.25, 0.5).
		/// </summary>
		public void CalculateFrameUVs( int frame, out Vector2 uvMin, out Vector2 uvMax )
		{
			int optimizedFrame = (m_animationFrames.Y - 1) - (frame / m_animationFrames.X); //We optimize the textures so the animation starts on bottom left and ends on top right
			// The column is the remainder after removing whole rows. A frame outside 0 to X*Y-1
			// gives a row or column outside the sheet, so callers must keep frame in that range.
			int x = (frame % m_animationFrames.X);


			// Size of one cell in UV units. For example, 4 columns and 2 rows give 0.25 by 0.5.
			float frameHorizontal = 1.0f / m_animationFrames.X;
			float frameVertical = 1.0f / m_animationFrames.Y;

			uvMin.x = x * frameHorizontal;
			uvMin.y = optimizedFrame * frameVertical;

			uvMax = uvMin + new Vector2( frameHorizontal, frameVertical );

			// Swapping the x bounds makes uvMin.x larger than uvMax.x, so anything that
			// interpolates from min to max reads the cell mirrored.
			if ( m_flipFramesHorizontally )
			{
				float tmp = uvMin.x;
				uvMin.x = uvMax.x;
				uvMax.x = tmp;
			}
		}
	}
}
