/*
 * Abstract asset whose subclasses compute a direction from a context and report through isValid
 * whether the result can be used.
 */
using UnityEngine;

namespace GameDesign
{
[Engine.GameAsset((int)GameAssetType.GameDesignAsset)]
[Engine.DebugLogOptions((int)Engine.DebugFilterType.Direction, typeof(GDDirection))]
public abstract class GDDirection : GDElement
{
    public abstract Vector3 GetDirection(ref GDContext context, out bool isValid);
}
}
