/*
 * Counts the objects picked by a multi-object selector, optionally filtered, and compares that
 * number with m_count.
 */
using UnityEngine;

namespace GameDesign
{
	public class GDConditionObjectCount : GDCondition
	{
		[Tooltip("The objects to count")]
		[SerializeField]
		private GDObjectSelectorAny m_objects = GDObjectSelectorAny.OwnedObjects;
		[Tooltip("The filter to apply to the objects before counting")]
		[SerializeField]
		private GDObjectFilter m_filter;

		[Tooltip("the value to compare the count to.")]
		[SerializeField]
		private int m_count = 0;
		[Tooltip("The operator between the number of object and 'Count'")]
		[SerializeField]
		private GDComparator m_targetCountIs = GDComparator.GreaterThan;
		
		public GDConditionObjectCount()
		{
		}
		
		public override bool IsFulfilledInternal(ref GDContext context)
		{
			// The list comes from the context and must be returned through ReleaseSelectedObjects.
			// Its size is read first, and all later checks use only the stored integer.
			var objects = context.SelectObjects(m_objects);

			if (m_filter != null)
			{
				// The filter trims the list in place, so the count reflects only the objects that
				// survive it.
				m_filter.ApplyFilter(objects, ref context);
			}

			int numObjects = objects.Count;
            context.ReleaseSelectedObjects(objects);

            // The object count is the left operand. For example, the defaults GreaterThan and 0
            // pass with one or more objects, and any other comparator value gives false.
            switch (m_targetCountIs)
			{
				case GDComparator.EqualTo:
					return numObjects == m_count;
				case GDComparator.NotEqualTo:
					return numObjects != m_count;
				case GDComparator.GreaterThan:
					return numObjects > m_count;
				case GDComparator.LessThan:
					return numObjects < m_count;
				case GDComparator.GreaterOrEqualTo:
					return numObjects >= m_count;
				case GDComparator.LessOrEqualTo:
					return numObjects <= m_count;
			}

			return false;
		}
}
}
