/*
 * On a locally controlled object, hands out one powerup weapon at a time, picked by a weighted
 * random draw. Initialisation manually disables the weapon component of every entry in the
 * PowerupWeaponsProperties asset. A PickUpPowerup event then enables one chosen weapon. The update
 * disables it again once the weapon is inactive and its powerup cooldown is depleted.
 * m_activeWeapon is the shared state: null means nothing is held, and a new weapon is equipped
 * only while it is null.
 */
using UnityEngine;
using Gameplay;
using GameDesign;
using XInputDotNetPure;

namespace GameDesign
{
	public class GDPowerupWeaponsComponent : GDComponent
	{

		/// <summary>
		/// Asset listing the powerup weapons with their drop weights and race-position multipliers,
		/// fetched once in InitialiseComponent.
		/// </summary>
		private PowerupWeaponsProperties	m_properties;
		
		/// <summary>
		/// The currently enabled powerup weapon, or null when none is held.
		/// </summary>
		GDWeapon							m_activeWeapon;
		/// <summary>
		/// Holds one weight per powerup entry, in the same order as m_properties.PowerupWeapons,
		/// reused by every draw.
		/// </summary>
		float[]								m_weightScratchBuffer;
		private const float					c_pickupLockoutTime=0.5f;
		/// <summary>
		/// Game time of the last accepted pickup. It starts at zero, so pickups in the first 0.5
		/// seconds of game time are ignored.
		/// </summary>
		double								m_lastPickupTime;

		public GDPowerupWeaponsComponent()
		{
		}

		public override int GetUpdateOrder()
		{
			// Places this component one step after GDWeaponComponent in the update order.
			return GDWeaponComponent.UpdateOrder+1;
		}

		public override void InitialiseComponent(GDObject self)
		{
			base.InitialiseComponent(self);
			
			self.OnOnCustomEventTriggered+=new GDObject.OnCustomEventTriggeredDelegate(OnCustomEventTriggered);
			self.OnUpdateComponent+=new GDObject.UpdateDelegate(UpdateComponent);
			self.OnObjectDestroyed+=new GDObject.ObjectDestroyedDelegate(OnVehicleDestroyed);
			m_properties=Engine.GameAssetSystem.GetAsset<PowerupWeaponsProperties>();
			m_activeWeapon=null;
			// Sized once to the entry count so ChooseRandomWeapon can fill it without allocating
			// on each pickup.
			m_weightScratchBuffer=new float[m_properties.PowerupWeapons.Length];

			int iWeapon; int iWeaponCount=m_properties.PowerupWeapons.Length;
			for(iWeapon=0;iWeapon<iWeaponCount;iWeapon++)
			{
				GDWeaponComponent weaponComp=this.m_self.GetWeaponComponent(m_properties.PowerupWeapons[iWeapon].WeaponEntry.Weapon);
				if(weaponComp!=null)
				{
					weaponComp.SetManuallyDisabled(true,true);
				}
			}
		}

		public void OnVehicleDestroyed(GameDesign.GDStatusChangeType changeType,ref GDContext context)
		{
			UnequipPowerup();
		}
		
		public void OnCustomEventTriggered(GDActionCustomEvent.ECustomEvent type,ref GDContext context)
		{
		    if(IsLocallyControlled)
			{
				switch(type)
				{
				case GDActionCustomEvent.ECustomEvent.PickUpPowerup:
					double time=Engine.GameTime.Time;
					// Pickups closer together than c_pickupLockoutTime are dropped. If the last
					// pickup was at 10.0, an event at 10.3 gives 0.3 and is ignored, while one at
					// 10.6 is accepted.
					float timeSinceLastPickup=(float)(time-m_lastPickupTime);
					if(timeSinceLastPickup>=c_pickupLockoutTime)
					{
						EquipRandomPowerup(false);
						// The timestamp is updated even when EquipRandomPowerup does nothing
						// because a weapon is already held.
						m_lastPickupTime=time;
					}
					break;
				case GDActionCustomEvent.ECustomEvent.UnequipPowerup:
					// Need to get the AI to fire the puke weapon - so it knows to instantly unequip here.
					UnequipPowerup();
					break;
				}
			}
		}

