/*
 * Answers HUD queries about a vehicle's abilities: whether a weapon type is usable, whether the
 * primary ability is buffed or debuffed, whether a weapon needs a full notification, and how many
 * deployables of one asset the owner has. The states component is cached at initialisation and
 * released on destroy. Weapons are found on every call by scanning the vehicle's weapon array for
 * the first match of the requested type.
 */
namespace GameDesign
{
	using Engine;
	using System;
	using System.Collections.Generic;
	using UI;
	using UnityEngine;

	public class GDOsdAbilityIndicator : GDOsdComponent
	{
		/// <summary>
		/// Register key read from the weapon's object to supply the notification count.
		/// </summary>
		private const string c_weaponResurrectTargetCount = "weapon_resurrect_target_count";
		private GDStatesComponent m_cachedStatesComponent;

		public override void InitialiseComponent(GDObject self)
		{
			base.InitialiseComponent(self);

			m_cachedStatesComponent = self.GetGameplayComponent<GDStatesComponent>();
		}

		public override void OnDestroyComponent()
		{
			base.OnDestroyComponent();

			m_cachedStatesComponent = null;
		}

		public bool IsWeaponEnabled(GDWeaponType weaponType)
		{
			bool isEnabled = false;

			GDWeaponComponent weaponComponent = GetWeaponComponent(weaponType);
			if (weaponComponent != null)
			{
				if (!weaponComponent.IsTemporarilyDisabled)
				{
					isEnabled = true;
				}
				else
				{
					// In the tutorial lobby a temporarily disabled weapon stays disabled, with no
					// mode-specific override.
					if (LevelLoadingContext.Instance().LobbyType != Gameplay.ELobbyType.Tutorial)
					{
						bool specialW = false;
						switch (weaponType)
						{
							// Mega and game mode specific weapons are controlled by the overall gamemode
							case GDWeaponType.Mega:
							case GDWeaponType.GameModeSpecific:
								specialW = true;
								break;
							default:
								break;
						};

						if (specialW)
						{
							// Outside bomb and flag modes, a disabled Mega weapon still shows as
							// enabled, while a disabled game-mode weapon does not.
							isEnabled = (weaponType == GDWeaponType.Mega);

							// Special case logic for bomb and flag delivery modes

							Gameplay.LevelFlow levelFlow = Gameplay.LevelFlow.Instance();
							if (levelFlow != null)
							{
								Gameplay.LevelFlowBombDelivery bombDeliveryLevelFlow = levelFlow as Gameplay.LevelFlowBombDelivery;
								if (bombDeliveryLevelFlow != null)
								{
									// The XOR makes the two types exclusive: if the owner is the
									// bomb courier, the game-mode weapon is enabled and Mega is
									// not; otherwise Mega is enabled and the game-mode weapon is
									// not.
									isEnabled = (bombDeliveryLevelFlow.GetBombCourrier() == m_self.Context.Owner) ^ (weaponType == GDWeaponType.Mega);
								}

								Gameplay.LevelFlowCaptureTheFlag captureTheFlagLevelFlow = levelFlow as Gameplay.LevelFlowCaptureTheFlag;
								if (captureTheFlagLevelFlow != null)
								{
									// The enemy team is TeamA unless the owner's vehicle is on
									// TeamA, in which case it is TeamB; with no vehicle or no team
									// it stays TeamA.
									Gameplay.TeamManager.TeamID enemyTeamID = Gameplay.TeamManager.TeamID.TeamA;

									if (m_self.Context.OwnerVehicle != null)
									{
										if (m_self.Context.OwnerVehicle.Team != null)
										{
											if (m_self.Context.OwnerVehicle.Team.ID == enemyTeamID)
											{
												enemyTeamID = Gameplay.TeamManager.TeamID.TeamB;
											}
										}
									}

									// Same XOR as the bomb case, keyed on whether the owner is the
									// courier returned for the enemy team.
									isEnabled = (captureTheFlagLevelFlow.GetFlagCourrier(enemyTeamID) == m_self.Context.Owner) ^ (weaponType == GDWeaponType.Mega);
								}
							}
						}
					}
				}
			}

			return isEnabled;
		}

