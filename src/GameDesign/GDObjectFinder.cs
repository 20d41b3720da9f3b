/*
 * Spatial queries that append the game objects found inside a shape to a caller-supplied list.
 * Most methods fill one static cache from the object registry by type instead of allocating per
 * query. Each object then passes cheap validity and broad-phase checks first, then the optional
 * filter, and the exact containment test last, so costlier work runs only on survivors. Results
 * are only added, never cleared, so callers empty the list themselves.
 */
using System.Collections.Generic;
using Engine;
using UnityEngine;

namespace GameDesign
{
	public class GDObjectFinder
	{
		#region Members
		private static List<GDObject> s_objectCache = null;
		#endregion
		
		#region Delegates
		public delegate bool SearchFilter<T>(T component);
		#endregion
		
		#region Static Construct/Destruct
		static GDObjectFinder()
		{
			// Preallocates a capacity of 128 so the shared cache rarely has to grow during
			// queries.
			s_objectCache = new List<GDObject>(128);
		}
		#endregion

		#region Public Methods
		public static void FindObjectsInShape(List<GDObject> resultsList, GDShape shape, GDObjectType objectTypes, GDObjectFilter filter = null, GDObject referenceObject = null)
		{
			GDObjectRegistry.GetObjectsOfTypes(objectTypes, GDObjectFinder.s_objectCache);
			int l = s_objectCache.Count;
			for (int i = 0; i < l; ++i)
			{
				GDObject obj = s_objectCache[i];
				// Uses IsFindableBy; the target variants use IsTargetableBy but otherwise run the
				// same scan.
				if (obj.IsValid && 
				    shape.BroadlyContainsPoint(obj.CachedCentre) &&
				    !obj.IsDestroyed &&
				    !obj.IsDisabled &&
				    obj.IsFindableBy(referenceObject))
				{
					// A null filter accepts every object. The reference object may also be null
					// and is passed through as it is.
					if (filter == null || filter.TestObject(obj, referenceObject))
					{
						if (shape.ContainsPoint(obj.CachedCentre))
						{
							resultsList.Add(obj);
						}
					}           
				}
			}
		}

		public static void TargetObjectsInShape(List<GDObject> resultsList, GDShape shape, GDObjectType objectTypes, GDObjectFilter filter, GDObject referenceObject)
		{
			GDObjectRegistry.GetObjectsOfTypes(objectTypes, GDObjectFinder.s_objectCache);
			int l = s_objectCache.Count;
			for (int i = 0; i < l; ++i)
			{
				GDObject obj = s_objectCache[i];
				if (obj.IsValid && 
					shape.BroadlyContainsPoint(obj.CachedCentre) &&
					!obj.IsDestroyed &&
				    !obj.IsDisabled &&
					obj.IsTargetableBy(referenceObject))
				{
					if (filter == null || filter.TestObject(obj, referenceObject))
					{
						if (shape.ContainsPoint(obj.CachedCentre))
						{
							resultsList.Add(obj);
						}
					}           
				}
			}
		}
		
		public static void FindVehiclesInShape(List<GDObject> resultsList, GDShape shape, GDObjectFilter filter, GDObject referenceObject)
		{
			// Vehicles come from the vehicle system rather than the registry. Only validity and
			// shape are tested here; the destroyed, disabled and findability tests are not
			// applied.
			Gameplay.VehicleSystem vehicleSys = Gameplay.VehicleSystem.Instance();

			int vehicleCount = vehicleSys.GetVehicleCount();
			for (int loop = vehicleCount, i = 0; i < loop; ++i)
			{
				GDObject obj = vehicleSys.GetVehicle(i);
				if (obj.IsValid && shape.BroadlyContainsPoint(obj.CachedCentre))
				{
					if (filter == null || filter.TestObject(obj, referenceObject))
					{
						if (shape.ContainsPoint(obj.CachedCentre))
						{
							resultsList.Add(obj);
						}
					}           
				}
			}
		}
		
		public static void TargetObjectsWithPredictedPositionInShape(List<GDObject> resultsList, GDShape shape, Vector3 currentVelocity, float bulletSpeed, GDObjectType objectTypes, GDObjectFilter filter, GDObject referenceObject)
		{
			GDObjectRegistry.GetObjectsOfTypes(objectTypes, GDObjectFinder.s_objectCache);
			int l = s_objectCache.Count;
			for (int i = 0; i < l; ++i)
			{
				GDObject obj = s_objectCache[i];
				if (obj.IsValid && 
					shape.BroadlyContainsPoint(obj.CachedCentre) &&
					!obj.IsDestroyed &&
					!obj.IsDisabled &&
					obj.IsTargetableBy(referenceObject))
				{
					if (filter == null || filter.TestObject(obj, referenceObject))
					{
						// Objects are kept only if an interception point exists, and the
						// containment test uses that point.
						Vector3 velocity = obj.GetVelocity();
						Vector3 interceptionPoint;
						// Pairs the target's cached position and velocity with the shape position,
						// the shooter's currentVelocity and bulletSpeed.
						if (VectorUtils.CalculateInterceptionPoint(obj.CachedPosition, velocity, shape.Position, currentVelocity, bulletSpeed, out interceptionPoint))
						{
							if (shape.ContainsPoint(interceptionPoint))
							{
								resultsList.Add(obj);
							}
						}
					}           
				}
			}
		}
		#endregion
	}
}
