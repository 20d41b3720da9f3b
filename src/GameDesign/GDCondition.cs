/*
 * Base for design conditions. Subclasses implement IsFulfilledInternal, and callers use
 * IsFulfilled, which can invert that answer through the serialized m_isTrue flag.
 */
using UnityEngine;
using Engine;


namespace GameDesign
{
    [GameAsset( (int)GameAssetType.GameDesignAsset, Category = "GameDesignCondition", PrefixWithType = true, RemovePrefix = "GDCondition" )]
    [DebugLogOptions( 0xFFE322, typeof( GDCondition ), ShowLog = DebugEntryManager.ShowLogMode.On, ShowTimeStamp = false, ShowHierarchyIndicator = false, ShowPropertyLayout = true )]
    public abstract class GDCondition : GDElement
    {
        public enum GDConditionInvalidBehaviour
        {
            WarnAndReturnFalse,
            WarnAndReturnTrue,
            IgnoreAndReturnTrue,
            IgnoreAndReturnFalse
        }

        [SerializeField]
        private bool m_isTrue = true;

        public abstract bool IsFulfilledInternal( ref GDContext context );

        public bool IsFulfilled( ref GDContext context )
        {
            // With m_isTrue false the answer is negated: an internal true gives false, and an
            // internal false gives true.
            return ( m_isTrue == IsFulfilledInternal( ref context ) );
        }
    }
}
