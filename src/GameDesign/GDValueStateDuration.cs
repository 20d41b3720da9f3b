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
            // The object and states component are assumed present; only a missing state instance
            // gives invalid.
            GDStatesComponent sc = st.GetGameplayComponent<GDStatesComponent>();

            isValid = true;

            GDStateInstance si = sc.GetStateInstance(m_state);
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
