/*
 * Respawns a tutorial battle entrant's vehicle at its initial position, or at the identity
 * transform when the vehicle is missing or invalid.
 */
using Engine;

namespace GameDesign
{
	public class VehicleRecoveryLogicTutorialBattle : VehicleRecoveryLogicBattle
	{
		public VehicleRecoveryLogicTutorialBattle() : base()
		{
		}

		protected override GenericTransform GetRespawnTransform()
		{
			GenericTransform transform = GenericTransform.Identity;

			GDVehicleObject vehicle = m_entrant.Vehicle;
			if (vehicle != null && vehicle.IsValid)
			{
				transform = vehicle.InitialPosition;
			}

			return transform;
		}
	}
}
