/*
 * Checks whether a named FX on one selected object is playing or stopped. The FX component is
 * looked up by a hash of its name, and that hash is refreshed whenever the asset is deserialized.
 */
using UnityEngine;
using Engine;


namespace GameDesign
{
    public class GDConditionFXState : GDCondition
    {
        public enum EFXState
        {
            IsPlaying,
            IsStopped
        }

        [SerializeField]
        [Tooltip( "The object to check the FX on" )]
        private GDObjectSelectorSingle m_onObject;
        [SerializeField]
        [Tooltip( "The FX to test" )]
        private string m_fx = string.Empty;
        [SerializeField]
        [Tooltip( "What to test on the FX" )]
        private EFXState m_state;

        private int m_nameHash;

        public override bool IsFulfilledInternal( ref GDContext context )
        {
            GDObject obj = context.SelectObject( m_onObject );
            if ( obj != null )
            {
                GDFX fx = obj.GetFXComponent( m_nameHash );
                if ( fx != null )
                {
                    // A missing object or FX returns false for both states, so IsStopped does not
                    // hold for an FX that cannot be found.
                    return ( m_state == EFXState.IsPlaying ) ? fx.IsPlaying : !fx.IsPlaying;
                }

                return false;
            }

            return false;
        }

        public override void OnAfterDeserialize()
        {
            base.OnAfterDeserialize();
            // Hashing here keeps the hash in step with the name as last loaded, so checks do not
            // hash the string each time.
            m_nameHash = HashUtils.HashString( m_fx );
        }

        public override void OnBeforeSerialize()
        {
            base.OnBeforeSerialize();
        }
    }
}
