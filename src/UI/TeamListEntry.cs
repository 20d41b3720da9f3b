/*
 * Labels one team slot with the occupying persona's name and vehicle, or "Vacant" when the slot
 * has no persona.
 */
namespace UI
{
	using System.Text;
	using Player;
	using Gameplay;

	using Engine.UI;

	public class TeamListEntry : Engine.UI.ListEntry
	{
		[ShowInUiEditor]
		public UiText m_text;

        protected StringBuilder m_stringBuilder = new StringBuilder(256);

		public TeamListEntry()
		{
		}

		public override void Refresh()
		{
			base.Refresh();

            // Any other description type leaves the previous text untouched.
            if (m_description != null && m_description is TeamListEntryDescription)
            {
                TeamListEntryDescription entry = m_description as TeamListEntryDescription;

                Persona persona = entry.Persona;

                m_stringBuilder.Length = 0;

                if (persona != null)
                {
					DAOLobby lobbyDAO = persona.GetDAO< DAOLobby >();
                    m_stringBuilder.Append(persona.GetName());

					// The vehicle index comes from the persona's lobby selection; when
					// VehicleLoaderModule has no entry for it the label is the name alone,
					// otherwise the vehicle name follows in brackets, e.g. "Ace (Buggy)".
					int vehicleIndex = lobbyDAO.VehicleSelection.ValidatedIndex;

					VehicleLoaderModule vehicleLoaderModule = VehicleLoaderModule.Instance();

					VehicleLoaderEntry descriptor = vehicleLoaderModule.GetVehicleLoaderEntry(vehicleIndex);

					if (descriptor != null)
					{
					    m_stringBuilder.AppendFormat(" ({0})", descriptor.VehicleName);
					}
                }
                else
                {
                    m_stringBuilder.Append("Vacant");
                }

                m_text.text = m_stringBuilder.ToString();
            }
		}
	}
}
