/*
 * Reports how many stacks a stacking state has on a selected object.
 */
using UnityEngine;

namespace GameDesign
{
    public class GDValueStateStack : GDValue
    {
        [SerializeField]
        private GDObjectSelectorSingle m_objectToTest;
        [SerializeField]
        [StateNameOnly]
        private GDStateStack m_state;

        public override int GetValueInt(ref GDContext context, out bool isValid)
        {
            GDObject go = context.SelectObject(m_objectToTest);
            if (go != null)
            {
                GDStatesComponent sc = go.GetGameplayComponent<GDStatesComponent>();
                if (sc != null)
                {
                    GDStateStackInstance si = sc.GetStateInstance(m_state) as GDStateStackInstance;
                    // An instance that exists but is inactive gives invalid rather than zero
                    // stacks, and the cast rejects instances that aren't stack instances.
                    if (si != null && si.IsActive)
                    {
                        isValid = true;
                        return si.StackCount;
                    }
                }
            }

            isValid = false;
            return 0;
        }
    }
}
