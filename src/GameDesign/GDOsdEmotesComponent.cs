/*
 * Shows a vehicle's emote menu on the on-screen display. OnBecomeValid fetches the
 * GDEmotesComponent from the same object. Registration with the OSD happens only when this vehicle
 * belongs to the local lead entrant. The getters turn the emotes component's open zone into a zone
 * title, per-sub-category emote titles and input icons.
 */
using UnityEngine;

using Engine.UI;

namespace GameDesign
{
	public class GDOsdEmotesComponent : GDOsdComponent
	{
		/// <summary>
		/// Non-null only between OnBecomeValid and OnBecomeInvalid; the public getters use it
		/// without a null check, so they must only be called in that window.
		/// </summary>
		private	GDEmotesComponent			m_emotesComponent					= null;
		
		// -----------------------------------------------------------------------------------------------------------------------------------------------
		// LIFETIME MANAGEMENT
		// -----------------------------------------------------------------------------------------------------------------------------------------------
		public override void OnBecomeValid()
		{
			// Set before the base call and cleared after it in OnBecomeInvalid, so
			// m_emotesComponent is non-null throughout both base calls.
			m_emotesComponent				= m_self.GetGameplayComponent<GDEmotesComponent>();
			base.OnBecomeValid();
		}
		
		// -------------------------------------------------------------------------------------------------------------------------------------------
		public override void OnBecomeInvalid()
		{
			base.OnBecomeInvalid();
			m_emotesComponent				= null;
		}
		
		// -------------------------------------------------------------------------------------------------------------------------------------------
		// OSD
		// -------------------------------------------------------------------------------------------------------------------------------------------
		protected override void RegisterWithOSD()
		{
			// With no emotes component there is nothing to display, so nothing is registered.
			if (m_emotesComponent != null)
			{
				// Validate leadage
				GDEntrantObject entrant	= Gameplay.EntrantSystem.Instance().LocalLeadEntrant;
				// Without a local lead entrant, or when its vehicle is a different object, this
				// vehicle is never registered.
				if (entrant != null)
				{
					GDVehicleObject vehicle = entrant.Vehicle;
					if (vehicle == m_self)
					{
						// Vehicle is lead
						base.RegisterWithOSD();	
					}
				}
			}
		}

		// -------------------------------------------------------------------------------------------------------------------------------------------
		protected override void UnregisterWithOSD()
		{
			if (m_emotesComponent != null)
			{
				// Validate leadage
				GDEntrantObject entrant	= Gameplay.EntrantSystem.Instance().LocalLeadEntrant;
				if (entrant != null)
				{
					GDVehicleObject vehicle = entrant.Vehicle;
					// Applies the same check as RegisterWithOSD before unregistering.
					if (vehicle == m_self)
					{
						// Vehicle is lead
						base.UnregisterWithOSD();	
					}
				}
			}
		}

		// ---------------------------------------------------------------------------------------------------------
		public bool ShouldBeDisplayed()
		{
			// The menu shows while a zone is open, that is, from the first input step until a
			// trigger or the zone timeout clears it.
			return m_emotesComponent.ZoneState.HasValue;
		}

		// ---------------------------------------------------------------------------------------------------------
		public string GetZoneLoctag()
		{
			string Loctag																= string.Empty;

			if (m_emotesComponent.ZoneState.HasValue)
			{
				PlayerInputEmotesZone zone												= m_emotesComponent.ZoneState.Value;

				GDEmoteGroup emotesAsset												= m_emotesComponent.EmotesAsset;
				if (emotesAsset															!= null)
				{
					// Loctags is indexed by the zone's integer value, one title per zone.
					Loctag																= emotesAsset.Loctags[(int)zone];
				}
			}

			return Loctag;
		}

		// ---------------------------------------------------------------------------------------------------------
		public string GetEmoteLoctag(PlayerInputEmotesZone subCategory)
		{
			string Loctag																= string.Empty;

			if (m_emotesComponent.ZoneState.HasValue)
			{
				PlayerInputEmotesZone zone												= m_emotesComponent.ZoneState.Value;

				GDEmoteGroup emotesAsset												= m_emotesComponent.EmotesAsset;
				// Picks the sub-category column of the open zone's row; an empty slot leaves the
				// title as an empty string.
				GDEmote emote															= emotesAsset.Emotes[(int)zone][(int)subCategory];
				if (emote																!= null)
				{
					Loctag																= emote.TitleLoctag;
				}
			}

			return Loctag;
		}

		// ---------------------------------------------------------------------------------------------------------
		public UiKeyIconData GetEmoteButtonIcon(PlayerInputEmotesZone subCategory)
		{
			UiKeyIconData texture														= null;

			GDEmoteGroup emotesAsset													= m_emotesComponent.EmotesAsset;
			// This is the same Conditions list that UpdateComponent reads, so the icon for a
			// sub-category is the input whose condition selects it. Unlike the two title getters,
			// it does not depend on an open zone.
			GDCondition condition														= emotesAsset.Conditions[(int)subCategory];
			if (condition																!= null)
			{
				// The icon is resolved for the persona of the owner of the vehicle's context.
				texture																	= UI.UiInputHelper.GetConditionSprite(m_self.Context.Owner.Persona, condition);
			}

			return texture;
		}
	}
}
