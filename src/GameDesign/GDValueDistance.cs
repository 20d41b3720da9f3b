/*
 * Measures the straight-line distance between two selected objects, by default ending at the
 * current target; either object missing gives invalid zero.
 */
using UnityEngine;

namespace GameDesign
{
    public class GDValueDistance : GDValue
    {
        [SerializeField]
        private GDObjectSelectorSingle m_from;
        [SerializeField]
        private GDObjectSelectorSingle m_to = GDObjectSelectorSingle.CurrentTarget;
        [SerializeField]
        private bool m_makeFlat;

        public override float GetValueFloat(ref GDContext context, out bool isValid)
        {
            GDObject oFrom = context.SelectObject(m_from);
            GDObject oTo = context.SelectObject(m_to);

            if (oFrom != null && oTo != null)
            {
                isValid = true;

                Vector3 vFrom = oFrom.CachedPosition;
                Vector3 vTo = oTo.CachedPosition;

                // Flattening zeroes both heights first, so (0,3,0) to (4,0,0) gives 4 instead of
                // 5.
                if (m_makeFlat)
                {
                    vFrom.y = 0.0f;
                    vTo.y = 0.0f;
                }

                return Vector3.Magnitude(vTo - vFrom);
            }

            isValid = false;
            return 0.0f;
        }
    }
}
