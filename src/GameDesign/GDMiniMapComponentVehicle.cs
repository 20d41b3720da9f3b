/*
 * Drives one vehicle's minimap marker: each frame UpdateComponent works out whether the marker
 * shows and which state (emoting, dead, invisible or active) it reports, and the UI reads this
 * through ShouldBeActive, GetMiniMapState, GetRotation and GetEmoteIcon. To show, the marker first
 * needs a non-inactive state and an active, destroyed or replaced object, and it is then hidden on
 * objective carriers in capture-the-flag and bomb-delivery modes. Enemy vehicles get a further
 * gate from the nested VisibiltyLogic: they show only near the local lead, early in tutorials, or
 * for a while after a weapon that triggers minimap display. Emote events and weapon activations
 * arrive through subscriptions made in InitialiseComponent and removed in OnDestroyComponent.
 */
using UnityEngine;

namespace GameDesign
{
	public class GDMiniMapComponentVehicle : GDMiniMapComponent
	{
		/// <summary>
		/// The update delegates occur in this relative order. The assumption here is that they mutually rely on each other's information for that frame
		/// </summary>
		private static readonly int s_updateOrder = GDWeaponComponent.UpdateOrder + 1;
		public static int UpdateOrder { get { return s_updateOrder; } }

		public override int GetUpdateOrder()
		{
			return s_updateOrder;
		}

		[SerializeField] private UI.MiniMapComponent m_playerPrefab;
		[SerializeField] private UI.MiniMapComponent m_nonPlayerPrefab;
		/// <summary>
		/// Seconds an emote icon stays up after its event; UpdateComponent clears the icon once the
		/// timer reaches this.
		/// </summary>
		[SerializeField] private float m_emoteDisplayDuration = 1.0f;
		/// <summary>
		/// Seconds an enemy marker stays visible after a display-triggering weapon stops being
		/// active.
		/// </summary>
		[SerializeField] private float m_weaponTriggeredDisplayDuration = 5.0f;
		/// <summary>
		/// Horizontal (XZ) distance within which an enemy counts as in view of the local lead; the
		/// test is strict, so exactly this distance is not close enough.
		/// </summary>
		[SerializeField] private float m_distanceToLocalLead = 5.0F;

		public bool IsLeadVehicle()
		{
			return m_isLeadVehicle;
		}

		private GDMiniMapComponent.ETeamAffiliation m_teamAffiliation;
		/// <summary>
		/// Starts as Inactive, the enum's first value, so the first UpdateComponent leaves the
		/// marker hidden for that frame.
		/// </summary>
		private EMiniMapStateExtension m_miniMapState;
		private Sprite m_currentEmoteIcon;
		private float m_emoteDisplayTimer;
		private Gameplay.EGameMode m_gameMode = Gameplay.EGameMode.Debug;
		private bool m_currentlyVisible;

		/// <summary>
		/// Stays null for the local lead's own vehicle and for friendly vehicles, which then skip
		/// the proximity and weapon gate.
		/// </summary>
		private VisibiltyLogic m_visibilityLogic;
		private bool m_isLeadVehicle = false;

		private GDEntrantObject m_entrant;
		private GDEventSystem.OnGDEventDelegate m_cachedOnGDEventDelegate;

		public enum EMiniMapStateExtension
		{
			Inactive,
			Active,
			Invisible,
			Dead,
			Emoting
		}

		/// <summary>
		/// Extra visibility gate for enemy vehicles, polled once per frame from UpdateComponent;
		/// IsVisible reflects the latest Update call.
		/// </summary>
		class VisibiltyLogic
		{
			public VisibiltyLogic(GDMiniMapComponentVehicle miniMapComponent)
			{
				m_miniMapComponent = miniMapComponent;
				m_localLeadEntrant = Gameplay.EntrantSystem.Instance().LocalLeadEntrant;
				// Starting the timer at the full duration means a new enemy is not shown by the
				// weapon rule until one of its weapons fires.
				m_weaponUsedTimer = miniMapComponent.m_weaponTriggeredDisplayDuration;

				m_gameMode = LevelLoadingContext.Instance().GameMode;
			}

