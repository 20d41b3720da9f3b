/*
 * Abstract asset base; each subclass turns its serialized settings into a runtime
 * GDLocatorInstance through CreateInstance.
 */
using Engine;
using UnityEngine;

namespace GameDesign
{
    [GameAsset(8, PrefixWithType = true, RemovePrefix = "GDLocator", Category = "GameDesignLocator")]
    public abstract class GDLocator : GDElement
    {
        public abstract GDLocatorInstance CreateInstance();
    }
}
