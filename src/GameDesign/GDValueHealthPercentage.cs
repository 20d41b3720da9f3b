/*
 * Reports a selected object's health as a percentage of its maximum, invalid when the object or
 * its health component is missing.
 */
using UnityEngine;

namespace GameDesign
{
    public class GDValueHealthPercentage : GDValue
    {
        [SerializeField]
        private GDObjectSelectorSingle m_objectToTest;

        public override float GetValueFloat(ref GDContext context, out bool isValid)
        {
            GDObject st = context.SelectObject(m_objectToTest);
            if (st != null)
            {
                GDHealthComponent hc = st.GetGameplayComponent<GDHealthComponent>();
                if (hc != null)
                {
                    isValid = true;
                    // Scaled to 0–100, e.g. 30 of 120 HP gives 25.
                    return (hc.CurrentHP * 100.0f) / hc.MaxHP;
                }
            }

            isValid = false;
            return 0.0f;
        }
    }
}
