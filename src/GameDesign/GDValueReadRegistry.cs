/*
 * Reads a float or int from a selected object's register under a fixed key.
 */
using UnityEngine;

namespace GameDesign
{
    public class GDValueReadRegistry : GDValue
    {
        [SerializeField]
        private GDObjectSelectorSingle m_objectToReadFrom;
        [SerializeField]
        private string m_registryKey = string.Empty;

        public override float GetValueFloat(ref GDContext context, out bool isValid)
        {
            GDObject go = context.SelectObject(m_objectToReadFrom);
            if (go != null)
            {
                isValid = true;
                // Validity depends only on the object being found, not on whether the key is
                // present in its register.
                return go.GetRegisterValueFloat(m_registryKey, 0.0f);
            }

            isValid = false;
            return 0.0f;
        }

        public override int GetValueInt(ref GDContext context, out bool isValid)
        {
            GDObject go = context.SelectObject(m_objectToReadFrom);
            if (go != null)
            {
                isValid = true;
                return go.GetRegisterValueInt(m_registryKey, 0);
            }

            isValid = false;
            return 0;
        }
    }
}