			public void Update()
			{
				// The timer only advances once the weapon has gone inactive; e.g. with a duration
				// of 5, the weapon is dropped after 5 seconds of accumulated frames and the timer
				// stops at 5 or more.
				if (m_lastActivatedWeapon != null && !m_lastActivatedWeapon.IsActive)
				{
					m_weaponUsedTimer += Time.deltaTime;
					if (m_weaponUsedTimer >= m_miniMapComponent.m_weaponTriggeredDisplayDuration)
					{
						m_lastActivatedWeapon = null;
					}
				}

				// Proximity is tested only when no weapon is holding visibility and the local lead
				// has a vehicle; otherwise the flag is cleared.
				if (m_lastActivatedWeapon == null && m_localLeadEntrant != null && m_localLeadEntrant.Vehicle != null)
				{
					var selfPosition = m_miniMapComponent.GetWorldPosition();
					var otherPosition = m_localLeadEntrant.Vehicle.CachedPosition;

					// Height is ignored: self at (0, 10, 0) and lead at (3, 0, 4) are 5 apart,
					// which with the default threshold of 5 is not in view.
					var selfPosition2d = new Vector2(selfPosition.x, selfPosition.z);
					var otherPosition2d = new Vector2(otherPosition.x, otherPosition.z);

					var relativePosition = otherPosition2d - selfPosition2d;
					m_inViewOfLocalLead = relativePosition.magnitude < m_miniMapComponent.m_distanceToLocalLead;
				}
				else
				{
					m_inViewOfLocalLead = false;
				}

				// Make non-player vehicles visible at the start of Tutorials.
				m_inTutorial = false;
				if (m_gameMode == Gameplay.EGameMode.TutorialBattle)
				{
					var tutorialSystem = Tutorials.TutorialModule.Instance();
					// Cast to int so stage ids compare numerically; any id below 14 forces
					// visibility.
					int currentStage = (int)tutorialSystem.GetCurrentTutorialStageId();
					if (currentStage < 14)
					{
						m_inTutorial = true;
					}
				}
			}

			public bool IsVisible()
			{
				// Any one condition is enough; the weapon term stays true until the timer counted
				// after deactivation reaches the duration.
				return m_inViewOfLocalLead || m_inTutorial || m_weaponUsedTimer < m_miniMapComponent.m_weaponTriggeredDisplayDuration; 
			}

			public void OnWeaponUsed(GDWeaponComponent weapon)
			{
				// Weapons whose asset does not set TriggersDisplayOnMiniMap are ignored, so firing
				// them reveals nothing.
				if (weapon != null && weapon.WeaponAsset.TriggersDisplayOnMiniMap)
				{
					m_weaponUsedTimer = 0.0f;
					m_lastActivatedWeapon = weapon;
				}
			}

			private GDMiniMapComponentVehicle m_miniMapComponent;
			private GDWeaponComponent m_lastActivatedWeapon;
			private GDEntrantObject m_localLeadEntrant;
			private float m_weaponUsedTimer;
			private bool m_inViewOfLocalLead;
			private bool m_inTutorial;
			private Gameplay.EGameMode m_gameMode = Gameplay.EGameMode.Debug;
		}

		public override void InitialiseComponent(GDObject self)
		{
			base.InitialiseComponent(self);
			// Kept in a field so OnDestroyComponent removes the same delegate that is added here.
			m_cachedOnGDEventDelegate = OnGDEvent;

			GDVehicleObject vehicle = m_self as GDVehicleObject;
			m_entrant = vehicle != null ? vehicle.Entrant : null;
			m_gameMode = LevelLoadingContext.Instance().GameMode;

			self.OnUpdateComponent += UpdateComponent;

			if (vehicle != null)
			{
				for (int i = 0, count = vehicle.Weapons.Length; i < count; ++i)
				{
					var weapon = vehicle.Weapons[i];
					if (weapon != null)
					{
						weapon.OnWeaponActivated += OnVehicleWeaponActivated;
					}
				}
			}

			// With no team the affiliation stays Neutral; any team other than TeamA maps to TeamB.
			m_teamAffiliation = GDMiniMapComponent.ETeamAffiliation.Neutral;
			if (vehicle != null && vehicle.Team != null)
			{
				if (vehicle.Team.ID == Gameplay.TeamManager.TeamID.TeamA) { m_teamAffiliation = GDMiniMapComponent.ETeamAffiliation.TeamA; }
				else { m_teamAffiliation = GDMiniMapComponent.ETeamAffiliation.TeamB; }
			}

			var eventSystem = GDEventSystem.Instance();
			if (eventSystem != null)
			{
				eventSystem.OnGDEvent += m_cachedOnGDEventDelegate;
			}

			m_visibilityLogic = null;

			GDEntrantObject localEntrant = Gameplay.EntrantSystem.Instance().LocalLeadEntrant;
			// The visibility gate is applied only to vehicles that are neither the local lead's
			// own nor on its team.
			if (vehicle != null && vehicle.Entrant != localEntrant && !IsVehicleFriendly(vehicle, localEntrant)) 
			{
				m_visibilityLogic = new VisibiltyLogic(this);
			}

			if (vehicle != null)
			{
				m_isLeadVehicle = vehicle.Entrant.Persona.IsLocalLead;
			}
		}

