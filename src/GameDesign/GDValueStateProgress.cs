using UnityEngine;

namespace GameDesign
{
    public class GDValueStateProgress : GDValue
    {
        [SerializeField]
        private GDObjectSelectorSingle m_objectToTest;
        [SerializeField]
        [StateNameOnly]
        private GDState m_state;

        public override float GetValueFloat(ref GDContext context, out bool isValid)
        {
            GDObject st = context.SelectObject(m_objectToTest);
            GDStatesComponent sc = st != null ? st.GetGameplayComponent<GDStatesComponent>() : null;

            // Validity depends only on the states component being present, not on the state itself
            // being active.
            if (sc == null)
            {
                isValid = false;
                return 0.0f;
            }

            // A duration tween of 0.25 comes back as 0.75.
            isValid = true;

            // Inverts the state's duration tween, so it counts the other way.
            return 1.0f - sc.GetDurationTween(m_state);
        }
    }
}
