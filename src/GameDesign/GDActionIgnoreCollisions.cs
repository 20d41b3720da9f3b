/*
 * Turns collisions on or off between every collider of one selected object and every collider of
 * another. When either object cannot be selected, nothing is changed and assertions report which
 * object was missing.
 */
using UnityEngine;
using Engine;

namespace GameDesign
{
	public class GDActionIgnoreCollisions : GDPhysicalAction
	{
		private enum EAction
		{
			IgnoreCollisions,
			RestoreCollisions
		}
		
		[SerializeField]
		private GDObjectSelectorSingle m_betweenObject;

		[SerializeField]
		private EAction m_action = EAction.IgnoreCollisions;

		[SerializeField]
		private GDObjectSelectorSingle m_andObject = GDObjectSelectorSingle.CurrentAggressor;
		
		public override void Execute(ref GDContext context)
		{
			
			GDObject firstObject = context.SelectObject(m_betweenObject);
			GDObject secondObject = context.SelectObject(m_andObject);

			if (firstObject != null && secondObject != null)
			{
				// True disables collisions for each pair, and false (RestoreCollisions) enables
				// them again through the same Physics.IgnoreCollision call.
				bool ignoreCollision = m_action == EAction.IgnoreCollisions;

				// Every pair is visited: 2 colliders on the first object and 3 on the second give
				// 6 IgnoreCollision calls.
				for (int i = 0, colliderCount=firstObject.Colliders.Length;i<colliderCount ; ++i)
				{
					Collider firstCollider = firstObject.Colliders[i];

					for (int j = 0, targetColliderCount=secondObject.Colliders.Length;j<targetColliderCount ; ++j)
					{
						Collider secondCollider = secondObject.Colliders[j];
                        Physics.IgnoreCollision(firstCollider, secondCollider, ignoreCollision);
					}
				}
			}
			else
			{
				Engine.DebugLog.Assert(firstObject != null, "firstObject != null");
				Engine.DebugLog.Assert(secondObject != null, "secondObject != null");
			}
		}
	}
}
