/*
 * Tests whether the context's current target, or the context's own object when self-only is set,
 * is at or below a percentage of its max HP.
 */
using UnityEngine;
using System;
using Engine;
namespace GameDesign
{
	[Serializable]
	[Condition("Target/Low Health")]
	public class GDConditionTargetLowHealth : GDCondition
	{
		[Tooltip("The low HP % threshold")]
		[SerializeField]
		private float m_lowHPThreshholdasPercent;

		[Tooltip("Checks if only the calling vehicle should be check")]
		[SerializeField]
		private bool m_checkingSelfOnly;

		public override void OnEnable()
		{
			base.OnEnable();
		}

		public override bool IsFulfilledInternal(ref GDContext context)
		{
			GDObject whichObj = context.CurrentTarget;

			if (m_checkingSelfOnly == true)
			{
				whichObj = context.Self;
			}

			GDHealthComponent healthComp = whichObj.GetGameplayComponent<GDHealthComponent>();

			// The bound is inclusive. With MaxHP 80 and a threshold of 25, the bound is 20, so HP
			// 20 counts as low and HP 21 does not.
			return healthComp.CurrentHP <= ((healthComp.MaxHP/100f)*m_lowHPThreshholdasPercent);

		}
	}
}
