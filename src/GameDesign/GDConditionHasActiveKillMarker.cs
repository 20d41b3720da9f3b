/*
 * Passes when the selected object's context owns at least one object whose category is exactly
 * KillMarker.
 */
using UnityEngine;

namespace GameDesign
{
	public class GDConditionHasActiveKillMarker : GDCondition
	{
		[Tooltip("The object of which we want to test the type")]
		[SerializeField]
		private GDObjectSelectorSingle m_objectToTest = GDObjectSelectorSingle.CurrentTarget;

		public GDConditionHasActiveKillMarker()
		{
		}
		
		public override bool IsFulfilledInternal(ref GDContext context)
		{
			GDObject objectRef = context.SelectObject(m_objectToTest);
			if (objectRef != null)
			{
			    // A missing object, a null owned-object list, or null entries in the list never
			    // match, and these cases fall through to false.
			    if (objectRef.Context.OwnedObjects != null)
			    {
			        for (int i = 0, count = objectRef.Context.OwnedObjects.Count; i < count; ++i)
			        {
			            GDObject killMarkerObject = objectRef.Context.OwnedObjects[i];
			            // This is an equality test, not a flag overlap, so an object with a
			            // combined category does not match.
			            if (killMarkerObject != null && killMarkerObject.GetObjectCategory() == GDObjectCategory.KillMarker)
			            {
			                return true;
			            }
			        }
			    }
			}
			else
			{
			}

		    return false;
		}
	}
}
