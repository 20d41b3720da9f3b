/*
 * Serializable set of ability panel buttons keyed by vehicle customisation type.
 */
using Engine;
using Gameplay.Progression;
using System;

namespace UI
{
  [Serializable]
  public class UiButtonAbilityPanelArray : EnumeratedProperties<EVehicleCustomisationType, UiButtonAbilityPanel>
  {
  }
}
