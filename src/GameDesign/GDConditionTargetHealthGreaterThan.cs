/*
 * Compares the selected object's current or previous HP against a percentage of its max HP. It
 * returns true only when that HP is strictly greater.
 */
using UnityEngine;
using System;

using Engine;
namespace GameDesign
{
	[Serializable]
	[Condition("Target/Health Greater Than X%")]
	public class GDConditionTargetHealthGreaterThan : GDCondition
	{
		[Tooltip("The health % to be greater than")]
		[SerializeField]
		private float m_greaterThanThreshold;

		[Tooltip("The object to use in the health check")]
		[SerializeField]
		private GDObjectSelectorSingle m_referenceObject;

		[Tooltip("Use previous HP instead")]
		[SerializeField]
		private bool m_usePreviousHP = false;

		public override void OnEnable()
		{
			base.OnEnable();
		}

		public override bool IsFulfilledInternal(ref GDContext context)
		{
			GDObject whichObj = context.SelectObject(m_referenceObject);

			GDHealthComponent healthComp = whichObj.GetGameplayComponent<GDHealthComponent>();

			float testingHP = m_usePreviousHP ? healthComp.PreviousHP : healthComp.CurrentHP;

			// The threshold is a percent of MaxHP. With MaxHP 200 and a threshold of 25, the bound
			// is 50, so HP 51 passes and HP 50 fails.
			return testingHP > ((healthComp.MaxHP/100f)*m_greaterThanThreshold);
		}
	}
}
