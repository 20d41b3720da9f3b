/*
 * Per-player variant of the ability group for local multiplayer. It accepts only OSD components
 * whose entrant's lobby index equals m_lobbyIndex, and it tints a set of images with that
 * entrant's game-mode colour. Initialise turns off the lead-entrant filter. The tint is applied at
 * once if an entrant is already known; otherwise it is queued and retried on each update until one
 * arrives.
 */
using System;
using GameDesign;
using Gameplay;
using Player;
using Engine;
using Engine.UI;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
	public class UiAbilityGroupLocal : UiAbilityGroup
	{
		[SerializeField]
		private int m_lobbyIndex = 0;

		[SerializeField]
		private UiImageArray m_colouredElements = new UiImageArray(0);

		private bool m_colourUpdateQueued = false;
		
		public override void RegisterOsdComponent(GDOsdComponent osdComponent)
		{
			if (osdComponent != null && osdComponent.IsLocallyControlled == true)
			{
				if (osdComponent is GDOsdAbilityIndicator ||
					osdComponent is GDOsdEliminationTargetController)
				{
					GDVehicleObject vehicle = osdComponent.Object as GDVehicleObject;
					// Ability indicators belong to a vehicle and target controllers belong to the
					// entrant itself, so both are resolved to the entrant to read its lobby index.
					GDEntrantObject entrant = (vehicle != null) ? vehicle.Entrant : osdComponent.Object as GDEntrantObject;
					if (entrant != null)
					{
						DAOLobby lobby = entrant.Persona.GetDAO<DAOLobby>();
						if (lobby.LobbyIndex == m_lobbyIndex)
						{
							base.RegisterOsdComponent(osdComponent);

							// Only queues the recolour; the next _Update applies it.
							if (m_cachedEntrant != null)
							{
								m_colourUpdateQueued = true;
							}
						}
					}
				}
			}
		}
		
		public override void UnregisterOsdComponent(GDOsdComponent osdComponent)
		{
			if (osdComponent != null && osdComponent.IsLocallyControlled == true)
			{
				if (osdComponent is GDOsdAbilityIndicator ||
					osdComponent is GDOsdEliminationTargetController)
				{
					GDVehicleObject vehicle = osdComponent.Object as GDVehicleObject;
					GDEntrantObject entrant = (vehicle != null) ? vehicle.Entrant : osdComponent.Object as GDEntrantObject;
					if (entrant != null)
					{
						DAOLobby lobby = entrant.Persona.GetDAO<DAOLobby>();
						if (lobby.LobbyIndex == m_lobbyIndex)
						{
							base.UnregisterOsdComponent(osdComponent);
						}
					}
				}
			}
		}
		
		public override void Initialise()
		{
			base.Initialise();

			// Cleared after base.Initialise, so registrations made before Initialise still pass
			// through the base lead-entrant filter.
			m_leadEntrantOnly = false;

			if (m_cachedEntrant != null)
			{
				SetupColours();
			}
			else
			{
				m_colourUpdateQueued = true;
			}
		}
		
		public override void _Update()
		{
			base._Update();

			if (m_colourUpdateQueued == true)
			{
				SetupColours();
			}
		}

		private void SetupColours()
		{
			if (m_cachedEntrant != null && m_colouredElements != null && m_colouredElements.Length > 0)
			{
				Color colour = m_cachedEntrant.Persona.GetColorFromGameModeProperties();
				
				int elementCount = m_colouredElements.Length;
				for (int elementIndex = 0; elementIndex < elementCount; ++elementIndex)
				{
					// Each element keeps its own alpha, and only the RGB channels come from the
					// entrant's colour.
					colour.a = m_colouredElements[elementIndex].color.a;
					m_colouredElements[elementIndex].color = colour;
				}
				// Cleared only after a tint has been applied, so with no entrant or no elements
				// the request stays queued and is retried every frame.
				m_colourUpdateQueued = false;
			}
		}
	}
}
