/*
 * A serializable pairing of an operator type with a right-hand value, plus a static helper that
 * applies an operator type to two floats. Perform keeps the left value as the first operand.
 */
using System;
using UnityEngine;

namespace GameDesign
{
	[Serializable]
	public class GDOperator
	{
		#region Fields
		[SerializeField]
		private float m_value;
		
		[SerializeField]
		private GDOperatorType m_operatorType = GDOperatorType.Add;
		#endregion
		
		#region Properties
 		public GDOperatorType OperatorType
		{
			get { return m_operatorType; }
			set { m_operatorType = value; }
		}
		
		public float Value
		{
			get { return m_value; }
			set { m_value = value; }
		}
		#endregion
		
		#region Public Methods
		public static float Perform(GDOperatorType operatorType, float leftValue, float rightValue)
		{
			switch (operatorType)
			{
			// Null passes the left value through unchanged and ignores the right one.
			case GDOperatorType.Null:
				return leftValue;
			case GDOperatorType.Add:
				return leftValue + rightValue;
			case GDOperatorType.Subtract:
				return leftValue - rightValue;
			case GDOperatorType.Multiply:
				return leftValue * rightValue;
			case GDOperatorType.Divide:
				// Float division by zero does not throw; for example, 1 / 0 yields positive
				// infinity.
				return leftValue / rightValue;
			}
			// Any operator type not handled above falls through to float.MaxValue.
			return float.MaxValue;
		}
		#endregion
	}
}
