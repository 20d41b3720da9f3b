/*
 * A condition whose internal test returns true in every context.
 */
using UnityEngine;


namespace GameDesign
{
    public class GDConditionAlways : GDCondition
    {
        public override bool IsFulfilledInternal( ref GDContext context )
        {
            return true;
        }
    }
}
