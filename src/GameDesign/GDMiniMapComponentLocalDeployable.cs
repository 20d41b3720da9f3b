/*
 * Registers and unregisters the marker only when the deployable's owner persona is the local lead
 * persona; for any other owner both calls do nothing.
 */
namespace GameDesign
{
    using Engine.UI;

	public class GDMiniMapComponentLocalDeployable : GDMiniMapComponent
	{
		protected override void RegisterWithOSD()
		{
			Player.Persona localPersona = Player.PersonaManager.Instance().LocalLeadPersona;
			if (m_self.Context.Owner.Persona == localPersona)
			{
				base.RegisterWithOSD();
			}
		}

		protected override void UnregisterWithOSD()
		{
			Player.Persona localPersona = Player.PersonaManager.Instance().LocalLeadPersona;
			if (m_self.Context.Owner.Persona == localPersona)
			{
				base.UnregisterWithOSD();
			}
		}
	};
}