		public void UpdateComponent()
		{
			if(IsLocallyControlled)
			{
				if(m_activeWeapon!=null)
				{
					GDWeaponComponent comp=m_self.GetWeaponComponent(m_activeWeapon);
					GDCooldownPowerupInstance cooldownInstance=comp.Cooldown as GDCooldownPowerupInstance;
					// The weapon is released only when both conditions hold: it is not active and
					// its cooldown is depleted.
					if(!comp.IsActive && cooldownInstance.IsDepleted())
					{
						comp.SetManuallyDisabled(true,false);
						m_activeWeapon=null;
					}
				}
			}
		}
			
		/// <summary>
		/// Builds a weight per entry, then walks the running total until it passes a random value.
		/// With weights 2, 1, 1 the total is 4, and a draw of 2.5 passes the cumulative sum at 3,
		/// so the second entry is chosen. Returns null when every weight is zero.
		/// </summary>
		private GDWeapon ChooseRandomWeapon(bool ignorePosition)
		{
			bool first=false;
			bool last=false;
			bool isAI=false;
			// With ignorePosition, the AI and position flags stay false, so plain DropWeight is
			// used unmultiplied.
			if(!ignorePosition)
			{
				GDVehicleObject vehicle=m_self as GDVehicleObject;
				GDProgressComponent progressComp=vehicle.GetGameplayComponent<GDProgressComponent>();
				if(progressComp!=null)
				{
					// Position 0 is first place; last is the vehicle count minus one.
					if(progressComp.RacingPosition==0)
					{
						first=true;
					}
					else if(progressComp.RacingPosition==Gameplay.VehicleSystem.Instance().GetVehicleCount()-1)
					{
						last=true;
					}
				}
				GDVehicleAIComponent aiComp=vehicle.VehicleAI;
				// A vehicle under active AI control draws with AIDropWeight instead of DropWeight.
				isAI=aiComp.IsBeingActivelyControlled;
			}
			// Weight things
			float totalWeight=0.0f;
			int iWeaponCount=m_properties.PowerupWeapons.Length;
			for(int iWeapon=0;iWeapon<iWeaponCount;iWeapon++)
			{
				PowerupWeaponEntry entry=m_properties.PowerupWeapons[iWeapon];

				float weight;
				if(isAI)
				{
					weight=entry.AIDropWeight;
				}
				else
				{
					weight=entry.DropWeight;
				}
				// First place takes precedence over last, so at most one multiplier is applied.
				if(first)
				{
					weight*=entry.FirstPositionMultiplier;
				}
				else if(last)
				{
					weight*=entry.LastPostionMultiplier;
				}
				totalWeight+=weight;
				
				m_weightScratchBuffer[iWeapon]=weight;
			}
			// Choose one at random
			if(totalWeight>0)
			{
				float rand=Random.Range(0.0f,totalWeight); // INclusive
				iWeaponCount=m_weightScratchBuffer.Length;
				float cumWeight=0.0f;
				for(int iWeapon=0;iWeapon<iWeaponCount;iWeapon++)
				{
					cumWeight+=m_weightScratchBuffer[iWeapon];
					if(rand<cumWeight)
					{// Chosen
						return m_properties.PowerupWeapons[iWeapon].WeaponEntry.Weapon;
					}
				}
			}
			// Reached when the total weight is zero or no cumulative sum exceeded the draw.
			return null;
		}
		
		private void EquipRandomPowerup(bool ignorePosition)
		{
			if(m_activeWeapon==null)
			{
				// Assigning here means a null result leaves the component still empty and free to
				// try again on the next pickup.
				m_activeWeapon=ChooseRandomWeapon(ignorePosition);
				if(m_activeWeapon!=null)
				{
					GDWeaponComponent comp=m_self.GetWeaponComponent(m_activeWeapon);
					comp.SetManuallyDisabled(false,false);
					GDCooldownPowerupInstance cooldownInstance=comp.Cooldown as GDCooldownPowerupInstance;
					// Enables the weapon first, then notifies the powerup cooldown;
					// UpdateComponent later reads that cooldown's depletion to release it.
					cooldownInstance.OnEnableWeapon();
				}
			}
		}

		/// <summary>
		/// Also called on object destruction and on the UnequipPowerup event; does nothing when no
		/// weapon is held.
		/// </summary>
		public void UnequipPowerup()
		{
			if(m_activeWeapon!=null)
			{
				GDWeaponComponent comp=m_self.GetWeaponComponent(m_activeWeapon);
				comp.SetManuallyDisabled(true,false);
				m_activeWeapon=null;
			}
		}
	}
}
