/*
 * Counts the objects found in each of two configured areas and compares the two counts. Each count
 * first goes through that shape's own operator chain, and shape 01's count can then be folded into
 * shape 02's. shapeCount places the GDShape on the selected centre object and lets an optional
 * GDDirection override its facing. It then gathers objects of m_objectTypes into a pooled GDModule
 * list, applies the optional filter, and releases the list once its size is read. Both shapes
 * share m_objectTypes and the comparator. Each shape has its own centre, direction, reference
 * object and filter, and its GDShape is overwritten in place on every evaluation and every debug
 * draw.
 */
using Engine;
using UnityEngine;


namespace GameDesign
{
	public class GDConditionFindTargetCountCompare : GDCondition
	{
		/// <summary>
		/// One area query and its post-processing. Two instances are compared, and each keeps its
		/// own GDShape whose Position and Direction are rewritten whenever it is counted or drawn.
		/// </summary>
		[System.Serializable]
		public class ShapeCompare
		{
			[Tooltip("The object to center the lookup AOE on.")]
			[SerializeField]
			public GDObjectSelectorSingle m_centerOn;

			[Tooltip("The direction of the AOE. Required if the AOE isn't a sphere.")]
			[SerializeField]
			public GDDirection m_direction;
	
			[Tooltip("The area that delimits where to look for targets")]
			[SerializeField]
			public GDShape m_AOE = new GDShape();
		
			[Tooltip("The object to use in the findability tests")]
			[SerializeField]
			public GDObjectSelectorSingle m_referenceObject;
		
			[Tooltip("Optional filter to filter out relevant targets.")]
			[SerializeField]
			public GDObjectFilter m_filter;

			[Tooltip("Equations applied to target count.")]
			[SerializeField]
			public GDOperatorArray m_countOperators;
		}


		[Tooltip("Counts all targets within AOE shape.")]
		[SerializeField]
		private ShapeCompare m_shape01Count = new ShapeCompare();

		[Tooltip("Counts all targets within AOE shape.")]
		[SerializeField]
		private ShapeCompare m_shape02Count = new ShapeCompare();

		[EnumFlags]
	   [SerializeField]
		private GDObjectType m_objectTypes = GDObjectType.Vehicle | GDObjectType.Deployable;
		
		[Tooltip("The comparison operator between the counts of Shape 01 and Shape 02.")]
		[SerializeField]
		private GDComparator m_is = GDComparator.GreaterThan;

		[Tooltip("Further alter the result from shape 02 by the result of shape 01 before comparing.")]
		[SerializeField]
		private GDOperatorType m_byShape01Count;

		/// <summary>
		/// Holds the value most recently returned by IsFulfilledInternal.
		/// </summary>
		private bool m_result;

		public GDConditionFindTargetCountCompare()
		{
        
		}

		public override void OnEnable()
		{
			base.OnEnable();
		}

	    public override bool IsFulfilledInternal(ref GDContext context)
		{
			// Both shapes are always queried, with no short-circuit. Each raw count is passed
			// through that shape's operator array before any cross-shape math.
			float count01 = m_shape01Count.m_countOperators.Perform(shapeCount(ref context, m_shape01Count));
			float count02 = m_shape02Count.m_countOperators.Perform(shapeCount(ref context, m_shape02Count));

			// Null leaves count02 untouched. Any other operator sets count02 = op(count02,
			// count01), with shape 02 as the left operand.
			if (m_byShape01Count != GDOperatorType.Null)
			{
				count02 = GDOperator.Perform(m_byShape01Count, count02, count01);
			}

			// Shape 01 is the left operand. With the default GreaterThan, counts of 3 and 2 give
			// true, and 2 and 3 give false.
			m_result = TestCount(m_is, count01, count02);
			
            return m_result;
		}


		/// <summary>
		/// Returns the count as a float so it can feed GDOperatorArray.Perform. If no centre object
		/// resolves, the shape keeps whatever position it held from the previous call. The
		/// direction override runs after the centre step, so a valid GDDirection beats the centre's
		/// forward vector.
		/// </summary>
		private float shapeCount(ref GDContext context, ShapeCompare shape)
		{
			int count = 0;
			GDObject centerOnObject = context.SelectObject(shape.m_centerOn);
			if (centerOnObject != null)
			{
				shape.m_AOE.Position = centerOnObject.CachedPosition;
				shape.m_AOE.Direction = centerOnObject.CachedForward;
			}
			else
			{
			}
			if (shape.m_direction != null)
			{
				bool valid = false;
				Vector3 direction = shape.m_direction.GetDirection(ref context, out valid);
				if (valid)
				{
					shape.m_AOE.Direction = direction;
				}
			}
			GDModule module = GDModule.Instance();
			// The list comes from the module's pool and must go back through ReleaseGDObjectList
			// after the count is read.
			var targets = module.AcquireGDObjectList(8);
			
			GDObject referenceObject = context.SelectObject(shape.m_referenceObject);
			
			// The finder gets no filter here. The optional GDObjectFilter runs afterwards on the
			// found list and receives the context.
			GDObjectFinder.FindObjectsInShape(targets, shape.m_AOE, m_objectTypes, filter: null, referenceObject: referenceObject);
			
			if (shape.m_filter != null)
			{
				shape.m_filter.ApplyFilter(targets, ref context);
			}
			// This is the post-filter size. For example, 5 found with 2 removed by the filter
			// returns 2.
			count = targets.Count;
			module.ReleaseGDObjectList(targets);
			return count;
		}


		/// <summary>
		/// Any comparator value outside the six handled cases returns false.
		/// </summary>
		private bool TestCount(GDComparator comparator, float Count01, float Count02)
		{
			switch (comparator)
			{
				case GDComparator.EqualTo:
					return Count01 == Count02;
				case GDComparator.NotEqualTo:
					return Count01 != Count02;
				case GDComparator.GreaterThan:
					return Count01 > Count02;
				case GDComparator.LessThan:
					return Count01 < Count02;
				case GDComparator.GreaterOrEqualTo:
					return Count01 >= Count02;
				case GDComparator.LessOrEqualTo:
					return Count01 <= Count02;
			}
			return false;
		}
        public override void DebugDraw(ref GDContext context)
        {
            base.DebugDraw(ref context);
			drawShape(ref context, m_shape01Count);
			drawShape(ref context, m_shape02Count);
        }
        /// <summary>
        /// Unlike shapeCount, this applies the direction override only when a centre object
        /// resolves. Otherwise the shape is drawn wherever it last was.
        /// </summary>
        private void drawShape(ref GDContext context, ShapeCompare shape)
        {
            GDObject centerOnObject = context.SelectObject(shape.m_centerOn);
            if (centerOnObject != null)
			{
				shape.m_AOE.Position = centerOnObject.CachedPosition;
				shape.m_AOE.Direction = centerOnObject.CachedForward;
				if (shape.m_direction != null)
				{
					bool valid = false;
					Vector3 direction = shape.m_direction.GetDirection(ref context, out valid);
					if (valid)
					{
						shape.m_AOE.Direction = direction;
					}
				}
			}
            shape.m_AOE.Draw();
        }
    }
}
