/*
 * Finds the controller icon to show for a weapon's activation input. GetButtonSprite uses the
 * weapon's ActivationInput condition when one is set. Otherwise it takes the first hold-charge
 * activation condition that yields an icon. GetConditionSprite maps a pad-axis or pad-button
 * condition to an icon for the given persona and returns null for any other condition.
 */
using UnityEngine;
using Player;
using GameDesign;
using Engine;
using Engine.UI;

namespace UI
{
	public class UiInputHelper
	{
		//For buttons with a controller, returns a sprite that symbolises the button for that character/controller configuration
		//return null if no sprite is found
		public static UiKeyIconData GetButtonSprite(GDWeaponComponent weaponComponent)
		{
			UiKeyIconData result = null;

			// This stays null when the context has no owner, and it is still passed on to
			// GetButtonIcon.
			Persona ownerPersona = null;
			if (weaponComponent.Object.Context.Owner != null)
				ownerPersona = weaponComponent.Object.Context.Owner.Persona;

			GDWeapon weaponData = weaponComponent.WeaponAsset;
			GDCondition storedActivationInput = weaponData.ActivationInput;

			if (storedActivationInput != null)
				result = GetConditionSprite(ownerPersona, storedActivationInput);
			else if ( weaponData.Cooldown as GDCooldownHoldCharge != null )
			{
				var holdChargeCooldown = weaponData.Cooldown as GDCooldownHoldCharge;

				// A condition that gives no icon falls through to the next one; if none gives an
				// icon, null is returned.
				for (int iCondition=0, numConditions=holdChargeCooldown.ActivationConditions.Length; iCondition<numConditions; ++iCondition)
				{
					result = GetConditionSprite( ownerPersona, holdChargeCooldown.ActivationConditions[iCondition] );
					if ( result != null )
						break;
				}
			}

			return result;
		}

		public static UiKeyIconData GetConditionSprite( Persona persona, GDCondition activationCondition )
		{
			UiKeyIconData result = null;

			if (activationCondition != null)
			{
				if (activationCondition as GDConditionPadAxis != null)
				{
					GDConditionPadAxis conditionAxis = activationCondition as GDConditionPadAxis;
					// AXIS_MAX marks an unset axis, and X is checked before Y. The sign of the
					// threshold picks the direction: 0.5 gives Positive, while 0 or -0.5 gives
					// Negative.
					if (conditionAxis.XAxis != CommonGamePad.CommonAxes.AXIS_MAX)
					{
						if (conditionAxis.ThresholdValue > 0.0f)
							result = UiInputProperties.GetButtonIcon(persona, conditionAxis.XAxis, CommonAxisDirections.Positive, true);
						else
							result = UiInputProperties.GetButtonIcon(persona, conditionAxis.XAxis, CommonAxisDirections.Negative, true);
					}
					else if (conditionAxis.YAxis != CommonGamePad.CommonAxes.AXIS_MAX)
					{
						if (conditionAxis.ThresholdValue > 0.0f)
							result = UiInputProperties.GetButtonIcon(persona, conditionAxis.YAxis, CommonAxisDirections.Positive, true);
						else
							result = UiInputProperties.GetButtonIcon(persona, conditionAxis.YAxis, CommonAxisDirections.Negative, true);
					}
				}
				else if (activationCondition as GDConditionPadButton != null)
				{
					GDConditionPadButton conditionButton = (activationCondition as GDConditionPadButton);
					if (conditionButton.Button != CommonGamePad.CommonButtons.BUTTON_MAX)
						result = UiInputProperties.GetButtonIcon(persona, conditionButton.Button, true);
				}
			}
		
			return result;
		}
	}
}
