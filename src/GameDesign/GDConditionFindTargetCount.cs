/*
 * Counts objects of the chosen types inside a shape placed on a selected object and compares that
 * count with a fixed number. The shape moves onto the centre object and faces its forward axis, or
 * an optional direction instead. The finder then fills a borrowed list, an optional filter trims
 * it, and the list is handed back before the result is returned. DebugDraw places the shape in a
 * similar way and draws it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Engine;


namespace GameDesign
{
    public class GDConditionFindTargetCount : GDCondition
    {
        [SerializeField]
        [Tooltip( "The object to centre the lookup AOE on." )]
        private GDObjectSelectorSingle m_centerOn;
        [SerializeField]
        [Tooltip( "The direction of the AOE. Required if the AOE isn't a sphere." )]
        private GDDirection m_direction;
        [SerializeField]
        [Tooltip( "The area that delimits where to look for targets" )]
        private GDShape m_AOE;
        [EnumFlags]
        [SerializeField]
        private GDObjectType m_objectTypes = GDObjectType.Vehicle | GDObjectType.Deployable;
        [SerializeField]
        [Tooltip( "The object to use in the findability tests" )]
        private GDObjectSelectorSingle m_referenceObject;
        [SerializeField]
        [Tooltip( "Optional filter to filter out relevant targets." )]
        private GDObjectFilter m_filter = null;
        [SerializeField]
        [Tooltip( "The comparison operator between the target count and 'Count'" )]
        private GDComparator m_targetCountIs = GDComparator.GreaterThan;
        [SerializeField]
        [Tooltip( "The value the target count is compared to" )]
        private int m_count = 0;

        public override bool IsFulfilledInternal( ref GDContext context )
        {
            GDObject obj = context.SelectObject( m_centerOn );
            if ( obj != null )
            {
                // The shape is repositioned in place, so its position and direction persist
                // between calls. With no centre object found, they keep the values from the
                // previous call.
                m_AOE.Position = obj.CachedPosition;
                m_AOE.Direction = obj.CachedForward;
            }
            // A valid direction overrides the forward axis; an invalid one leaves the forward axis
            // in place.
            if ( m_direction != null )
            {
                bool valid = false;
                Vector3 direction = m_direction.GetDirection( ref context, out valid );
                if ( valid )
                {
                    m_AOE.Direction = direction;
                }
            }

            GDModule module = GDModule.Instance();
            const int transientListCapacity = 8;
            // The list comes from the module and goes back through ReleaseGDObjectList; 8 is only
            // its starting capacity.
            List<GDObject> targetObjects = module.AcquireGDObjectList( transientListCapacity );
            GDObject referenceObject = context.SelectObject( m_referenceObject );
            // referenceObject is null when its selector finds nothing, and is passed on unchanged.
            GDObjectFinder.FindObjectsInShape( targetObjects, m_AOE, m_objectTypes, null, referenceObject );

            if ( m_filter != null )
            {
                m_filter.ApplyFilter( targetObjects, ref context );
            }

            bool result = TestCount( targetObjects.Count );

            module.ReleaseGDObjectList( targetObjects );

            return result;
        }

        /// <summary>
        /// Puts targetCount on the left of the comparison. With the default GreaterThan and count
        /// 0, any found target gives true; LessThan with count 3 accepts 0 to 2 targets.
        /// </summary>
        private bool TestCount( int targetCount )
        {
            switch ( m_targetCountIs )
            {
                case GDComparator.EqualTo:               return ( targetCount == m_count );
                case GDComparator.NotEqualTo:            return ( targetCount != m_count );
                case GDComparator.GreaterThan:           return ( targetCount > m_count );
                case GDComparator.LessThan:              return ( targetCount < m_count );
                case GDComparator.GreaterOrEqualTo:      return ( targetCount >= m_count );
                case GDComparator.LessOrEqualTo:         return ( targetCount <= m_count );
                // A comparator value not listed here yields false.
                default: return false;
            }
        }

        public override void DebugDraw( ref GDContext context )
        {
            base.DebugDraw( ref context );

            GDObject obj = context.SelectObject( m_centerOn );
            if ( obj != null )
            {
                m_AOE.Position = obj.CachedPosition;
                m_AOE.Direction = obj.CachedForward;

                // Here the direction override applies only when a centre object exists. Otherwise
                // the shape is drawn wherever it was last placed.
                if ( m_direction != null )
                {
                    bool valid = false;
                    Vector3 direction = m_direction.GetDirection( ref context, out valid );
                    if ( valid )
                    {
                        m_AOE.Direction = direction;
                    }
                }
            }

            m_AOE.Draw();
        }
    }
}
