/*
 * Tests the owner's gameplay pad against a threshold, either with one signed axis or with two axes
 * combined into a stick length. The pad is read from the context's owner on every call, and the
 * result is false when there is no owner or the owner has no pad. The input module is looked up
 * once and kept in a field, but the test itself reads only the pad.
 */
using UnityEngine;
using Engine;
namespace GameDesign
{
	[Condition("Input/PadAxis")]
	public class GDConditionPadAxis : GDConditionInputActive
	{
		[SerializeField]
		[Tooltip("The X axis. Can be the same as the Y axis.")]
		private CommonGamePad.CommonAxes m_xAxis = CommonGamePad.CommonAxes.AXIS_RIGHT_STICK_X;

		[Tooltip("The Y axis. Can be the same as the X axis.")]
		[SerializeField]
		private CommonGamePad.CommonAxes m_yAxis = CommonGamePad.CommonAxes.AXIS_RIGHT_STICK_Y;

		/// <summary>
		/// The same threshold serves both modes, and the inspector limits it to [-1,1].
		/// </summary>
		[SerializeField]
		[Tooltip("The condition will be true when the amplitude of the axis is greater than this value. Axis values are within [-1,1]")]
		[Range(-1.0f, 1.0f)]
		private float m_valueGreaterThan;

		public CommonGamePad.CommonAxes XAxis
		{
			get
			{
				return m_xAxis;
			}
		}
		public CommonGamePad.CommonAxes YAxis
		{
			get
			{
				return m_yAxis;
			}
		}

		public float ThresholdValue
		{
			get
			{
				return m_valueGreaterThan;
			}
		}


		#region Gameplay Members
		/// <summary>
		/// Filled on the first evaluation and never cleared, so later calls skip the lookup.
		/// </summary>
		private GameInputModule m_inputModule;

		public override bool IsFulfilledInternal(ref GDContext context)
		{
			if (m_inputModule == null)
			{
				m_inputModule = GameManager.Instance().GetGameModule<GameInputModule>();
			}

			bool result = false;
			GDEntrantObject owner = context.Owner;
			if (owner != null)
			{
				CommonGamePad gamePad = owner.GameplayGamePad();
				if (gamePad != null)
				{
					// With one axis chosen twice, the signed value is compared directly. A pull
					// toward negative never passes a positive threshold: a value of -0.8 against
					// 0.5 is false. A negative threshold lets a resting stick pass: 0 > -0.2 is
					// true.
					if (m_xAxis == m_yAxis)
					{
						float axisValue = gamePad.GetAxisValue(m_xAxis);
						result = (axisValue > m_valueGreaterThan);
					}
					else
					{
						float xAxisValue = gamePad.GetAxisValue(m_xAxis);
						float yAxisValue = gamePad.GetAxisValue(m_yAxis);
						// Squared lengths avoid a square root; a threshold of 0.5 needs x*x+y*y >
						// 0.25. Squaring also drops the threshold's sign.
						result = (xAxisValue * xAxisValue + yAxisValue * yAxisValue) > (m_valueGreaterThan * m_valueGreaterThan);
					}
				}
			}
			return result;
		}
		#endregion
	}
}
