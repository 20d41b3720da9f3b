/*
 * Base for design elements that resolve a transform from a context, reporting through isValid
 * whether the result can be used.
 */
using UnityEngine;
using Engine;

namespace GameDesign
{
    [DebugLogOptions(0xEEFF79, typeof(GDTransform), ShowLog = DebugEntryManager.ShowLogMode.On, ShowTimeStamp = false, ShowHierarchyIndicator = false, ShowPropertyLayout = true)]
    [GameAsset(Category = "GameDesignTransform", PrefixWithType = true, RemovePrefix = "GDTransform")]
    public abstract class GDTransform : GDElement
    {
        public abstract GenericTransform GetTransform(ref GDContext context, out bool isValid);
    }
}
