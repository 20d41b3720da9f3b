/*
 * Shifts a position by a fixed distance along a direction resolved from the context, passing the
 * direction's validity flag out unchanged.
 */
using UnityEngine;
using Engine;

namespace GameDesign
{
	[GameAsset( 8 , Category = "GameDesignOffset" , PrefixWithType = true , RemovePrefix = "GDOffset" )]
	[ DebugLogOptions(15662969, typeof(GDOffset) , ShowLog = DebugEntryManager.ShowLogMode.On , ShowTimeStamp = false , ShowHierarchyIndicator = false , ShowPropertyLayout = true ) ]	
    public class GDOffset : GDElement
	{
		[SerializeField] private GDDirection m_direction;
		[SerializeField] private float m_distance;

        public Vector3 GetOffsetPosition(Vector3 originalPosition, ref GDContext context, out bool isValid)
        {
            // Example: direction (0, 0, 1), distance 2 and start (1, 0, 0) give (1, 0, 2); if the
            // direction is invalid, the start comes back as is.
            Vector3 dir = m_direction.GetDirection(ref context, out isValid);
            if (isValid)
            {
                return originalPosition + (dir * m_distance);
            }

            return originalPosition;
        }
	}
}
