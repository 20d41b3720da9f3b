/*
 * Relays Unity collision and trigger messages from this GameObject to the owning GDObject,
 * dropping them while the component is not valid. ProxiedObject lets code that reaches this
 * component resolve the owner.
 */
using UnityEngine;

namespace GameDesign
{
	public class GDCollisionBroadcastComponent : GDComponent, IGDObjectProxy
	{
		#region IGDObjectProxy

		public GDObject ProxiedObject
		{
			get { return m_self; }
		}
		
		#endregion

		public void OnCollisionEnter( Collision collision )
		{
			if ( IsValid )
			{
				m_self.OnCollisionEnter( collision );
			}
		}
		
		public void OnCollisionExit( Collision collision )
		{
			if ( IsValid )
			{
				m_self.OnCollisionExit( collision );
			}
		}
		
		public void OnTriggerEnter( Collider other )
		{
			if ( IsValid )
			{
				// Trigger messages go to the owner's Internal handler variants.
				m_self.OnTriggerEnterInternal( other );
			}
		}
		
		public void OnTriggerStay( Collider other )
		{
			if ( IsValid )
			{
				m_self.OnTriggerStayInternal( other );
			}
		}
		
		public void OnTriggerExit( Collider other )
		{
			if ( IsValid )
			{
				m_self.OnTriggerExitInternal( other );
			}
		}
	}
}
