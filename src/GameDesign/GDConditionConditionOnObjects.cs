/*
 * Selects a set of objects, narrows them with an optional filter and an optional list of
 * positions, and runs a condition array against each remaining object. Each tested object becomes
 * the context's current object while its conditions run. In And mode every tested object must
 * pass; in Or mode the first passing object ends the test. The position list is parsed from text
 * after deserialization, not on each check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


namespace GameDesign
{
    [Serializable]
    public class GDConditionConditionOnObjects : GDCondition
    {
        public enum LogicFunction
        {
            And,
            Or
        }
        [SerializeField]
        [Tooltip( "The object(s) affected by that action" )]
        private GDObjectSelectorAny m_affectedObjects = GDObjectSelectorAny.IntersectingObjects;
        [SerializeField]
        [Tooltip( "Optional filter. Keeps only objects that match it." )]
        private GDObjectFilter m_filter = null;
        [SerializeField]
        [Tooltip( "Act only on specific indices, after filtering. Format is a,b,c.... Indices start at 0. Leave empty ignore." )]
        private string m_filterByIndex = string.Empty;
        private HashSet<int> m_filterIndices; // Maps m_filterByIndex into an actual collection of integers.
        [Engine.ExtendedArrayColour( 0x9BDDDB )]
        [SerializeField]
        [Tooltip( "Actions called once for each object that made it through the filter. Use 'Current Object' to access those objects in subsequent actions." )]
        private GDConditionArray m_conditionsOnEachObject = new GDConditionArray( 0 );
        [SerializeField]
        private LogicFunction m_logicFunction = LogicFunction.Or;

        /// <summary>
        /// Returns the parsed set held by this condition, or null when no index text has been
        /// parsed.
        /// </summary>
        public HashSet<int> FilterIndices
        {
            get { return m_filterIndices; }
        }

        /// <summary>
        /// Rebuilds m_filterIndices from the comma-separated text, so "0,2" yields {0, 2}. When the
        /// text is empty the set is not touched; with no earlier value it stays null, which turns
        /// index filtering off.
        /// </summary>
        public override void OnAfterDeserialize()
        {
            base.OnAfterDeserialize();

            if ( m_filterByIndex.Length > 0 )
            {
                string[] splitIndices = m_filterByIndex.Split( ',' );
                int sizeOfSplitIndices = splitIndices.Length;

                // Text that is not empty but has no parsable entry still creates an empty set.
                // Every object is then skipped, so And yields true and Or yields false.
                m_filterIndices = new HashSet<int>();
                for ( int i = 0; i < sizeOfSplitIndices; ++i )
                {
                    // Empty entries or text, as in "1,,2" or "1, x", are skipped.
                    int index;
                    if ( int.TryParse( splitIndices[i], out index ) )
                    {
                        // Duplicates such as "1,1" collapse into one entry. " 2" parses because
                        // TryParse accepts surrounding whitespace. Negative values are stored but
                        // never match a list position.
                        m_filterIndices.Add( index );
                    }
                }
            }
        }

        /// <summary>
        /// Indices refer to positions after the filter has run. With objects A, B, C, a filter that
        /// drops A and the indices "0" test only B.
        /// </summary>
        public override bool IsFulfilledInternal( ref GDContext context )
        {
            List<GDObject> objectsToTest = context.SelectObjects( m_affectedObjects );
            GDObject currentObject = context.CurrentObject;

            if ( m_filter != null )
            {
                m_filter.ApplyFilter( objectsToTest, ref context );
            }

            bool result = false;
            if ( m_filterIndices == null )
            {
                // And starts true and drops at the first failing object, so an empty list gives
                // true. Or starts false and rises at the first passing one, so an empty list gives
                // false.
                if ( m_logicFunction == LogicFunction.And )
                {
                    result = true;
                    for ( int i = 0; i < objectsToTest.Count; ++i )
                    {
                        context.CurrentObject = objectsToTest[ i ];

                        if ( !m_conditionsOnEachObject.AreFulfilled( ref context ) )
                        {
                            result = false;
                            break;
                        }
                    }
                }
                else
                {
                    result = false;
                    for ( int i = 0; i < objectsToTest.Count; ++i )
                    {
                        context.CurrentObject = objectsToTest[ i ];

                        if ( m_conditionsOnEachObject.AreFulfilled( ref context ) )
                        {
                            result = true;
                            break;
                        }
                    }
                }
            }
            else
            {
                // Same two modes, but positions not in m_filterIndices are skipped and affect
                // neither result. An index past the end, such as 5 with three objects, is never
                // reached.
                if ( m_logicFunction == LogicFunction.And )
                {
                    result = true;
                    for ( int i = 0; i < objectsToTest.Count; ++i )
                    {
                        if ( m_filterIndices.Contains( i ) )
                        {
                            context.CurrentObject = objectsToTest[ i ];

                            if ( !m_conditionsOnEachObject.AreFulfilled( ref context ) )
                            {
                                result = false;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    result = false;
                    for ( int i = 0; i < objectsToTest.Count; ++i )
                    {
                        if ( m_filterIndices.Contains( i ) )
                        {
                            context.CurrentObject = objectsToTest[ i ];

                            if ( m_conditionsOnEachObject.AreFulfilled( ref context ) )
                            {
                                result = true;
                                break;
                            }
                        }
                    }
                }
            }
            // Runs after the loops, including after an early break, so later conditions see the
            // caller's current object again.
            context.CurrentObject = currentObject;
            context.ReleaseSelectedObjects( objectsToTest );

            return result;
        }

        public override void DebugDraw( ref GDContext context )
        {
            base.DebugDraw( ref context );
        }
    }
}
