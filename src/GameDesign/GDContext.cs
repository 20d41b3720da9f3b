using UnityEngine;
using System.Collections.Generic;
using GameDesign;
using System;
using Gameplay;
#if UNITY_EDITOR
using UnityEditorInternal;
using UnityEditor;
#endif

using System.Reflection;
using System.Runtime.InteropServices;
namespace GameDesign
{
	/// <summary>
	/// Holds all the information available to an object function, including the owner, and the current target of a particular object.
	/// </summary>
	/// <seealso cref="GDValue"/>
	/// <seealso cref="GDObject"/>
	/// <seealso cref="GDAction"/>
	/// <seealso cref="GDCondition"/>
	public struct GDContext
	{
		/// <summary>
		/// The object being processed for an effect
		/// </summary>
		public GDObject Self;

		/// <summary>
		/// The object that will own the effect
		/// </summary>
		public GDEntrantObject Owner;

		/// <summary>
		/// The owner of the effect, as a vehicle
		/// </summary>
		public GDVehicleObject OwnerVehicle;

		/// <summary>
		/// The object's parent
		/// </summary>
		public GDObject Parent;

		/// <summary>
		/// The last object to affect the object, whether it's another vehicle, a weapon owner, etc.
		/// </summary>
		public GDObject LastAggressor;

		/// <summary>
		/// The last weapon to affect the object
		/// </summary>
		public GDWeapon LastAggressorWeapon;

		/// <summary>
		/// A list of deeply linked objects
		/// @see PropertyInfo: [LinkedObjectsList]
		/// </summary>
		public List<GDObject> LinkedObjects;

		/// <summary>
		/// A list of objects owned by this object
		/// @see PropertyInfo: [OwnedObjectsList]
		/// </summary>
		public List<GDObject> OwnedObjects;

		/// <summary>
		/// A list of objects that are currently in contact with the object
		/// </summary>
		public List<GDObject> IntersectingObjects;

		/// <summary>
		/// A list of objects that are currently targets for the caller (e.g. from a targeting computer component)
		/// </summary>
		public List<GDObject> Targets;

		/// <summary>
		/// The current subject of an effect
		/// </summary>
		public GDObject CurrentTarget;

		/// <summary>
		/// The current object of an effect, both target and aggressor can both apply effects
		/// </summary>
		public GDObject CurrentObject;

		/// <summary>
		/// In a battle, the current aggressor
		/// </summary>
		public GDObject CurrentAggressor;

		/// <summary>
		/// The source of another effect. Can include conditions, actions, and values. 
		/// </summary>
		public GDObject ProxiedAggressor;

		/// <summary>
		/// In a battle, the weapon being used
		/// </summary>
		public GDWeapon CurrentWeapon;

		/// <summary>
		/// The position in a collision
		/// </summary>
		public Vector3 CurrentPosition;

		/// <summary>
		/// The rotation in a collision
		/// </summary>
		public Quaternion CurrentRotation;

		/// <summary>
		/// The speed of an object
		/// </summary>
		public Vector3 CurrentVelocity;

		/// <summary>
		/// Special flags for the current context
		/// </summary>
		public GDContextFlag Flags;

		/// <summary>
		/// Given a selector, returns the corresponding object reference.
		/// @see GDObjectSelectorSingle
		/// </summary>
		/// <param name="selector">A valid enum that references a single object type</param>
		/// <returns>The object referenced by the selector</returns>
		public GDObject SelectObject(GDObjectSelectorSingle selector)
		{
			switch (selector)
			{
				case GDObjectSelectorSingle.Self:
					return Self;

				case GDObjectSelectorSingle.Owner:
					return Owner;

				case GDObjectSelectorSingle.OwnerVehicle:
					return OwnerVehicle;

				case GDObjectSelectorSingle.Parent:
					return Parent;

				case GDObjectSelectorSingle.LastAggressor:
					return LastAggressor;

				case GDObjectSelectorSingle.LastAggressorOwnerVehicle:
					return (LastAggressor != null) ? LastAggressor.Context.OwnerVehicle : null;

				case GDObjectSelectorSingle.CurrentTarget:
					return CurrentTarget;

				case GDObjectSelectorSingle.CurrentObject:
					return CurrentObject;

				case GDObjectSelectorSingle.CurrentAggressor:

					return CurrentAggressor;

				case GDObjectSelectorSingle.CurrentAggressorOwnerVehicle:
					return (CurrentAggressor != null) ? CurrentAggressor.Context.OwnerVehicle : null;

				case GDObjectSelectorSingle.LeadVehicle:
					return EntrantSystem.Instance().LocalLeadEntrant.Vehicle;

				case GDObjectSelectorSingle.CurrentTargetOwnerVehicle:
					return (CurrentTarget != null) ? CurrentTarget.Context.OwnerVehicle : null;

				case GDObjectSelectorSingle.ProxiedAggressor:
					return ProxiedAggressor;
			}

			return null;
		}

