/*
 * A garage button showing one customisation category for the local lead persona's current vehicle.
 * Set writes the category title tag and the name tag of the chosen item for m_typeId. If the
 * button has a notification icon, Set also shows it when unlocks of the matching reward type are
 * available for that vehicle. GetTitle returns the same title tags without needing an instance.
 */
using Engine.UI;
using Gameplay;
using Gameplay.Progression;
using Player;

namespace UI
{
  public class UiButtonAbilityPanel : UiButton
  {
    [ShowInUiEditor]
    public UiText m_textCurrent;
    [ShowInUiEditor]
    public EVehicleCustomisationType m_typeId = EVehicleCustomisationType.VehicleSkin;

    public UiButtonAbilityPanel()
    {
    }

    public void Set()
    {
      // Nothing is updated while the owning page is absent or switched off, or when there is no
      // persona manager.
      if (!(m_ownerPage != null) || m_ownerPage.State == UiPage.EState.eState_Off || PersonaManager.Instance() == null)
        return;
      MP_Garage ownerPage = m_ownerPage as MP_Garage;
      Persona leadPersona = PersonaManager.Instance().LocalLeadPersona;
      // Only works on the garage page; under any other owner page the button is left unchanged.
      if (!(ownerPage != null) || leadPersona == null)
        return;
      DAOPlayerCustomisation customisation = leadPersona.GetDAO<DAOPlayerCustomisation>();
      DAOPlayerUnlocks unlocks = leadPersona.GetDAO<DAOPlayerUnlocks>();
      VehicleChoice vehicleCustomisation = customisation.GetVehicleCustomisation(ownerPage.GetCurrentVehicle(), unlocks, false);
      // A type outside these four cases leaves both texts as they were.
      switch (m_typeId)
      {
        case EVehicleCustomisationType.VehicleSkin:
          m_titleText.text = "lng_ability_type_skin";
          m_textCurrent.text = vehicleCustomisation.SkinDescription.m_nameLocTag;
          break;
        case EVehicleCustomisationType.Emote:
          m_titleText.text = "lng_ability_type_emote";
          m_textCurrent.text = vehicleCustomisation.EmoteDescription.m_nameLocTag;
          break;
        case EVehicleCustomisationType.KillMarker:
          m_titleText.text = "lng_ability_type_kill_marker";
          m_textCurrent.text = vehicleCustomisation.KillMarkerDescription.m_nameLocTag;
          break;
        case EVehicleCustomisationType.KillScreenGraphic:
          m_titleText.text = "lng_ability_type_kill_graphic";
          m_textCurrent.text = vehicleCustomisation.KillScreenGraphicDescription.m_nameLocTag;
          break;
      }
      // Without a notification icon, the unlock check is skipped entirely.
      if (!(m_iconNotification != null))
        return;
      DAOPlayerUnlocks notificationUnlocks = leadPersona.GetDAO<DAOPlayerUnlocks>();
      // The reward type is nullable and is passed on as-is.
      Progression.Shared.ERewardType? unlockTypeForCustomisationType = CustomisationSystem.GetRewardTypeFromVehicleCustomisationType(m_typeId);
      bool hasUnlocksAvailable = false;
      // Only the out flag is used; it drives whether the notification is shown.
      notificationUnlocks.ComputeNumberOfAvailableUnlocks(DAOPlayerUnlocks.CountingType.VehicleCategorySpecificOwned, ownerPage.GetCurrentVehicle(), unlockTypeForCustomisationType, out hasUnlocksAvailable);
      SetNotification(hasUnlocksAvailable);
    }

    /// <summary>
    /// Returns the tag Set writes as the title for the given type, or an empty string for any other
    /// type.
    /// </summary>
    public static string GetTitle(EVehicleCustomisationType typeId)
    {
      string lngTag = string.Empty;
      switch (typeId)
      {
        case EVehicleCustomisationType.VehicleSkin:
          lngTag = "lng_ability_type_skin";
          break;
        case EVehicleCustomisationType.Emote:
          lngTag = "lng_ability_type_emote";
          break;
        case EVehicleCustomisationType.KillMarker:
          lngTag = "lng_ability_type_kill_marker";
          break;
        case EVehicleCustomisationType.KillScreenGraphic:
          lngTag = "lng_ability_type_kill_graphic";
          break;
      }
      return lngTag;
    }
  }
}
