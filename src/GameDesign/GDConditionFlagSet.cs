/*
 * Passes when context.Flags shares any bit with m_flag.
 */
using UnityEngine;

namespace GameDesign
{
	public class GDConditionFlagSet : GDCondition
	{
		[SerializeField]
        private GDContextFlag m_flag = GDContextFlag.CriticalHit;

		public GDConditionFlagSet()
		{
		}

		public override bool IsFulfilledInternal(ref GDContext context)
		{
            // With a multi-bit m_flag, a single matching bit is enough.
            return !((context.Flags & m_flag) == 0);
		}
	}
}
