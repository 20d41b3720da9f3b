/*
 * Finds a state's instance in a selected object's states component and reports its duration since
 * activation. The null checks chain through object, component and instance, so any missing link
 * ends in the invalid zero return.
 */
using UnityEngine;

namespace GameDesign
{
    public class GDValueStateDuration : GDValue
    {
        [SerializeField]
        private GDObjectSelectorSingle m_objectToTest;
        [SerializeField]
        [StateNameOnly]
        private GDState m_state;

        public override float GetValueFloat(ref GDContext context, out bool isValid)
        {
            GDObject st = context.SelectObject(m_objectToTest);
            // A missing object, states component or state instance gives invalid.
            GDStatesComponent sc = st != null ? st.GetGameplayComponent<GDStatesComponent>() : null;

            isValid = true;

            GDStateInstance si = sc != null ? sc.GetStateInstance(m_state) : null;
            if (si != null)
            {
                isValid = true;
                return si.DurationSinceActivation;
            }

            isValid = false;
            return 0.0f;
        }
    }
}