		public GDWeaponComponent GetWeaponComponent(GDWeaponType weaponType)
		{
			GDWeaponComponent weaponComponent = null;

			GDVehicleObject vehicle = this.m_self as GDVehicleObject;
			if (vehicle != null)
			{
				// Returns the first weapon of the requested type, or null when the object is not a
				// vehicle or has no such weapon.
				int count = vehicle.Weapons.Length;
				for (int i = 0; i < count; ++i)
				{
					GDWeaponComponent weapon = vehicle.Weapons[i];
					if (weapon != null && weapon.WeaponType == weaponType)
					{
						weaponComponent = weapon;
						break;
					}
				}
			}

			return weaponComponent;
		}

		public bool IsBuffed(GDWeaponType weaponType)
		{
			bool isBuffed = false;

			// Currently only primary ability types supported
			if (weaponType == GDWeaponType.Primary && m_cachedStatesComponent != null)
			{
				// Stops at the first active state with either flag: a buff gives true and a debuff
				// gives false, so with both present the result follows dictionary enumeration
				// order.
				Dictionary<GDState, GDStateInstance>.Enumerator enumerator = m_cachedStatesComponent.StateInstances.GetEnumerator();
				while (enumerator.MoveNext())
				{
					GDStateInstance instance = enumerator.Current.Value;
					if (instance != null && instance.IsActive)
					{
						if ((instance.State.Flags & GDStateFlag.PrimaryAbilityBuff) != 0)
						{
							isBuffed = true;
							break;
						}
						else if ((instance.State.Flags & GDStateFlag.PrimaryAbilityDebuff) != 0)
						{
							break;
						}
					}
				}
			}

			return isBuffed;
		}

		public bool IsDebuffed(GDWeaponType weaponType)
		{
			bool isDebuffed = false;

			// Currently only primary ability types supported
			if (weaponType == GDWeaponType.Primary && m_cachedStatesComponent != null)
			{
				// The first active state with either flag decides; a state carrying both flags
				// counts as debuffed here and as buffed in IsBuffed.
				Dictionary<GDState, GDStateInstance>.Enumerator enumerator = m_cachedStatesComponent.StateInstances.GetEnumerator();
				while (enumerator.MoveNext())
				{
					GDStateInstance instance = enumerator.Current.Value;
					if (instance != null && instance.IsActive)
					{
						if ((instance.State.Flags & GDStateFlag.PrimaryAbilityDebuff) != 0)
						{
							isDebuffed = true;
							break;
						}
						else if ((instance.State.Flags & GDStateFlag.PrimaryAbilityBuff) != 0)
						{
							break;
						}
					}
				}
			}

			return isDebuffed;
		}

		public bool IsNotificationRequired(GDWeaponType weaponType, ref int notificationValue)
		{
			bool notificationRequired = false;
			// Reset first, so the caller receives 0 whenever no notification is needed.
			notificationValue = 0;

			GDWeaponComponent weaponComponent = GetWeaponComponent(weaponType);
			UiWeapon uiWeaponProperties = (weaponComponent != null) ? weaponComponent.UiProperties : null;
			if (uiWeaponProperties != null && uiWeaponProperties.RequiresNotificationWhenFull)
			{
				notificationRequired = true;
				// Reads 0 when the register is not set.
				notificationValue = weaponComponent.Object.GetRegisterValueInt(c_weaponResurrectTargetCount, 0);
			}

			return notificationRequired;
		}

		public int CountOwnedObjectsOfType(GDDeployable targetAsset)
		{
			int count = 0;

			// A null owned-objects list counts as zero items; assets are matched by reference
			// equality.
			int ownedCount = (m_self.Context.OwnedObjects != null) ? m_self.Context.OwnedObjects.Count : 0;
			for (int i = 0; i < ownedCount; ++i)
			{
				GDDeployableObject ownedDeployableObject = m_self.Context.OwnedObjects[i] as GDDeployableObject;
				if (ownedDeployableObject != null && ownedDeployableObject.DeployableAsset == targetAsset)
				{
					++count;
				}
			}

			return count;
		}
	};
}