		private static readonly List<GDObject> s_emptyList = new List<GDObject>(0);

		/// <summary>
		/// Given a selector, returns the corresponding object lists.
		/// @see GDObjectSelectorMultiple
		/// @see GDModule.AcquireGDObjectList
		/// </summary>
		/// <param name="selector">A valid enum that references multiple objects</param>
		/// <returns>A list of objects referenced by the selector</returns>
		public List<GDObject> SelectObjects(GDObjectSelectorMultiple selector)
		{
			GDModule gd = GDModule.Instance();
			switch (selector)
			{
				case GDObjectSelectorMultiple.Targets:
					if (Targets != null)
					{
						return gd.AcquireGDObjectListAndCopy(Targets);
					}
					break;
				case GDObjectSelectorMultiple.OwnedObjects:
					if (OwnedObjects != null)
					{
						return gd.AcquireGDObjectListAndCopy(OwnedObjects);
					}
					break;
				case GDObjectSelectorMultiple.LinkedObjects:
					if (LinkedObjects != null)
					{
						return gd.AcquireGDObjectListAndCopy(LinkedObjects);
					}
					break;
				case GDObjectSelectorMultiple.IntersectingObjects:
					if (IntersectingObjects != null)
					{
						return gd.AcquireGDObjectListAndCopy(IntersectingObjects);
					}
					break;
				case GDObjectSelectorMultiple.CollidingObjects_DEPRECATED:
					{
						return s_emptyList;
					}
				case GDObjectSelectorMultiple.AllVehicles:
					{
						VehicleSystem vs = VehicleSystem.Instance();
						int count = vs.GetVehicleCount();

						List<GDObject> allVehiclesList = gd.AcquireGDObjectList(count);
						for (int i = 0; i < count; i++)
						{
							allVehiclesList.Add(vs.GetVehicle(i));
						}
						return allVehiclesList;
					}
			}
			return s_emptyList;
		}

		/// <summary>
		/// Given a selector, returns the corresponding object list. If no multiple objects are returned, then 
		/// a single object list is created.
		/// @see GDObjectSelectorAny
		/// @see GDModule.AcquireGDObjectLists()
		/// </summary>
		/// <param name="selector">A valid enum that references multiple or single objects</param>
		/// <returns>A list of objects referenced by the selector</returns>
		public List<GDObject> SelectObjects(GDObjectSelectorAny selector)
		{
			GDModule gd = GDModule.Instance();
			int trueSelector = (int)selector;

			GDObject selectedObject = SelectObject((GDObjectSelectorSingle)trueSelector);
			if (selectedObject != null)
			{
				List<GDObject> list = gd.AcquireGDObjectList(8);  // Arbitrary.
				list.Add(selectedObject);
				return list;
			}
			else
			{
				return SelectObjects((GDObjectSelectorMultiple)trueSelector);
			}
		}

		/// <summary>
		/// Release a list of objects back to the object pool
		/// </summary>
		/// <param name="objects">An acquired list of objects</param>
		public void ReleaseSelectedObjects(List<GDObject> objects)
		{
			if (objects != s_emptyList)
			{
				GDModule gd = GDModule.Instance();
				gd.ReleaseGDObjectList(objects);
			}
		}