		public override void OnDestroyComponent()
		{
			var eventSystem = GDEventSystem.Instance();
			if (eventSystem != null)
			{
				eventSystem.OnGDEvent -= m_cachedOnGDEventDelegate;
			}

			GDVehicleObject vehicle = m_self as GDVehicleObject;
			if (vehicle != null)
			{
				for (int i = 0, count = vehicle.Weapons.Length; i < count; ++i)
				{
					var weapon = vehicle.Weapons[i];
					if (weapon != null)
					{
						weapon.OnWeaponActivated -= OnVehicleWeaponActivated;
					}
				}
			}

			base.OnDestroyComponent();
		}

		public override int GetPrefabInstanceID()
		{
			// Mirrors InstantiatePrefab's choice, so the returned ID is that of the prefab which
			// would be instantiated: the player prefab only for the local lead's vehicle.
			UI.MiniMapComponent prefab = m_nonPlayerPrefab;
			GDVehicleObject vehicle = m_self as GDVehicleObject;
			GDEntrantObject localEntrant = Gameplay.EntrantSystem.Instance().LocalLeadEntrant;
			if (vehicle.Entrant == localEntrant)
			{
				prefab = m_playerPrefab;
			}

			return prefab.GetInstanceID();
		}

		public override UI.MiniMapComponent InstantiatePrefab()
		{
			UI.MiniMapComponent miniMapComponent = null;
			GDVehicleObject vehicle = m_self as GDVehicleObject;
			GDEntrantObject localEntrant = Gameplay.EntrantSystem.Instance().LocalLeadEntrant;
			if (vehicle.Entrant == localEntrant)
			{
				miniMapComponent = GameObject.Instantiate(m_playerPrefab);
				miniMapComponent.LinkWorldObjectComponent(this);
			}
			else
			{
				miniMapComponent = GameObject.Instantiate(m_nonPlayerPrefab);
				miniMapComponent.LinkWorldObjectComponent(this);
			}

			return miniMapComponent;
		}

		public override bool ShouldBeActive()
		{
			// Returns the value computed in the last UpdateComponent; nothing is recomputed here.
			return m_currentlyVisible;
		}

		public override Quaternion GetRotation()
		{
			Quaternion rotation = Quaternion.identity;

			switch (m_miniMapState)
			{
				// Only Active markers follow the vehicle's rotation; every other state reports the
				// identity rotation.
				case EMiniMapStateExtension.Active:
				{
					rotation = m_self.CachedRotation;
				}
				break;
			}

			return rotation;
		}

		public override int GetMiniMapState()
		{
			// Returned as the enum's integer value, e.g. Dead is 3.
			return (int)m_miniMapState;
		}

		public override ETeamAffiliation GetTeamAffiliation()
		{
			return m_teamAffiliation;
		}

		public Sprite GetEmoteIcon()
		{
			return m_currentEmoteIcon;
		}

