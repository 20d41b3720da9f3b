/*
 * Player flow for the battle tutorial: it registers the four tutorial battle states and offers
 * helpers for unlocking vehicle abilities and controlling mega weapon charging. Each helper
 * resolves the entrant's current vehicle and does nothing if the owning object is not an entrant
 * or has no vehicle. Unlocking turns off restriction modifications under the flow component,
 * checking IsEnabled first so only active ones are disabled.
 */
using UnityEngine; 

namespace GameDesign
{
	public class PlayerFlowTutorialBattle : PlayerFlow
	{
		public PlayerFlowTutorialBattle(GDPlayerFlowComponent component)
			: base(component)
		{
		}
		/// <summary>
		/// Lifts only the hiding and the primary restriction; secondary, tertiary and mega
		/// abilities keep whatever restriction they have.
		/// </summary>
		public void EnablePrimaryAbility()
		{
			var entrant = PlayerFlowComponent.Object as GDEntrantObject;
			var vehicle = entrant != null ? entrant.Vehicle : null;
			if (vehicle != null)
			{
				if (vehicle.Modifications.IsEnabled(GDModification.HideAbilities))
				{
					vehicle.Modifications.DisableModification(GDModification.HideAbilities, PlayerFlowComponent);
				}
				if (vehicle.Modifications.IsEnabled(GDModification.DisablePrimaryAbility))
				{
					vehicle.Modifications.DisableModification(GDModification.DisablePrimaryAbility, PlayerFlowComponent);
				}
			}
		}
		/// <summary>
		/// Clears all five restrictions independently, so any subset already off is simply skipped.
		/// </summary>
		public void EnableAllAbilities()
		{
			var entrant = PlayerFlowComponent.Object as GDEntrantObject;
			var vehicle = entrant != null ? entrant.Vehicle : null;
			if (vehicle != null)
			{
				if (vehicle.Modifications.IsEnabled(GDModification.HideAbilities))
				{
					vehicle.Modifications.DisableModification(GDModification.HideAbilities, PlayerFlowComponent);
				}
				if (vehicle.Modifications.IsEnabled(GDModification.DisablePrimaryAbility))
				{
					vehicle.Modifications.DisableModification(GDModification.DisablePrimaryAbility, PlayerFlowComponent);
				}
				if (vehicle.Modifications.IsEnabled(GDModification.DisableSecondaryAbility))
				{
					vehicle.Modifications.DisableModification(GDModification.DisableSecondaryAbility, PlayerFlowComponent);
				}
				if (vehicle.Modifications.IsEnabled(GDModification.DisableTertiaryAbility))
				{
					vehicle.Modifications.DisableModification(GDModification.DisableTertiaryAbility, PlayerFlowComponent);
				}
				if (vehicle.Modifications.IsEnabled(GDModification.DisableMegaAbility))
				{
					vehicle.Modifications.DisableModification(GDModification.DisableMegaAbility, PlayerFlowComponent);
				}
			}
		}
		/// <summary>
		/// Acts only when the mega weapon's cooldown is a GDCooldownMegaInstance; any other
		/// cooldown type is left untouched.
		/// </summary>
		public void SetMegaChargeEnabled(bool enabled)
		{
			var entrant = PlayerFlowComponent.Object as GDEntrantObject;
			var vehicle = entrant != null ? entrant.Vehicle : null;
			if (vehicle != null && vehicle.MegaWeapon != null)
			{
				var cooldownMega = vehicle.MegaWeapon.Cooldown as GDCooldownMegaInstance;
				if (cooldownMega != null)
				{
					cooldownMega.SetChargeEnabled(enabled);
				}
			}
		}
		/// <summary>
		/// The ratio is handed on unchanged, with no clamping in this method.
		/// </summary>
		public void SetMegaChargeRatio(float ratio)
		{
			var entrant = PlayerFlowComponent.Object as GDEntrantObject;
			var vehicle = entrant != null ? entrant.Vehicle : null;
			if (vehicle != null && vehicle.MegaWeapon != null)
			{
				var cooldownMega = vehicle.MegaWeapon.Cooldown as GDCooldownMegaInstance;
				if (cooldownMega != null)
				{
					cooldownMega.SetChargeRatio(ratio);
				}
			}
		}
		/// <summary>
		/// Binds each flow state to its tutorial battle class; the instances are created once here
		/// and reused on every transition.
		/// </summary>
		protected override void RegisterPlayerFlowStates()
		{
			RegisterState(EPlayerFlowState.Init, new PlayerFlowStateTutorialBattleInit(this));
			RegisterState(EPlayerFlowState.StartingBlocks, new PlayerFlowStateTutorialBattleStartingBlocks(this));
			RegisterState(EPlayerFlowState.Playing, new PlayerFlowStateTutorialBattlePlaying(this));
			RegisterState(EPlayerFlowState.Finished, new PlayerFlowStateTutorialBattleFinished(this));
		}
	}
}
