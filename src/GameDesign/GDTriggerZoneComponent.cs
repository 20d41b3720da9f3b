/*
 * Runs designer-configured action arrays when an object of a selected type enters or leaves this
 * object's collider. The entering object is written into the action context as both aggressor and
 * target, with its position, before the actions execute. The zone reports a configurable object
 * category.
 */
using UnityEngine;
using GameDesign;

namespace GameDesign
{
	[RequireComponent( typeof(Collider) )]
	public class GDTriggerZoneComponent : GDContraptionObject
	{
		/// <summary>
		/// Returned by GetObjectCategory in place of a fixed category.
		/// </summary>
		[SerializeField]
		[Tooltip("the cateogry of this trigger zone")]
		private GDObjectCategory m_category=GDObjectCategory.Hazard;

		/// <summary>
		/// Bit flags; an object matches when any of its type bits is set here.
		/// </summary>
		[Tooltip("The type of objects that will trigger the zone")]
		[Engine.EnumFlagsAttribute]
		[SerializeField]
		private GDObjectType m_objectType=GDObjectType.Vehicle|GDObjectType.Deployable;

		[Tooltip("The actions to run when an object enters the zone. The object can be referenced as CurrentAggressor or CurrentTarget in subsequent actions. CurrentPosition is set to the object's position")]
		[SerializeField]
		private GDActionArray m_onEnter=new GDActionArray(0);

		[SerializeField]
		[Tooltip("The actions to run when an leaves enters the zone. The object can be referenced as CurrentAggressor or CurrentTarget in subsequent actions. CurrentPosition is set to the object's position")]
		private GDActionArray m_onExit=new GDActionArray(0);

		public override GDObjectCategory GetObjectCategory()
		{
			return m_category;
		}

		/// <summary>
		/// Called on both client and server when something enters the contraption's trigger
		/// </summary>
		/// <param name="obj">Object.</param>
		public override void OnObjectTriggerEnter(GDObject obj)
		{
			base.OnObjectTriggerEnter(obj);
			// A non-matching object still reaches the base handler above but runs no actions.
			if((obj.GetObjectType()&m_objectType)!=0)
			{	
				// Starts from the zone's own context and adds the entering object, so later
				// actions can refer to it.
				GDContext context=m_context;
				context.CurrentAggressor=obj;
				context.CurrentTarget=obj;	
				context.CurrentPosition=obj.transform.position;
				m_onEnter.Execute(ref context);
			}
		}
		
		/// <summary>
		/// Called on both client and server when something leaves the contraption's trigger
		/// </summary>
		/// <param name="obj">Object.</param>
		public override void OnObjectTriggerExit(GDObject obj)
		{
			base.OnObjectTriggerExit(obj);

			// Uses the same type filter as enter, so each matching object can run both arrays.
			if((obj.GetObjectType()&m_objectType)!=0)
			{
				GDContext context=m_context;
				context.CurrentAggressor=obj;
				context.CurrentTarget=obj;	
				context.CurrentPosition=obj.transform.position;
				m_onExit.Execute(ref context);
			}		
		}
        
        protected override GDEntrantObject GetNetworkOwnerEntrant()
        {
            // This zone reports no owning entrant.
            return null;
        }
    }
}
