/*
 * Compares the dot product of two directions resolved from the context against a threshold using a
 * chosen comparator. It fails when either direction cannot be resolved.
 */
using UnityEngine;


namespace GameDesign
{
    public class GDConditionDotProduct : GDCondition
    {
        [SerializeField]
        private GDDirection m_direction1;
        [SerializeField]
        private GDDirection m_direction2;
        [SerializeField]
        private float m_value;
        [SerializeField]
        private GDComparator m_comparator = GDComparator.GreaterThan;

        public override bool IsFulfilledInternal( ref GDContext context )
        {
            bool valid1 = false;
            bool valid2 = false;
            Vector3 direction1 = m_direction1.GetDirection( ref context, out valid1 );
            Vector3 direction2 = m_direction2.GetDirection( ref context, out valid2 );
            if ( valid1 && valid2 )
            {
                // For unit vectors the dot product is the cosine of the angle between them. At 60
                // degrees it is 0.5, which fails GreaterThan against a value of 0.7.
                float dot = Vector3.Dot( direction1, direction2 );
                return GDUtils.Compare( m_comparator, dot, m_value );
            }
            return false;
        }
    }
}
