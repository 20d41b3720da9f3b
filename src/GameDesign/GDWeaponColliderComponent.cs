using UnityEngine;
using System.Collections.Generic;

namespace GameDesign
{
	/* Stored along with the collider, so that the weapon can determine
	 * which collider triggered the event, as well as receive weapon events. */
	[AddComponentMenu("")]
	[RequireComponent(typeof(Collider))]
	public class GDWeaponColliderComponent : MonoBehaviour
	{
		GDWeaponComponent		m_weapon;
		
		/// <summary>
		/// Makes each object count once per activation; the set is emptied on OnDisable or
		/// ResetCollisions.
		/// </summary>
		HashSet<GDObject>		m_alreadyHitObjects;
		
		public GDWeaponComponent	Weapon			{ get { return m_weapon; } set { m_weapon = value; } }
		
#region MonoBehaviour
		
		void Awake()
		{
			m_alreadyHitObjects = new HashSet<GDObject>();
		}
		
		/// <summary>
		/// Disabling the collider clears the hit list, so the next swing can hit the same objects
		/// again.
		/// </summary>
		void OnDisable()
		{
			m_alreadyHitObjects.Clear();
		}
		
		void Start()
		{
			// Do this in Start for safety. 
			this.gameObject.layer = GDConstants.WeaponColliderLayer;
		}
#endregion
	
		public void OnTriggerEnter ( Collider other )
		{
			GDObject	gdObj = other.GetGDObject ();
			
			// Objects that are inactive, destroyed or already hit are skipped, as are colliders
			// without an owning object.
			if (gdObj != null &&
				!m_alreadyHitObjects.Contains( gdObj ) &&
				gdObj.Status != GDObjectStatus.Inactive &&
				gdObj.Status != GDObjectStatus.Destroyed)
			{
				// Recorded before the weapon is told, so a re-entry during that call is not
				// counted twice.
				m_alreadyHitObjects.Add ( gdObj );
				
				m_weapon.OnWeaponColliderEnter( gdObj, transform.position );
			}
		}
		
		public void ResetCollisions()
		{
			if(m_alreadyHitObjects != null){
				m_alreadyHitObjects.Clear();
			}
		}
	}
}
