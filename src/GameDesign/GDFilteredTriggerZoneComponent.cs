/*
 * Runs designer-set action lists when objects enter or leave this trigger collider. An object
 * counts only if its type shares a flag with m_objectType and, when a filter is set, it survives
 * the filter. The actions then run with a copy of the zone's context in which the object is the
 * aggressor and the target, and its position is the current position.
 */
using UnityEngine;
using System.Collections.Generic;
using Engine;

namespace GameDesign
{
	[RequireComponent(typeof (Collider))]
	public class GDFilteredTriggerZoneComponent : GDContraptionObject
	{
		[Tooltip("Filter out relevant targets.")]
		[SerializeField] GDObjectFilter m_filter = null;
		[Tooltip("the category of this trigger zone")]
		[SerializeField] GDObjectCategory m_category = GDObjectCategory.AbstractObject;
		[Tooltip("The type of objects that will trigger the zone")][SerializeField][EnumFlags] GDObjectType m_objectType = GDObjectType.Vehicle;
		[Tooltip("The actions to run when an object enters the zone. The object can be referenced as CurrentAggressor or CurrentTarget in subsequent actions. CurrentPosition is set to the object's position")][SerializeField] GDActionArray m_onEnter = new GDActionArray();
		[Tooltip("The actions to run when an leaves enters the zone. The object can be referenced as CurrentAggressor or CurrentTarget in subsequent actions. CurrentPosition is set to the object's position")][SerializeField] GDActionArray m_onExit = new GDActionArray();

		public override GDObjectCategory GetObjectCategory()
		{
			return m_category;
		}

		public override void OnObjectTriggerEnter(GDObject obj)
		{
			base.OnObjectTriggerEnter(obj);
			// This is a bitwise flag test: with the default of Vehicle, any object whose type
			// includes the Vehicle bit passes.
			if ((obj.GetObjectType() & m_objectType) != (GDObjectType)0)
			{
				GDContext this_context = m_context;
				this_context.CurrentAggressor = obj;
				this_context.CurrentTarget = obj;
				this_context.CurrentPosition = obj.transform.position;

				if (m_filter != null)
				{
					// The filter works on lists, so the single object is wrapped in one. If the
					// list is empty after ApplyFilter, the object was rejected and m_onEnter is
					// skipped.
					List<GDObject> filteredObject = new List<GDObject>();
					filteredObject.Add(obj);
					m_filter.ApplyFilter(filteredObject, ref this_context);
					if (filteredObject.Count != 0)
					{
						m_onEnter.Execute(ref this_context);
					}
				}
				else
				{
					m_onEnter.Execute(ref this_context);
				}
			}
		}

		public override void OnObjectTriggerExit(GDObject obj)
		{
			base.OnObjectTriggerExit(obj);
			// Exit repeats the type and filter tests at the moment of leaving. An object that the
			// filter rejects now skips m_onExit, even if m_onEnter ran for it on entry.
			if ((obj.GetObjectType() & m_objectType) != (GDObjectType)0)
			{
				GDContext this_context = m_context;
				this_context.CurrentAggressor = obj;
				this_context.CurrentTarget = obj;
				this_context.CurrentPosition = obj.transform.position;

				if (m_filter != null)
				{
					List<GDObject> filteredObject = new List<GDObject>();
					filteredObject.Add(obj);
					m_filter.ApplyFilter(filteredObject, ref this_context);
					if (filteredObject.Count != 0)
					{
						m_onExit.Execute(ref this_context);
					}
				}
				else
				{
					m_onExit.Execute(ref this_context);
				}
			}
		}

		protected override GDEntrantObject GetNetworkOwnerEntrant()
		{
			// Cannot be shot
			return null;
		}
	}
}
