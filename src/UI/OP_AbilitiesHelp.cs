//=============================================================================
// UI.OP_AbilitiesHelp 
//=============================================================================

using System;
using UnityEngine;

namespace UI
{

/// <summary>
/// Overlay listing the four weapon abilities of one vehicle, with the vehicle name in the title. In
/// game, the vehicle is the local lead entrant's, or the persona's lobby selection when car select
/// is open or there is no entrant. Out of game, it is the current vehicle of an originating garage
/// page.
/// </summary>
public class OP_AbilitiesHelp : Engine.UI.OverlayPage
{
    public static readonly int   c_pageId = Engine.HashUtils.HashString("OP_AbilitiesHelp");

    [Engine.UI.ShowInUiEditor]      public Engine.UI.UiText          m_pageTitle;
    [Engine.UI.ShowInUiEditor]      public AbilityDescription        m_abilityUltimate;
    [Engine.UI.ShowInUiEditor]      public AbilityDescription        m_abilityPrimary;
    [Engine.UI.ShowInUiEditor]      public AbilityDescription        m_abilitySecondary;
    [Engine.UI.ShowInUiEditor]      public AbilityDescription        m_abilityTertiary;

    private Gameplay.VehicleProperties m_properties;

    public override int GetPageId()
    {
        return c_pageId;
    }

    public override void Open(Engine.UI.UiPage originatorPage)
    {
        // Set before base.Open, so anything base.Open starts already uses unscaled time.
        SetAnimUseUnscaledTime( true );
        base.Open(originatorPage);
        Focus = true;

        // Tutorial lobbies pause the game while this page is open; Close unpauses under the same
        // lobby check.
        if (LevelLoadingContext.Instance().LobbyType == Gameplay.ELobbyType.Tutorial)
        {
            GameStateLevel gameStateLevel = GameStateLevel.Instance();
            if (gameStateLevel != null)
            {
                gameStateLevel.SetGamePaused(true);
            }
        }

        m_properties = null;

        if (Engine.GameStateManager.Instance().InGame)
        {
            GameDesign.GDEntrantObject entrant = null;

            // While the car-select overlay is open the live entrant is ignored and the lobby
            // selection from DAOLobby is used instead.
            if (Engine.UI.OverlaySystem.Instance().IsPageOpen(OP_CarSelect.c_pageId) == false)
            {
                entrant = Gameplay.EntrantSystem.Instance().LocalLeadEntrant;
            }

            if( entrant != null )
            {
                m_properties = entrant.VehiclePropertiesSafe;
            }
            else
            {
                // otherwise get vehicle from persona lobby dao
                Player.Persona persona = Player.PersonaManager.Instance().LocalLeadPersona;
                if( persona != null )
                {
                    Player.DAOLobby daoLobby = persona.GetDAO<Player.DAOLobby>();
                    m_properties = Gameplay.VehicleLoaderModule.Instance().GetVehicleProperties(daoLobby.VehicleSelection.UnsafeIndex);
                }
        }
        }
        else
        {
            // Outside a game only a garage originator supplies a vehicle; any other originator
            // leaves m_properties null, and the page closes below.
            MP_Garage garage = originatorPage as MP_Garage;

            if( garage != null )
            {
                m_properties = garage.GetCurrentVehicle();
            }
        }

        if (m_properties != null)
        {
            // Weapons is indexed by GDWeaponType values; the ultimate slot shows the Mega weapon.
            m_abilityUltimate.SetWaepon(m_properties.Weapons[(int)GameDesign.GDWeaponType.Mega]);

            m_abilityPrimary.SetWaepon(m_properties.Weapons[(int)GameDesign.GDWeaponType.Primary]);
            m_abilitySecondary.SetWaepon(m_properties.Weapons[(int)GameDesign.GDWeaponType.Secondary]);
            m_abilityTertiary.SetWaepon(m_properties.Weapons[(int)GameDesign.GDWeaponType.Tertiary]);

            // The raw title is translated first, and the [VEHICLE_NAME] replace runs on that
            // translated text, so the placeholder has to survive translation.
            m_pageTitle.SetTranslation(Engine.Localisation.GetTranslation(m_pageTitle.rawText));
            m_pageTitle.SetTranslation(m_pageTitle.text.Replace("[VEHICLE_NAME]", Engine.Localisation.GetTranslation(m_properties.LocalisationTag)));
        }
        else
        {
            // can get here during reload when testing but never show empty.
            // should validate this with designers, though.
            Close(this);
        }
    }

    public override void Close(Engine.UI.UiPage causativePage, bool force = false)
    {
        if (LevelLoadingContext.Instance().LobbyType == Gameplay.ELobbyType.Tutorial)
        {
            GameStateLevel gameStateLevel = GameStateLevel.Instance();
            if (gameStateLevel != null)
            {
                gameStateLevel.SetGamePaused(false);
            }
        }

        Focus = false;

        base.Close(causativePage, force);
    }

    public override Engine.CameraID GetCameraId()
    {
        // Uses whatever camera the UI module currently has, so the overlay draws over the active
        // page.
        return Engine.UI.EngineUiModule.Instance().GetCurrentCamera();
    }
}
}
