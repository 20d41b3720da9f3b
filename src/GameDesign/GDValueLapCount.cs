/*
 * Reads the lap number from a selected object's progress component as an int.
 */
using UnityEngine;

namespace GameDesign
{
    public class GDValueLapCount : GDValue
    {
        [SerializeField]
        private GDObjectSelectorSingle m_objectToTest;

        public override int GetValueInt(ref GDContext context, out bool isValid)
        {
            // Reports invalid when the object or its progress component is missing.
            GDObject st = context.SelectObject(m_objectToTest);
            // A missing object short-circuits to a null component, so one null check covers both
            // cases.
            GDProgressComponent pc = st != null ? st.GetGameplayComponent<GDProgressComponent>() : null;

            if (pc == null)
            {
                isValid = false;
                return 0;
            }

            isValid = true;
            return (pc.Lap);
        }
    }
}
