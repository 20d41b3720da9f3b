using UnityEngine;

namespace GameDesign
{
    public class GDValueLapCount : GDValue
    {
        [SerializeField]
        private GDObjectSelectorSingle m_objectToTest;

        public override int GetValueInt(ref GDContext context, out bool isValid)
        {
            // Always reports valid; the object and its progress component are assumed to exist.
            GDObject st = context.SelectObject(m_objectToTest);
            GDProgressComponent pc = st.GetGameplayComponent<GDProgressComponent>();

            isValid = true;
            return (pc.Lap);
        }
    }
}
