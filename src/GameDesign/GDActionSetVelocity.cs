/*
 * Sets the velocity of each selected object to a fixed speed along a direction worked out per
 * object. Execute makes each object the context's current object in turn, so the direction can be
 * resolved relative to it. It skips objects whose direction is invalid, then restores the caller's
 * current object and releases the selection list.
 */
using System.Collections.Generic;
using UnityEngine;


namespace GameDesign
{
    public class GDActionSetVelocity : GDPhysicalAction
    {
        [SerializeField]
        [Tooltip("The object set the speed of")]
        private GDObjectSelectorAny m_objectToPush = GDObjectSelectorAny.CurrentTarget;
        [SerializeField]
        [Tooltip("The direction the object will be pushed in")]
        private GDDirection m_direction;
        [SerializeField]
        [Tooltip("The speed the object will be set to")]
        private float m_speed;

        public override void Execute( ref GDContext context )
        {
            List<GDObject> objectsToPush = context.SelectObjects( m_objectToPush );
            GDObject currentObject = context.CurrentObject;

            for ( int i = 0; i < objectsToPush.Count; i++ )
            {
                context.CurrentObject = objectsToPush[i];

                bool valid;
                Vector3 direction = m_direction.GetDirection( ref context, out valid );
                if ( valid )
                {
                    // The velocity is speed times direction: speed 10 and direction (0,1,0) give
                    // (0,10,0), and a longer direction vector scales the result too.
                    objectsToPush[i].SetVelocity( m_speed * direction, ref context );
                }
            }

            context.CurrentObject = currentObject;
            context.ReleaseSelectedObjects( objectsToPush );
        }
    }
}