		public void UpdateComponent()
		{
			// Emote state is a little weird as it runs independently to the minimap state until it's finished. So do it seperately.
			if (m_currentEmoteIcon != null)
			{
				// Counts up from the zero set in OnGDEvent; with the default 1 second the icon
				// clears on the first frame at or past 1 second.
				m_emoteDisplayTimer += Time.deltaTime;
				if (m_emoteDisplayTimer >= m_emoteDisplayDuration)
				{
					m_currentEmoteIcon = null;
				}
			}

			// Reads m_miniMapState from the previous update, since the state is only reassigned at
			// the end of this method.
			m_currentlyVisible = m_miniMapState != EMiniMapStateExtension.Inactive && (m_self.Status == GDObjectStatus.Active || m_self.Status == GDObjectStatus.Destroyed || m_self.Status == GDObjectStatus.Replaced);
			if (m_currentlyVisible)
			{
				switch(m_gameMode)
				{
					case Gameplay.EGameMode.CaptureTheFlag:
						{
							var lfCaptureTheFlag = Gameplay.LevelFlow.Instance() as Gameplay.LevelFlowCaptureTheFlag;
							if (lfCaptureTheFlag != null)
							{
								int flagCount = lfCaptureTheFlag.GetFlagCount();
								for (int i = 0; i < flagCount; ++i)
								{
									var courrier = lfCaptureTheFlag.GetFlagCourrier(i);
									// A vehicle carrying any flag is hidden; the loop stops at the
									// first match.
									if (m_entrant == courrier)
									{
										m_currentlyVisible = false;
										break;
									}
								}
							}
						}
						break;

					case Gameplay.EGameMode.BombDelivery:
						{
							var lfBombDelivery = Gameplay.LevelFlow.Instance() as Gameplay.LevelFlowBombDelivery;
							if (lfBombDelivery != null)
							{
								var courrier = lfBombDelivery.GetBombCourrier();
								// Hidden only while this entrant is the bomb carrier.
								m_currentlyVisible = (m_entrant != courrier);
							}
						}
						break;
				}
			}

			if (m_visibilityLogic != null)
			{
				m_visibilityLogic.Update();
				// AND-ed in, so this gate can only hide a marker the earlier checks allowed, never
				// reveal one.
				m_currentlyVisible &= m_visibilityLogic.IsVisible();
			}

			if (m_currentEmoteIcon != null)
			{
				// Priority order: an emote wins over death, death over the InvisibleOnMiniMap
				// modification, and anything else is Active.
				m_miniMapState = EMiniMapStateExtension.Emoting;
			}
			else if (m_self.Status == GDObjectStatus.Destroyed)
			{
				m_miniMapState = EMiniMapStateExtension.Dead;
			}
			else if (m_self.Modifications != null && m_self.Modifications.IsEnabled(GDModification.InvisibleOnMiniMap))
			{
				m_miniMapState = EMiniMapStateExtension.Invisible;
			}
			else
			{
				m_miniMapState = EMiniMapStateExtension.Active;
			}
		}

		public void OnGDEvent(ref GDEventData eventData)
		{
			// Only emote events owned by this vehicle count; IntValue is used as an index into the
			// emote queue.
			if (eventData.Type == GDEventType.Emote && eventData.Context.OwnerVehicle == m_self)
			{
				var emoteInstance = EmoteSystem.Instance().GetEmoteInstanceInQueueByIndex(eventData.IntValue);
				// Emotes without the Minimap behaviour flag leave any current icon and its timer
				// untouched.
				if (emoteInstance != null && (emoteInstance.Entry.Behaviour & EmoteBehaviour.Minimap) != 0)
				{
					m_currentEmoteIcon = emoteInstance.Entry.MiniMapIcon;
					m_emoteDisplayTimer = 0.0f;
				}
			}
		}

		private bool IsVehicleFriendly(GDVehicleObject vehicle, GDEntrantObject localLeadEntrant)
		{
			bool friendly = false;
			// With teams disabled no vehicle is friendly, so every other vehicle gets the
			// visibility gate.
			if (vehicle != null && LevelLoadingContext.Instance().TeamsEnabled)
			{
				// If the local entrant is null (eg spectators) use a default team value. This will be opposite team to the vehicle, so therefore shows as an enemy
				Gameplay.TeamManager.TeamID localEntrantTeam = Gameplay.TeamManager.TeamID.TeamB;
				// The net effect is that a present local lead's team replaces the TeamB default.
				if (localLeadEntrant != null &&
					localLeadEntrant.Team.ID != localEntrantTeam)
				{
					localEntrantTeam = localLeadEntrant.Team.ID;
				}

				friendly = (localEntrantTeam == vehicle.Team.ID);
			}

			return friendly;
		}

		private void OnVehicleWeaponActivated(GDWeaponComponent weaponComponent)
		{
			// Own and friendly vehicles have no gate, so their weapon activations are dropped
			// here.
			if (m_visibilityLogic != null)
			{
				m_visibilityLogic.OnWeaponUsed(weaponComponent);
			}
		}
	}
}
