/*
 * Tests whether a named FX is playing on one selected object, passing the name string straight to
 * that object.
 */
using UnityEngine;


namespace GameDesign
{
    public class GDConditionFXPlaying : GDCondition
    {
        [SerializeField]
        [Tooltip( "The object to test the FX on" )]
        private GDObjectSelectorSingle m_onObject;
        [SerializeField]
        [Tooltip( "The FX to check" )]
        private string m_fx = string.Empty;

        public override bool IsFulfilledInternal( ref GDContext context )
        {
            GDObject obj = context.SelectObject( m_onObject );
            if ( obj != null )
            {
                // Looks the FX up by name on each call, whereas GDConditionFXState uses a hash
                // computed in advance.
                return obj.IsFXPlaying( m_fx );
            }

            // A missing object has no FX playing, as in GDConditionFXState.
            return false;
        }
    }
}