		private enum ESerializationFlags : ushort
		{
			Self = 1 << 0,
			Owner = 1 << 1,
			OwnerVehicle = 1 << 2,
			Parent = 1 << 3,
			LastAggressor = 1 << 4,
			LastAggressorWeapon = 1 << 5,
			CurrentTarget = 1 << 6,
			CurrentObject = 1 << 7,
			CurrentAggressor = 1 << 8,
			ProxiedAggressor = 1 << 9,
			CurrentWeapon = 1 << 10,
			CurrentPosition = 1 << 11,
			CurrentRotation = 1 << 12,
			CurrentVelocity = 1 << 13,
			Flags = 1 << 14
		};
		/// <summary>
		/// Network serialization. Written to support exporting lights.
		/// </summary>
		/// <param name="writer"></param>
		public void Serialize(NetworkUtils.Writer writer)
		{
			ESerializationFlags flags =
				  (Self != null ? ESerializationFlags.Self : 0)
				| (Self != null ? ESerializationFlags.Self : 0)
				| (Owner != null ? ESerializationFlags.Owner : 0)
				| (OwnerVehicle != null ? ESerializationFlags.OwnerVehicle : 0)
				| (Parent != null ? ESerializationFlags.Parent : 0)
				| (LastAggressor != null ? ESerializationFlags.LastAggressor : 0)
				| (LastAggressorWeapon != null ? ESerializationFlags.LastAggressorWeapon : 0)
				| (CurrentTarget != null ? ESerializationFlags.CurrentTarget : 0)
				| (CurrentObject != null ? ESerializationFlags.CurrentObject : 0)
				| (CurrentAggressor != null ? ESerializationFlags.CurrentAggressor : 0)
				| (ProxiedAggressor != null ? ESerializationFlags.ProxiedAggressor : 0)
				| (CurrentWeapon != null ? ESerializationFlags.CurrentWeapon : 0)
				| (CurrentPosition != default(Vector3) ? ESerializationFlags.CurrentPosition : 0)
				| (CurrentRotation != default(Quaternion) ? ESerializationFlags.CurrentRotation : 0)
				| (CurrentVelocity != default(Vector3) ? ESerializationFlags.CurrentVelocity : 0)
				| (Flags != 0 ? ESerializationFlags.Flags : 0);

			writer.Write((ushort)flags);

			// Inline all the calls
			if ((flags & ESerializationFlags.Self) != 0)
			{
				writer.Write(Self);
			}

			if ((flags & ESerializationFlags.Owner) != 0)
			{
				writer.Write(Owner);
			}

			if ((flags & ESerializationFlags.OwnerVehicle) != 0)
			{
				writer.Write(OwnerVehicle);
			}

			if ((flags & ESerializationFlags.Parent) != 0)
			{
				writer.Write(Parent);
			}

			if ((flags & ESerializationFlags.LastAggressor) != 0)
			{
				writer.Write(LastAggressor);
			}

			if ((flags & ESerializationFlags.LastAggressorWeapon) != 0)
			{
				writer.Write(LastAggressorWeapon);
			}

			if ((flags & ESerializationFlags.CurrentTarget) != 0)
			{
				writer.Write(CurrentTarget);
			}

			if ((flags & ESerializationFlags.CurrentObject) != 0)
			{
				writer.Write(CurrentObject);
			}

			if ((flags & ESerializationFlags.CurrentAggressor) != 0)
			{
				writer.Write(CurrentAggressor);
			}

			if ((flags & ESerializationFlags.ProxiedAggressor) != 0)
			{
				writer.Write(ProxiedAggressor);
			}

			if ((flags & ESerializationFlags.CurrentWeapon) != 0)
			{
				writer.Write(CurrentWeapon);
			}

			if ((flags & ESerializationFlags.CurrentPosition) != 0)
			{
				writer.WritePackedVector3(CurrentPosition);
			}

			if ((flags & ESerializationFlags.CurrentRotation) != 0)
			{
				writer.Write(CurrentRotation);
			}

			if ((flags & ESerializationFlags.CurrentVelocity) != 0)
			{
				writer.WritePackedVector3(CurrentVelocity);
			}

			if ((flags & ESerializationFlags.Flags) != 0)
			{
				writer.WritePackedUInt32((uint)Flags);
			}
		}

