/*
 * A serializable value with a type tag and three slots (float, int and bool), of which the tag
 * selects one. Readers check Type before using a slot. Every field is read-only through
 * properties, so values come only from serialized data.
 */
using System;
using UnityEngine;

namespace GameDesign
{
	[Serializable]
	public class GDNumericalValue
	{
		#region Fields
		[SerializeField, Tooltip("The type of the value")]
		private EType m_type;
		
		[SerializeField, Tooltip("The value to compare it to")]
		private float m_floatValue;
		
		[SerializeField, Tooltip("The value to compare it to")]
		private int m_intValue;
		
		[SerializeField, Tooltip("The value to compare it to")]
		private bool m_boolValue;
		#endregion
		
		#region Properties
		public EType Type
		{
			get { return m_type; }
		}
		
		public float FloatValue
		{
			get { return m_floatValue; }
		}
		
		public int IntValue
		{
			get { return m_intValue; }
		}
		
		public bool BoolValue
		{
			get { return m_boolValue; }
		}
		#endregion
		
		#region Public Methods
		public enum EType
		{
			Float,
			Int,
			Bool,
		}
		#endregion
	}
}
