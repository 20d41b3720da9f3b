/*
 * Drives the territories overlay: territory objects from game mode indicator components are added
 * to or removed from a single territory state indicator, and every other component goes to the
 * local abilities group. The territory indicator starts hidden on Initilise, and CustomUpdate then
 * keeps it shown only while the respawn overlay is closed.
 */
using UnityEngine;

namespace UI
{
	public class GameModeIndicatorTerritories : GameModeIndicator
	{
		[SerializeField]
		private TerritoryStateIndicator m_territoryStateIndicator;

		[SerializeField]
		private UiAbilityGroup m_localAbilitiesGroup;

        /// <summary>
        /// Mirrors the territory indicator's active state so CustomUpdate only toggles it on a
        /// change.
        /// </summary>
        private bool m_indicatorActive;

		#region Base overrides
		public override void RegisterGDOsdComponent(GameDesign.GDOsdComponent component)
		{
			base.RegisterGDOsdComponent(component);

			// Without a territory indicator assigned, territory components fall through to the
			// abilities group.
			if (m_territoryStateIndicator != null && component is GameDesign.GDGameModeIndicatorComponent
				&& component.Object is GameDesign.GDContraptionTerritory )
			{
				GameDesign.GDContraptionTerritory territoryObject = component.Object as GameDesign.GDContraptionTerritory;
				m_territoryStateIndicator.AddTerritoryObject ( territoryObject );
			}
			else if (m_localAbilitiesGroup != null)
			{
				m_localAbilitiesGroup.RegisterOsdComponent(component);
			}
		}

		public override void UnregisterGDOsdComponent(GameDesign.GDOsdComponent component)
		{
			base.UnregisterGDOsdComponent(component);

			if (m_territoryStateIndicator != null && component is GameDesign.GDGameModeIndicatorComponent
				&& component.Object is GameDesign.GDContraptionTerritory)
			{
				GameDesign.GDContraptionTerritory territoryObject = component.Object as GameDesign.GDContraptionTerritory;
				m_territoryStateIndicator.RemoveTerritoryObject ( territoryObject );
			}
            else if (m_localAbilitiesGroup != null)
            {
                m_localAbilitiesGroup.UnregisterOsdComponent(component);
            }
        }

		public override void Initilise ()
        {
            base.Initilise ();

            if (m_localAbilitiesGroup != null)
            {
                m_localAbilitiesGroup._SetActive (true);
                m_localAbilitiesGroup.Initialise ();
            }


            if ( m_territoryStateIndicator != null )
            {
				// The indicator starts hidden with the mirror flag false, so the first
				// CustomUpdate with no respawn overlay open switches it on.
				m_indicatorActive = false;
				m_territoryStateIndicator._SetActive(false);
                m_territoryStateIndicator.UpdateTeamColours (false);
            }
        }

        /// <summary>
        /// Shuts the abilities group down before the base class tears down.
        /// </summary>
        public override void Shutdown ()
        {
            if ( m_localAbilitiesGroup != null )
            {
                m_localAbilitiesGroup.Shutdown ();
                m_localAbilitiesGroup._SetActive (false);
            }

            base.Shutdown ();
        }

		public override void CustomUpdate(Engine.UI.UiTimeDelta timeDelta)
		{
			base.CustomUpdate(timeDelta);

            // Update overlapping states.
            // Need this to animate indicator properly on respawn.
            bool visible = !m_respawnOverlayOpen;
            // Only switches on a change, and never when no territory indicator is assigned.
            if (m_territoryStateIndicator != null && m_indicatorActive != visible)
            {
                m_indicatorActive = visible;
                m_territoryStateIndicator._SetActive(visible);
            }
		}
		#endregion Base overrides

		public override void Awake()
		{
			base.Awake();
		}
	}
}
