/*
 * Reads a modification value from a selected object, falling back to the modification's default.
 */
using UnityEngine;

namespace GameDesign
{
    public class GDValueModification : GDValue
    {
        [Tooltip("The object we want to test the state on")]
        [SerializeField]
        private GDObjectSelectorSingle m_whichObject;
        [SerializeField]
        private GDModification m_modification = GDModification.FiringRateMultiplier;

        public override float GetValueFloat(ref GDContext context, out bool isValid)
        {
            GDObject obj = context.SelectObject(m_whichObject);

            // Valid whenever the object and its modifications exist, even when the modification
            // isn't enabled, in which case the default is returned; without them the default is
            // still returned but marked invalid.
            if (obj != null && obj.Modifications != null)
            {
                isValid = true;
                float modificationValue;
                if (obj.Modifications.IsEnabled(m_modification, out modificationValue))
                {
                    return modificationValue;
                }
            }
            else
            {
                isValid = false;
            }

            return GDModificationSetup.GetDefaultValue(m_modification);
        }
    }
}
