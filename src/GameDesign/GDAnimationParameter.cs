/*
 * Holds one serialized animator parameter (bool, float, int or trigger) and pushes it onto an
 * Animator. The name is hashed once, after deserialization. Set then uses that cached hash with
 * the setter that matches the stored type.
 */
using System;
using UnityEngine;

namespace GameDesign
{
	[Serializable]
	public class GDAnimationParameter : ISerializationCallbackReceiver
	{
		#region Fields
		[SerializeField]
		private EType m_type;
		
		[SerializeField]
		private string m_parameterName = string.Empty;
		
		/// <summary>
		/// Not serialized. OnAfterDeserialize fills it from m_parameterName, so Set never hashes
		/// the string itself.
		/// </summary>
		private int m_parameterHash;
		
		
		/// <summary>
		/// Stored as an enum rather than a bool. Set turns it back into a bool by comparing it with
		/// True.
		/// </summary>
		[SerializeField]
		private EBoolValue m_boolValue = EBoolValue.True;
		
		[SerializeField]
		private float m_floatValue = 1.0f;
		
		[SerializeField]
		private int m_intValue = 1;
		#endregion

		#region Properties
		#endregion
		
		#region Public Methods
		public enum EType
		{
			Bool,
			Float,
			Int,
			Trigger,
		}

		public GDAnimationParameter(bool value)
		{
			m_type = EType.Bool;
			m_boolValue = value ? EBoolValue.True : EBoolValue.False;
		}
		
		public GDAnimationParameter(float value)
		{
			m_type = EType.Float;
			m_floatValue = value;
		}
		
		public GDAnimationParameter(int value)
		{
			m_type = EType.Int;
			m_intValue = value;
		}
		
		/// <summary>
		/// The parameterless constructor makes a trigger, which carries no value.
		/// </summary>
		public GDAnimationParameter()
		{
			m_type = EType.Trigger;
		}
		
		public void OnAfterDeserialize()
		{
			m_parameterHash = Animator.StringToHash(m_parameterName);
		}
		
		public void OnBeforeSerialize()
		{
		}

		public void Set(Animator animator)
		{
			switch(m_type)
			{
				case EType.Bool:
		     	{
					animator.SetBool(m_parameterHash, m_boolValue == EBoolValue.True);
					break;
				}
				case EType.Float:
		     	{
					animator.SetFloat(m_parameterHash, m_floatValue);
					break;
				}
				case EType.Int:
		     	{
					animator.SetInteger(m_parameterHash, m_intValue);
					break;
				}
				case EType.Trigger:
		     	{
					animator.SetTrigger(m_parameterHash);
					break;
				}
			}
		}
		#endregion
		
		#region Private Methods
		private enum EBoolValue
		{
			False=0,
			True=1,
		}
		#endregion
	}
}
