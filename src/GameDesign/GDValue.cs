/*
 * Base for design values that a context can read as a vector, float, int or bool. Each getter
 * defaults to invalid with a zero result, so subclasses override only the types they produce and
 * callers must check isValid.
 */
using UnityEngine;
using Engine;

namespace GameDesign
{
    [DebugLogOptions(0xEEFF79, typeof(GDValue), ShowLog = DebugEntryManager.ShowLogMode.On, ShowTimeStamp = false, ShowHierarchyIndicator = false, ShowPropertyLayout = true)]
    [GameAsset(Category = "GameDesignValue", PrefixWithType = true, RemovePrefix = "GDValue")]
    public abstract class GDValue : GDElement
    {
        public virtual Vector3 GetValueVector3(ref GDContext context, out bool isValid)
        {
            isValid = false;

            return Vector3.zero;
        }

        public virtual float GetValueFloat(ref GDContext context, out bool isValid)
        {
            isValid = false;

            return 0.0f;
        }

        public virtual int GetValueInt(ref GDContext context, out bool isValid)
        {
            isValid = false;

            return 0;
        }

        public virtual bool GetValueBool(ref GDContext context, out bool isValid)
        {
            isValid = false;

            return false;
        }
    }
}
