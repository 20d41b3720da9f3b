/*
 * Serializable depth-of-field settings: aperture shape and orientation, focus and plane distances,
 * near and far blur radii, boost amounts, and texture bokeh parameters. Initialise clears the blur
 * visualisation flag and fills two cached tables of blur directions, four for the octagonal
 * aperture and three for the hexagonal one, each rotated by ApertureOrientation. The renderer
 * reads these tables through the two getters. Until Initialise runs, every entry is a zero vector.
 */
using System;
using UnityEngine;



namespace Engine.Graphics
{

	[Serializable]
	public class PostProcessSetting_DepthOfField : PostProcessSetting
	{


		/// <summary>
		/// Upper bound for the near and far blur radius sliders.
		/// </summary>
		private const float c_maxBlur = 35f;


		// Setting Properties
		//---------------------------------------------------------------


		public PostProcessEffect_DepthOfField.EComplexity Complexity;
		public PostProcessEffect_DepthOfField.EApertureShape ApertureShape;
		[Range(0, 180)]
		public float ApertureOrientation;
		public bool UseBokehTexture;

		// Depth Functions
		[Range(0, 1)]
		public float FocusRange = 0.9f;
		[Range(0, 1)]
		public float FocusPlane = 0.225f;
		public bool OverrideFocusPlaneAtRunTime = true;
		[Range(0, 1)]
		public float FarPlane = 1f;
		[Range(0, 1)]
		public float NearPlane;
		[Range(0, c_maxBlur)]
		public float NearRadius = 20f;
		[Range(0, c_maxBlur)]
		public float FarRadius = 20f;
		[Range(0, 1)]
		public float NearBoostAmount;
		[Range(0, 1)]
		public float FarBoostAmount;
		[Range(0.5f, 4f)]
		public float BoostPoint = 0.75f;
		[Range(0, 32)]
		public float FocusStops = 5f;

		// Texture Based
		[Range(0.01f, 5)]
		public float TextureBokehScale = 1f;
		[Range(0.01f, 100)]
		public float TextureBokehIntensity = 50f;
		[Range(0.01f, 50)]
		public float TextureBokehThreshold = 2f;
		[Range(0.01f, 1)]
		public float TextureBokehSpawnHeuristic = 0.15f;
		public Texture2D BokehTexture;

		// Runtime Data
		[NonSerialized]
		public GenericTransform FocusTransform;
		/// <summary>
		/// Orientation in degrees used for the last table build, so an unchanged angle can skip the
		/// rebuild.
		/// </summary>
		private float m_lastApertureDirection;
		public bool VisualiseBlurriness;
		/// <summary>
		/// Filled by CalculateBokehDirections; the valid index range is 0 to 3 here and 0 to 2 for
		/// the hexagonal table.
		/// </summary>
		private Vector4[] m_bokehDirection_Octagonal = new Vector4[4];
		private Vector4[] m_bokehDirection_Hexagonal = new Vector4[3];


		//===============================================================


		// Shared Interface
		//---------------------------------------------------------------


		public override void Initialise()
		{
			VisualiseBlurriness = false;
			CalculateBokehDirections(true);
		}


		//===============================================================


		// Rendering Specific Interface
		//---------------------------------------------------------------


		public Vector4 GetBokehDirection_Octagonal(int index)
		{
			// An index outside 0 to 3 throws IndexOutOfRangeException.
			return m_bokehDirection_Octagonal[index];
		}


		//===============================================================


		public Vector4 GetBokehDirection_Hexagonal(int index)
		{
			return m_bokehDirection_Hexagonal[index];
		}


		//===============================================================


		// Calculation
		//---------------------------------------------------------------


		private void CalculateBokehDirections(bool force)
		{
			// Returns early unless forced or the orientation differs from the last build.
			// Initialise passes true, so the tables are always filled on start.
			if (!force && Math.Abs(m_lastApertureDirection - ApertureOrientation) < float.Epsilon)
				return;

			m_lastApertureDirection = ApertureOrientation;
			float rotation = ApertureOrientation * Mathf.Deg2Rad;

			// Base directions at half length: 0°, 90° and the two diagonals, where 0.5 × cos 45° ≈
			// 0.353553. Only x and y are rotated later, so z and w keep these values.
			m_bokehDirection_Octagonal[0] = new Vector4(0.5f, 0.0f, 0f, 0);
			m_bokehDirection_Octagonal[1] = new Vector4(0.0f, 0.5f, 1f, 0);
			m_bokehDirection_Octagonal[2] = new Vector4(-0.353553f, 0.353553f, 1f, 0);
			m_bokehDirection_Octagonal[3] = new Vector4(0.353553f, 0.353553f, 1f, 0);

			// Three directions at 0°, 60° and -60°, for example 0.5 × cos 60° = 0.25 and 0.5 × sin
			// 60° ≈ 0.433013.
			m_bokehDirection_Hexagonal[0] = new Vector4(0.5f, 0.0f, 0f, 0);
			m_bokehDirection_Hexagonal[1] = new Vector4(0.25f, 0.433013f, 1f, 0);
			m_bokehDirection_Hexagonal[2] = new Vector4(0.25f, -0.433013f, 1f, 0);

			// At an orientation of 0 the base vectors are kept as they are. At 90°, cosine is
			// about 0 and sine is 1, so (0.5, 0) becomes about (0, 0.5).
			if (rotation > float.Epsilon)
			{
				float cosine = Mathf.Cos(rotation);
				float sine = Mathf.Sin(rotation);

				Rotate2D(ref m_bokehDirection_Octagonal[0], cosine, sine);
				Rotate2D(ref m_bokehDirection_Octagonal[1], cosine, sine);
				Rotate2D(ref m_bokehDirection_Octagonal[2], cosine, sine);
				Rotate2D(ref m_bokehDirection_Octagonal[3], cosine, sine);

				Rotate2D(ref m_bokehDirection_Hexagonal[0], cosine, sine);
				Rotate2D(ref m_bokehDirection_Hexagonal[1], cosine, sine);
				Rotate2D(ref m_bokehDirection_Hexagonal[2], cosine, sine);
			}
		}


		//===============================================================


		private void Rotate2D(ref Vector4 vec, float cosine, float sine)
		{
			// Copies the vector first so the new y uses the original x, not the already rotated
			// one.
			Vector4 v = vec;
			vec.x = (v.x * cosine) - (v.y * sine);
			vec.y = (v.x * sine) + (v.y * cosine);
		}
	}

}
