/*
 * Extension helpers that map colliders to game objects and pick the nearest usable hit from a
 * raycast buffer. GetGDObject looks for a proxy component on the collider and returns the proxied
 * object only when that object is valid. Each GetClosest method scans the first hitCount entries,
 * applies its own skip rules and returns the index of the shortest distance, or -1 when nothing
 * qualifies. Several of them also report the chosen object and its critical flag through out
 * parameters.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GameDesign
{
	public static class GDColliderExtensions
	{
		public static GDObject GetGDObject (this Collider collider)
		{
			if (collider == null)
				return null;

			IGDObjectProxy proxy = collider.GetComponent<IGDObjectProxy>();
			if (proxy != null)
			{
				GDObject returnObject = proxy.ProxiedObject;
				if ( returnObject != null && returnObject.IsValid)
				{
					return returnObject;
				}
				else
				{
					return null;
				}
			}
			
			return null;
		}
		
		/// <summary>
		/// This overload only ever sets criticalCollision to false. As a result, the critical
		/// outputs of the GetClosestIndex overloads below are false for every hit.
		/// </summary>
		public static GDObject GetGDObject (this Collider collider, out bool criticalCollision)
		{
			criticalCollision = false;
			
			if (collider == null)
				return null;
			
			IGDObjectProxy proxy = collider.GetComponent<IGDObjectProxy>();
			if (proxy != null)
			{
				GDObject returnObject = proxy.ProxiedObject;
				
				if (returnObject != null && returnObject.IsValid)
				{
					return returnObject;
				}
				else
				{
					return null;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Returns local-space bounds: a box uses its center and size, and a mesh collider uses its
		/// shared mesh bounds. Any other collider type gets an empty Bounds at the origin.
		/// </summary>
		public static Bounds GetLocalBounds (this Collider collider)
		{
			BoxCollider boxCollider = collider as BoxCollider;
			if (boxCollider != null)
			{
				return new Bounds(boxCollider.center, boxCollider.size);
			}

			MeshCollider meshCollider = collider as MeshCollider;
			if (meshCollider != null)
			{
				return meshCollider.sharedMesh.bounds;
			}
			
			return new Bounds();
		}

		public static int GetClosestWallIndex(this RaycastHit[] hitArray, int hitCount, float degreeThreshold = 45f)
		{
			// Turns the angle into a limit on the absolute normal y. With the default 45 degrees
			// the limit is about 0.707, so a hit with normal y 0.9 is rejected and one with y 0.2
			// counts as a wall.
			float threshold = Mathf.Cos((degreeThreshold * Mathf.PI) / 180f);
			int index = -1;
			float closestDistance = 0f;
			for (int loop = hitCount, i = 0; i < loop; ++i)
			{
				// Hits at distance zero are skipped; Unity reports those for shapes that already
				// overlap at the cast origin.
				if (hitArray[i].distance > 0 && Mathf.Abs(hitArray[i].normal.y) < threshold)
				{
					// An index of -1 marks the first accepted hit, so the starting closestDistance
					// of 0 never blocks it.
					if (index == -1 || hitArray[i].distance < closestDistance)
					{
						closestDistance = hitArray[i].distance;
						index = i;
					}
				}
			}
			return index;
		}
		public static int GetClosestIndex(this RaycastHit[] hitArray, int hitCount)
		{
			int index = -1;
			float closestDistance = 0;
			// The scan is bounded by hitCount, not the array length, so entries past the count are
			// never read.
			for (int loop = hitCount, i = 0; i < loop; ++i)
			{
				if (index == -1 || hitArray[i].distance < closestDistance)
				{
					closestDistance = hitArray[i].distance;
					index = i;
				}
			}
			return index;
		}

		public static int GetClosestNonTriggerIndex(this RaycastHit[] hitArray, int hitCount)
		{
			int index = -1;
			float closestDistance = 0;
			for (int loop = hitCount, i = 0; i < loop; ++i)
			{
				// Trigger colliders are skipped, so a buffer holding only triggers returns -1.
				if (hitArray[i].collider.isTrigger)
				{
					continue;
				}

				if (index == -1 || hitArray[i].distance < closestDistance)
				{
					closestDistance = hitArray[i].distance;
					index = i;
				}
			}
			return index;
		}

		public static int GetClosestIndex(this RaycastHit[] hitArray, int hitCount, GDObject ignoredObject, float ignoreDistance, out GDObject closestObj, out bool critical)
		{
			int index = -1;
			float closestDistance = 0;
			
			closestObj = null;
			GDObject obj = null;

			critical = false;
			
			for (int loop = hitCount, i = 0; i < loop; ++i)
			{
				bool thisCrit;
				obj = hitArray[i].collider.GetGDObject(out thisCrit);
				
				// Hits with no game object closer than ignoreDistance are dropped. Game objects
				// stay eligible at any distance.
				if (obj == null && hitArray[i].distance < ignoreDistance)
					continue;					// ignore stuff really close to us
				
				// Skipping inactive or destroyed objects lets a hit behind them win instead.
				if (obj != null && ((obj.Status == GDObjectStatus.Inactive) || (obj.Status == GDObjectStatus.Destroyed)))  // hit a deployable, but it's not visible (it's ghosted)
					continue;

				// Only the one ignoredObject is excluded. A null ignoredObject excludes nothing.
				if ((obj == null || obj != ignoredObject))
				{
					if (index == -1 || hitArray[i].distance < closestDistance)
					{
						closestDistance = hitArray[i].distance;
						index = i;
						closestObj = obj;
						critical = thisCrit;
					}
				}
			}
			return index;
		}
		
		public static int GetClosestIndexCustom(this RaycastHit[] hitArray, int hitCount, HashSet<int> deployablesToKeep)
		{
			int index = -1;
			float closestDistance = 0;
			GDObject obj = null;

			for (int loop = hitCount, i = 0; i < loop; ++i)
			{
				bool thisCrit;
				obj = hitArray[i].collider.GetGDObject(out thisCrit);
				
				GDDeployableObject deployable = obj as GDDeployableObject;
				// A deployable is kept only if its asset's name hash is in deployablesToKeep and
				// it is neither inactive nor destroyed. Non-deployable hits, including those with
				// no game object, stay eligible.
				if (deployable != null && 
					(!deployablesToKeep.Contains(deployable.DeployableAsset.NameHash) || 
					 (deployable.Status == GDObjectStatus.Inactive) || 
					 (deployable.Status == GDObjectStatus.Destroyed)))  // hit a deployable, but it's not visible (it's ghosted)
				{
					continue;
				}

				if (index == -1 || hitArray[i].distance < closestDistance)
				{
					closestDistance = hitArray[i].distance;
					index = i;
				}
			}
			return index;
		}
		
		public static int GetClosestIndex(this RaycastHit[] hitArray, int hitCount, HashSet<GDObject> ignoredObjects, float ignoreDistance, out GDObject closestObj, out bool critical)
		{
			int index = -1;
			float closestDistance = 0;
			
			closestObj = null;
			GDObject obj = null;
			
			critical = false;
			
			for (int loop = hitCount, i = 0; i < loop; ++i)
			{
				bool thisCrit;
				obj = hitArray[i].collider.GetGDObject(out thisCrit);
				
				if (obj == null && hitArray[i].distance < ignoreDistance)
					continue;					// ignore stuff really close to us
				
				if (obj != null && ((obj.Status == GDObjectStatus.Inactive) || (obj.Status == GDObjectStatus.Destroyed)))  // hit a deployable, but it's not visible (it's ghosted)
					continue;
				
				// Same rules as the single-object overload, except that every object in
				// ignoredObjects is excluded.
				if ((obj == null || !ignoredObjects.Contains(obj)))
				{
					if (index == -1 || hitArray[i].distance < closestDistance)
					{
						closestDistance = hitArray[i].distance;
						index = i;
						closestObj = obj;
						critical = thisCrit;
					}
				}
			}
			return index;
		}

		public static int GetClosestIndex(this RaycastHit[] hitArray, int hitCount, float groundNormalMaxY, GDObject ignoredObject, float ignoreDistance, out GDObject closestObj, out bool critical)
		{
			int index = -1;
			float closestDistance = 0;
			
			closestObj = null;
			GDObject obj = null;
			
			critical = false;
			
			for (int loop = hitCount, i = 0; i < loop; ++i)
			{
				// If this is on the default layer and the normal is above the threshold
				// then ignore this hit.
				if (hitArray[i].collider.gameObject.layer == GDConstants.DefaultLayer)
				{
					// For example, with groundNormalMaxY 0.5 a default-layer floor with normal y 1
					// is skipped, while a wall with y 0 is kept. Hits on other layers bypass this
					// test.
					if (hitArray[i].distance == 0.0f || hitArray[i].normal.y > groundNormalMaxY)
					{
						continue;
					}
				}
				
				bool thisCrit;
				obj = hitArray[i].collider.GetGDObject(out thisCrit);
				
				if (obj == null && hitArray[i].distance < ignoreDistance)
					continue;					// ignore stuff really close to us
				
				if (obj != null && ((obj.Status == GDObjectStatus.Inactive) || (obj.Status == GDObjectStatus.Destroyed)))  // hit a deployable, but it's not visible (it's ghosted)
					continue;
				
				if ((obj == null || obj != ignoredObject))
				{
					if (index == -1 || hitArray[i].distance < closestDistance)
					{
						closestDistance = hitArray[i].distance;
						index = i;
						closestObj = obj;
						critical = thisCrit;
					}
				}
			}
			return index;
		}
	}
}
