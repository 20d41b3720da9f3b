/*
 * Box collider hitbox tagged Standard or Critical, whose collider is switched off while the
 * DisableVehiclePhysics modification is enabled. ProxiedObject lets hit code resolve the owning
 * GDObject.
 */
using UnityEngine;

namespace GameDesign
{
	[RequireComponent( typeof( BoxCollider ) )]
	public class GDHitboxComponent : GDComponent, IGDObjectProxy
	{
		public enum EType
		{
			Standard,
			Critical
		}
		
		[SerializeField]
		EType		m_type;
		
		BoxCollider	m_collider;
		
		public EType	Type				{ get { return m_type; } }
		public BoxCollider	Collider		{ get { return m_collider; } }
		
		#region IGDObjectProxy
		
		public GDObject ProxiedObject
		{
			get { return m_self; }
		}
		
		#endregion
		
	
		#region GDComponent
		
		public override void InitialiseComponent (GDObject self)
		{
			base.InitialiseComponent (self);

			// RequireComponent guarantees a BoxCollider on this GameObject.
			m_collider = GetComponent<BoxCollider>();
		}
		
		#endregion
		
		
		#region Events
		
		public void OnModificationEnabled( GDModification modification )
		{
			switch (modification)
			{
				case GDModification.DisableVehiclePhysics:
				{
					m_collider.enabled = false;
					break;
				}
			}
		}
		
		public void OnModificationDisabled( GDModification modification )
		{
			switch (modification)
			{
				case GDModification.DisableVehiclePhysics:
				{
					// The collider is turned back on only if DisableCollisions is not also
					// enabled, so lifting one modification does not override the other.
					bool	disableCollisions = m_self.Modifications.IsEnabled( GDModification.DisableCollisions );
				
					m_collider.enabled = !disableCollisions;
					
					break;
				}
			}
		}
		
		#endregion
	}
}