		/// <summary>
		/// Network deserialization. Written to support exporting lights.
		/// </summary>
		/// <param name="reader"></param>
		public void Deserialize(NetworkUtils.Reader reader)
		{
			ESerializationFlags flags = (ESerializationFlags)reader.ReadUInt16();

			if ((flags & ESerializationFlags.Self) != 0)
			{
				Self = reader.ReadGDObject();
			}

			if ((flags & ESerializationFlags.Owner) != 0)
			{
				Owner = (GDEntrantObject)reader.ReadGDObject();
			}

			if ((flags & ESerializationFlags.OwnerVehicle) != 0)
			{
				OwnerVehicle = (GDVehicleObject)reader.ReadGDObject();
			}

			if ((flags & ESerializationFlags.Parent) != 0)
			{
				Parent = reader.ReadGDObject();
			}

			if ((flags & ESerializationFlags.LastAggressor) != 0)
			{
				LastAggressor = reader.ReadGDObject();
			}

			if ((flags & ESerializationFlags.LastAggressorWeapon) != 0)
			{
				LastAggressorWeapon = reader.ReadGDElement() as GDWeapon;
			}

			if ((flags & ESerializationFlags.CurrentTarget) != 0)
			{
				CurrentTarget = reader.ReadGDObject();
			}

			if ((flags & ESerializationFlags.CurrentObject) != 0)
			{
				CurrentObject = reader.ReadGDObject();
			}

			if ((flags & ESerializationFlags.CurrentAggressor) != 0)
			{
				CurrentAggressor = reader.ReadGDObject();
			}

			if ((flags & ESerializationFlags.ProxiedAggressor) != 0)
			{
				ProxiedAggressor = reader.ReadGDObject();
			}

			if ((flags & ESerializationFlags.CurrentWeapon) != 0)
			{
				CurrentWeapon = reader.ReadGDElement() as GDWeapon;
			}

			if ((flags & ESerializationFlags.CurrentPosition) != 0)
			{
				CurrentPosition = reader.ReadPackedVector3();
			}

			if ((flags & ESerializationFlags.CurrentRotation) != 0)
			{
				CurrentRotation = reader.ReadQuaternion();
			}

			if ((flags & ESerializationFlags.CurrentVelocity) != 0)
			{
				CurrentVelocity = reader.ReadPackedVector3();
			}

			if ((flags & ESerializationFlags.Flags) != 0)
			{
				Flags = (GDContextFlag)reader.ReadPackedUInt32();
			}
		}
		/// <summary>
		/// A helper function for SerializeObjectList
		/// </summary>
		/// <param name="writer"></param>
		/// <param name="list"></param>
		private void SerializeObjectList(NetworkUtils.Writer writer, List<GDObject> list)
		{
			if (list == null)
			{
				writer.WritePackedUInt32(0U);
			}
			else
			{
				writer.WritePackedUInt32((uint)list.Count);
				for (int i = 0, n = list.Count; i < n; ++i)
				{
					writer.Write(list[i]);
				}
			}
		}

		/// <summary>
		/// A helper function for DeserializeObjectList
		/// </summary>
		/// <param name="reader"></param>
		/// <param name="list"></param>
		private void DeserializeObjectList(NetworkUtils.Reader reader, ref List<GDObject> list)
		{
			int count = (int)reader.ReadPackedUInt32();
			if (count == 0)
			{
				if (list != null)
				{
					list.Clear();
				}
			}
			else
			{
				if (list == null)
				{
					list = new List<GDObject>(count);
				}
				else
				{
					list.Clear();
				}
				for (int i = 0; i < count; ++i)
				{
					list.Add(reader.ReadGDObject());
				}
			}
		}

		public override string ToString()
		{
			return @"Context for object " + Self.name + @":
                \n\tOwner: " + (Owner == null ? "null" : Owner.name) + @"
                \n\tOwnerVehicle: " + (OwnerVehicle == null ? "null" : OwnerVehicle.name) + @"
                \n\tParent: " + (Parent == null ? "null" : Parent.name) + @"
                \n\tLast Aggressor: " + (LastAggressor == null ? "null" : LastAggressor.name) + @"
                \n\tCurrentTarget: " + (CurrentTarget == null ? "null" : CurrentTarget.name) + @"
                \n\tCurrentObject: " + (CurrentObject == null ? "null" : CurrentObject.name) + @"
                \n\tCurrentAggressor: " + (CurrentAggressor == null ? "null" : CurrentAggressor.name) + @"
                \n\tProxiedAggressor: " + (ProxiedAggressor == null ? "null" : ProxiedAggressor.name) + @"
                \n\tCurrentWeapon: " + (CurrentWeapon == null ? "null" : CurrentWeapon.name);
		}
	}


}
