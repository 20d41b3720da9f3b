/*
 * Sits on a vehicle object and relays its status changes to the owner entrant's recovery
 * component, so the recovery strategy hears when the vehicle is destroyed. IsRecovering reads the
 * owner's recovery state the same way.
 */
using UnityEngine;
using Gameplay;

namespace GameDesign
{
	public class GDVehicleRecoveryProxyComponent : GDComponent
	{
		// Properties
		public bool IsRecovering {
			get {
				return m_self.Context.Owner.Recovery.IsRecovering;
			}
		}
		public override void InitialiseComponent (GDObject self)
		{
			base.InitialiseComponent (self);
			self.OnObjectStatusChanged += OnObjectStatusChanged;
		}

		public void OnObjectStatusChanged(GDObjectStatus previousStatus, GDObjectStatus newStatus, GDStatusChangeType statusChangeType, ref GDContext context)
		{
			m_self.Context.Owner.Recovery.OnVehicleStatusChanged(previousStatus, newStatus, statusChangeType, ref context);
		}
	}
}
