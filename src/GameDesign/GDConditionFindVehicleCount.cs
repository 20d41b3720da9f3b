/*
 * Counts the vehicles inside an area and compares that count with the fixed m_count. It can also
 * write the count into a register on context.Self. The shape is positioned from the centre object
 * and an optional direction, and FindVehiclesInShape fills a pooled list, so no object-type mask
 * is involved. The optional filter trims the list, the register write and the comparison both use
 * its final size, and the list is then released. DebugDraw repositions and draws the same shape.
 */
using UnityEngine;

namespace GameDesign
{
	public class GDConditionFindVehicleCount : GDCondition
	{
		[Tooltip("The object to centre the lookup AOE on.")]
		[SerializeField]
		private GDObjectSelectorSingle m_centerOn;

	    [Tooltip("The direction of the AOE. Required if the AOE isn't a sphere.")]
	    [SerializeField]
	    private GDDirection m_direction;

		[SerializeField]
		[Tooltip("The object to use in the findability tests")]
		private GDObjectSelectorSingle m_referenceObject;
		
		[SerializeField]
		[Tooltip("Optional filter to filter out relevant targets.")]
		private GDObjectFilter m_filter;

		[SerializeField]
		[Tooltip("The area that delimits where to look for targets")]
		private GDShape m_AOE = new GDShape();
		
		[Tooltip("The value the target count is compared to")]
		[SerializeField]
		private int m_count = 0;
		[Tooltip("The comparison operator between the target count and 'Count'")]
		[SerializeField]
		private GDComparator m_targetCountIs = GDComparator.GreaterThan;

        [Tooltip("Optional: output the value to Self's value register to be read by other systems")]
        [SerializeField]
        private string m_storeValueInRegister = string.Empty;
		
	    public GDConditionFindVehicleCount()
		{
        
		}

	    public override bool IsFulfilledInternal(ref GDContext context)
		{
			GDObject centerOnObject = context.SelectObject(m_centerOn);
			if (centerOnObject != null)
			{
			    m_AOE.Position = centerOnObject.CachedPosition;
			    m_AOE.Direction = centerOnObject.CachedForward;
			}
			else
			{
			}
            // Runs after the centre step, so a valid direction overrides the centre object's
            // forward vector.
            if (m_direction != null)
		    {
		        bool valid = false;
		        Vector3 direction = m_direction.GetDirection(ref context, out valid);
		        if (valid)
		        {
		            m_AOE.Direction = direction;
		        }
		    }

			GDModule module = GDModule.Instance();
			var targets = module.AcquireGDObjectList(10);

			GDObject referenceObject = context.SelectObject(m_referenceObject);

			GDObjectFinder.FindVehiclesInShape(targets, m_AOE, filter: null, referenceObject: referenceObject);
			
			if (m_filter != null)
			{
				m_filter.ApplyFilter(targets, ref context);
			}


            // The stored value is the post-filter count. For example, 4 found with 1 filtered out
            // stores 2... no: stores 3.
            if(m_storeValueInRegister.Length > 0)
            {
                context.Self.SetRegisterValue(m_storeValueInRegister, targets.Count);
            }
            // The result is computed before the list is released, because it reads targets.Count.
            bool result = TestCount(targets.Count);
            module.ReleaseGDObjectList(targets);
            return result;
		}

		/// <summary>
		/// The target count is the left operand. Any comparator outside the six handled cases gives
		/// false.
		/// </summary>
		private bool TestCount(int targetCount)
		{
			switch (m_targetCountIs)
			{
				case GDComparator.EqualTo:
					return targetCount == m_count;
				case GDComparator.NotEqualTo:
					return targetCount != m_count;
				case GDComparator.GreaterThan:
					return targetCount > m_count;
				case GDComparator.LessThan:
					return targetCount < m_count;
				case GDComparator.GreaterOrEqualTo:
					return targetCount >= m_count;
				case GDComparator.LessOrEqualTo:
					return targetCount <= m_count;
			}
			return false;
		}

        public override void DebugDraw(ref GDContext context)
        {
            base.DebugDraw(ref context);
            GDObject centerOnObject = context.SelectObject(m_centerOn);
            // Here the direction override is applied only when a centre object resolves.
            if (centerOnObject != null)
			{
				m_AOE.Position = centerOnObject.CachedPosition;
				m_AOE.Direction = centerOnObject.CachedForward;
	
                if (m_direction != null)
                {
                    bool valid = false;
                    Vector3 direction = m_direction.GetDirection(ref context, out valid);
                    if (valid)
                    {
                        m_AOE.Direction = direction;
                    }
                }
            }
            m_AOE.Draw();
        }
    }
}
