/*
 * Compares a value read from the context against either a second context-read value or a fixed
 * typed constant, using the configured comparator. With a parametric value set, it tries float,
 * then int, then bool. Each stage reads the other value first and the tested value second, and
 * returns at the first stage where both reads are valid and the comparator is handled. Without a
 * parametric value, the constant's own type picks a single stage. Any path that finds no valid
 * pair ends false.
 */
using UnityEngine;

using System;
using Engine;
using Gameplay;

namespace GameDesign
{
		[Condition("Value/Compare")]
		public class GDConditionValue : GDCondition 
		{
			[SerializeField]
			[Tooltip("The value to test")]
			private GDValue m_isValue;

			[SerializeField]
			private GDComparator m_comparisonOperator;

			[SerializeField]
			[Tooltip("The value to compare it to (if parametric value is null)")]
			private GDNumericalValue m_value = new GDNumericalValue();

			[SerializeField]
			[Tooltip("The value to compare it to (parametric)")]
			private GDValue m_parametricValue;

			public override bool IsFulfilledInternal(ref GDContext context)
			{

				// With no tested value, nothing is read and the result is false.
				if (m_isValue == null)
				{
					return false;
				}

				// The parametric value takes precedence, and the constant m_value is ignored
				// whenever it is set.
				if (m_parametricValue != null)
				{
					bool svalid;
					// Float is tried first, so a pair valid as floats never reaches the int or
					// bool stage. For example, 2.5 against 2 with GreaterThan returns true here.
					float otherFValue = m_parametricValue.GetValueFloat(ref context, out svalid);
					if (svalid == true)
					{
						bool fValid;
						float isFValue = m_isValue.GetValueFloat(ref context, out fValid);
						if (fValid == true)
						{
							switch (m_comparisonOperator)
							{
								case GDComparator.EqualTo:
									return isFValue == otherFValue;
								case GDComparator.NotEqualTo:
									return isFValue != otherFValue;
								case GDComparator.GreaterThan:
									return isFValue > otherFValue;
								case GDComparator.LessThan:
									return isFValue < otherFValue;
								case GDComparator.GreaterOrEqualTo:
									return isFValue >= otherFValue;
								case GDComparator.LessOrEqualTo:
									return isFValue <= otherFValue;
								default:
									// An unhandled comparator breaks out and falls through to the
									// int stage.
									break;
							}
						}
					}

					// svalid is reused from the float stage. This point is reached when either
					// float read was invalid or the comparator was not matched.
					int otherIValue = m_parametricValue.GetValueInt(ref context, out svalid);
					if (svalid == true)
					{
						bool fValid;
						int isIValue = m_isValue.GetValueInt(ref context, out fValid);
						if (fValid == true)
						{
							switch (m_comparisonOperator)
							{
								case GDComparator.EqualTo:
									return isIValue == otherIValue;
								case GDComparator.NotEqualTo:
									return isIValue != otherIValue;
								case GDComparator.GreaterThan:
									return isIValue > otherIValue;
								case GDComparator.LessThan:
									return isIValue < otherIValue;
								case GDComparator.GreaterOrEqualTo:
									return isIValue >= otherIValue;
								case GDComparator.LessOrEqualTo:
									return isIValue <= otherIValue;
								default:
								
									break;
							}
						}
					}


					// Bool is the last stage. If its reads are also invalid, control drops to the
					// final false.
					bool otherBValue = m_parametricValue.GetValueBool(ref context, out svalid);
					if (svalid == true)
					{
						bool fValid;
						bool isBValue = m_isValue.GetValueBool(ref context, out fValid);
						if (fValid == true)
						{
							switch (m_comparisonOperator)
							{
								case GDComparator.EqualTo:
									return isBValue == otherBValue;
								case GDComparator.NotEqualTo:
									return isBValue != otherBValue;
								case GDComparator.GreaterThan:
									// Booleans are ordered false < true, so GreaterThan holds only
									// for true against false.
									return isBValue == true && otherBValue == false;
								case GDComparator.LessThan:
									// LessThan holds only for false against true.
									return isBValue == false && otherBValue == true;
								case GDComparator.GreaterOrEqualTo:
									return true;
							    case GDComparator.LessOrEqualTo:
									return true;
								default:
									break;
							}
						}
					}
				}
				else
				{
					// The constant's stored type selects exactly one read, with no fallback. A
					// Float constant calls only GetValueFloat, even if the tested value would be
					// valid as an int.
					switch (m_value.Type)
					{
						case GDNumericalValue.EType.Float:
							{
								bool fValid;
								float isFValue = m_isValue.GetValueFloat(ref context, out fValid);
								if (fValid)
								{
									switch (m_comparisonOperator)
									{
										case GDComparator.EqualTo:
											return isFValue == m_value.FloatValue;
										case GDComparator.NotEqualTo:
											return isFValue != m_value.FloatValue;
										case GDComparator.GreaterThan:
											return isFValue > m_value.FloatValue;
										case GDComparator.LessThan:
											return isFValue < m_value.FloatValue;
										case GDComparator.GreaterOrEqualTo:
											return isFValue >= m_value.FloatValue;
										case GDComparator.LessOrEqualTo:
											return isFValue <= m_value.FloatValue;
										default:
											break;
									}
								}
							}
							// An invalid read or an unmatched comparator breaks out of the outer
							// switch to the final false.
							break;

						case GDNumericalValue.EType.Int:
							{
								bool iValid;
								int isIValue = m_isValue.GetValueInt(ref context, out iValid);
								if (iValid)
								{
									switch (m_comparisonOperator)
									{
										case GDComparator.EqualTo:
											return isIValue == m_value.IntValue;
										case GDComparator.NotEqualTo:
											return isIValue != m_value.IntValue;
										case GDComparator.GreaterThan:
											return isIValue > m_value.IntValue;
										case GDComparator.LessThan:
											return isIValue < m_value.IntValue;
										case GDComparator.GreaterOrEqualTo:
											return isIValue >= m_value.IntValue;
										case GDComparator.LessOrEqualTo:
											return isIValue <= m_value.IntValue;
										default:
											break;
									}
								}
							}
							// Same as the float case: anything not returned above ends false.
							break;

						case GDNumericalValue.EType.Bool:
							{
								bool bValid;
								bool isBValue = m_isValue.GetValueBool(ref context, out bValid);
								if (bValid)
								{
									switch (m_comparisonOperator)
									{
										case GDComparator.EqualTo:
											return isBValue == m_value.BoolValue;
										case GDComparator.NotEqualTo:
											return isBValue != m_value.BoolValue;
										case GDComparator.GreaterThan:
											//Describes boolean logic table. IE Is true > false is true.
											return isBValue == true && m_value.BoolValue == false;
										case GDComparator.LessThan:
											// Mirrors the parametric bool stage, so only false
											// against true passes.
											return isBValue == false && m_value.BoolValue == true;
										case GDComparator.GreaterOrEqualTo:
											return true;
										case GDComparator.LessOrEqualTo:
											return true;
										default:
											break;
									}
								}
							}
							break;

						// An unrecognised constant type reads nothing.
						default:
							break;
					}
				}
				// Shared end for every path that did not return a comparison result.
				return false;
			}
		}
}
