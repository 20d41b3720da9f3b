/*
 * Runs the in-game minimap: it fits the map image to the level, places registered markers on it
 * and fades it in or out. Awake records the designed map size; OnVehiclesSpawned then finds the
 * scene's UiMiniMapPlane, resizes the map to the level's aspect ratio and reads the camera pan
 * angle for the game mode. Markers arrive through RegisterGDOsdComponent as pooled
 * MiniMapComponent instances keyed by prefab id, and are placed in sibling order by SortOrder.
 * After initialisation, _Update updates markers, repositions moving ones, advances the fade state
 * machine and hides the canvas by changing its layer. OnLevelFinished clears that state and
 * destroys the marker objects.
 */
using UnityEngine;
using Engine;
using Engine.UI;
using System.Collections.Generic;
using Gameplay;
using GameDesign;

namespace UI
{
	/// <summary>
	/// Markers can register before or after OnVehiclesSpawned; the position and camera angle are
	/// applied later in either case.
	/// </summary>
	public class MiniMap : UiControl
	{
		/// <summary>
		/// Fade states; the Transition states move the animation's progress over
		/// AnimProperties.Duration.
		/// </summary>
		public enum EAnimState
		{
			On,
			Off,
			TransitionOn,
			TransitionOff
		}

		/// <summary>
		/// Parent of all marker objects, resized to the level's aspect ratio.
		/// </summary>
		[SerializeField] private RectTransform m_mapTransform;
		[SerializeField] private UiCanvas m_canvas;
		[SerializeField] private UiImage m_mapTexture;
		[SerializeField] private UiImage m_maskTexture;
		[SerializeField] private AnimProperties m_animProperties;

		/// <summary>
		/// Kept in registration order; drawing order comes from the sibling index set at
		/// registration.
		/// </summary>
		private List<MiniMapComponent> m_mapComponents = new List<MiniMapComponent>(5);
		/// <summary>
		/// Keyed by the registering component's prefab instance id, so each marker prefab has its
		/// own pool.
		/// </summary>
		private Dictionary<int, MiniMapComponentPool> m_componentPools = new Dictionary<int, MiniMapComponentPool>();

		private UiMiniMapPlane m_levelBoundHelper;
		private IntroSequencePropertiesEntry m_introSequenceEntry;
		/// <summary>
		/// True between OnVehiclesSpawned and OnLevelFinished; while false, _Update treats the map
		/// as hidden.
		/// </summary>
		private bool m_initialised = false;
		private float m_cameraAngleOffset = 0f;

		/// <summary>
		/// Set only through the _SetActive override, which doesn't call the base version; it just
		/// feeds MiniMapVisible.
		/// </summary>
		private bool m_active = true;
		/// <summary>
		/// Starts true, so the first _Update that finds the map hidden moves the canvas to the
		/// hidden layer.
		/// </summary>
		private bool m_visible = true;

		/// <summary>
		/// Designed size captured in Awake; the current size is that box shrunk along one axis to
		/// the level's aspect ratio.
		/// </summary>
		private float m_initialMapWidth;
		private float m_initialMapHeight;
		private float m_currentMapWidth;
		private float m_currentMapHeight;

		private GDAnimationBehaviourProgressBar m_animation;

		/// <summary>
		/// True only for the Battle archetype outside LocalDeathmatch; every other archetype
		/// returns false.
		/// </summary>
		public static bool MiniMapEnabled()
		{
			bool miniMapEnabled = false;
			EGameArchetype gameArchetype = LevelLoadingContext.Instance().GameArchetype;
			switch (gameArchetype)
			{
				case EGameArchetype.Battle:
					miniMapEnabled = LevelLoadingContext.Instance().GameMode != EGameMode.LocalDeathmatch;
					break;
			}

			return miniMapEnabled;
		}

		#region Setup Init
		/// <summary>
		/// Recording the size before any resize means each level fits from the original box, not
		/// from a previous level's shape.
		/// </summary>
		public override void Awake()
		{
			base.Awake();
			m_initialMapWidth = m_mapTransform.rect.width;
			m_initialMapHeight = m_mapTransform.rect.height;
		}

		public override void _SetActive(bool active)
		{
			m_active = active;
		}

		public void OnVehiclesSpawned()
		{
			m_initialised = true;

			// Get Intro details for Minimap visibility timings
			IntroSequenceProperties introSequenceProps = GameAssetSystem.GetAsset<IntroSequenceProperties>();
			m_introSequenceEntry = introSequenceProps.GetCurrentIntroSequence();

			m_levelBoundHelper = Object.FindObjectOfType<UiMiniMapPlane>();
			if (m_levelBoundHelper != null)
			{
				m_mapTexture.sprite = m_levelBoundHelper.MiniMapSprite;
				if (m_maskTexture != null)
				{
					m_maskTexture.sprite = m_levelBoundHelper.MaskSprite;
					m_maskTexture._SetActive(m_levelBoundHelper.MaskSprite != null);
				}

				// adjust texture and mask size so that they have the same aspect ratio as the map
				m_currentMapWidth = m_initialMapWidth;
				m_currentMapHeight = m_initialMapHeight;
				// Example: a 200x100 box has ratio 2. A level of ratio 1.5 gives width 100 * 1.5 =
				// 150, so 150x100; a level of ratio 3 gives height 200 / 3 ≈ 66.7.
				float currentAspectRatio = m_levelBoundHelper.GetAspectRatio();
				float initialAspectRatio = m_initialMapWidth / m_initialMapHeight;
				if (currentAspectRatio < initialAspectRatio)
				{
					m_currentMapWidth = m_currentMapHeight * currentAspectRatio;
				}
				else
				{
					m_currentMapHeight = m_currentMapWidth / currentAspectRatio;
				}

				m_mapTransform.sizeDelta = new Vector2(m_currentMapWidth, m_currentMapHeight);
			}

			// Get offset angle from active game properties
			m_cameraAngleOffset = 0f;
			LevelLoadingContext loadingContext = LevelLoadingContext.Instance();
			LevelProperties levelProperties = Engine.LevelManager.Instance().GetCurrentLevelProperties() as LevelProperties;
			CameraPropertiesLevelSpecific cameraSettingsLevelSpecific = levelProperties != null ? levelProperties.CameraProperties : null;
			if (cameraSettingsLevelSpecific != null)
			{
				// Elimination uses its own pan angle and every other mode uses the top-down one;
				// missing settings log an error and keep 0.
				if (loadingContext.GameMode == EGameMode.Elimination)
				{
					EliminationPlayingCameraPropertiesLevelSpecific elimCamProps = cameraSettingsLevelSpecific.EliminationPlaying;
					if (elimCamProps != null)
					{
						m_cameraAngleOffset = elimCamProps.PanAngle;
					}
					else
					{
						Debug.LogErrorFormat("[MiniMap]: Could not retrieve Elimination game camera settings, using an offset angle of 0.");
					}
				}
				else
				{
					TopDownCameraPropertiesLevelSpecific topDownCamProps = cameraSettingsLevelSpecific.TopDown;
					if (topDownCamProps != null)
					{
						m_cameraAngleOffset = topDownCamProps.PanAngle;
					}
					else
					{
						Debug.LogErrorFormat("[MiniMap]: Could not retrieve TopDown game camera settings, using an offset angle of 0.");
					}
				}
			}
			else
			{
				Debug.LogErrorFormat("[MiniMap]: Could not retrieve LevelSpecificCameraSettings, using an offset angle of 0.");
			}

			// Update all components
			int numComps = m_mapComponents.Count;
			// Pushes the angle to markers registered before initialisation; later ones get it in
			// RegisterGDOsdComponent.
			for (int i = 0; i < numComps; ++i)
			{
				m_mapComponents[i].CameraAngleOffset = m_cameraAngleOffset;
			}
		}

		/// <summary>
		/// Marker objects are destroyed rather than released to their pools; the pool dictionary
		/// itself is kept.
		/// </summary>
		public void OnLevelFinished()
		{
			m_initialised = false;
			m_cameraAngleOffset = 0f;
			m_levelBoundHelper = null;
			int numComps = m_mapComponents.Count;
			for (int i = 0; i < numComps; ++i)
			{
				Object.Destroy(m_mapComponents[i].gameObject);
			}
			m_mapComponents.Clear();
		}

		/// <summary>
		/// The sibling index starts at 2 and grows by one for each registered marker with a higher
		/// SortOrder. For example, with orders 5, 1 and 3 present, a new order-2 marker goes to
		/// index 4, after both higher ones. If the pool returns null, nothing is registered.
		/// </summary>
		public void RegisterGDOsdComponent(GDMiniMapComponent component)
		{
			MiniMapComponentPool pool = GetComponentPool(component);
			MiniMapComponent comp = pool.Get(component);
			if (comp != null)
			{
				comp.transform.SetParent(m_mapTransform, false);
				int siblingIndex = 2;
				int componentSortOrder = comp.SortOrder;
				int numComps = m_mapComponents.Count;
				for (int i = 0; i < numComps; ++i)
				{
					if (m_mapComponents[i].SortOrder > componentSortOrder)
					{
						siblingIndex += 1;
					}
				}
				comp.transform.SetSiblingIndex(siblingIndex);
				m_mapComponents.Add(comp);
				// A position can only be worked out once the level plane has been found; otherwise
				// the first dynamic update or none places it.
				if (m_levelBoundHelper != null)
				{
					UpdateComponentPosition(m_currentMapWidth, m_currentMapHeight, comp);
				}

				if (m_initialised)
				{
					comp.CameraAngleOffset = m_cameraAngleOffset;
				}
			}
		}

		/// <summary>
		/// Walks backwards so RemoveAt doesn't skip entries, and removes every entry for the
		/// component; each is released to the pool of that component's prefab id.
		/// </summary>
		public void UnregisterGDOsdComponent(GDMiniMapComponent component)
		{
			if (component != null)
			{
				int numComps = m_mapComponents.Count;
				for (int i = numComps - 1; i >= 0; --i)
				{
					MiniMapComponent mapComp = m_mapComponents[i];
					if (mapComp.RegisteredComponent == component)
					{
						m_mapComponents.RemoveAt(i);
						MiniMapComponentPool pool = GetComponentPool(component);
						pool.Release(mapComp);
					}
				}
			}
		}

		/// <summary>
		/// Creates and stores an empty pool the first time a prefab id is seen.
		/// </summary>
		private MiniMapComponentPool GetComponentPool(GDMiniMapComponent component)
		{
			MiniMapComponentPool pool = null;
			int prefabId = component.GetPrefabInstanceID();
			if (!m_componentPools.TryGetValue(prefabId, out pool))
			{
				pool = new MiniMapComponentPool();
				m_componentPools.Add(prefabId, pool);
			}

			return pool;
		}
		#endregion

		#region Update
		/// <summary>
		/// isActive stays false until initialised, which keeps the map hidden before vehicles spawn
		/// and after the level ends.
		/// </summary>
		public override void _Update()
		{
			base._Update();

			bool isActive = false;

			if (m_initialised)
			{
				float dt = Time.deltaTime;

				if (m_canvas != null)
				{
					isActive = MiniMapVisible();
				}

				if (m_levelBoundHelper != null)
				{
					// Every marker updates first; then only markers reporting a dynamic position
					// are moved.
					for (int i = 0; i < m_mapComponents.Count; ++i)
					{
						MiniMapComponent mapComp = m_mapComponents[i];
						mapComp.MiniMapUpdate();
					}

					for (int i = 0; i < m_mapComponents.Count; ++i)
					{
						MiniMapComponent mapComp = m_mapComponents[i];
						if (mapComp.HasDynamicPosition())
						{
							UpdateComponentPosition(m_currentMapWidth, m_currentMapHeight, mapComp);
						}
					}
				}

				if (m_animProperties.Anim != null)
				{
					// Looked up from the animator once and cached after the first successful
					// lookup.
					if (m_animation == null)
					{
						// Grab animator from child transform
						m_animation = m_animProperties.Anim.GetBehaviour<GDAnimationBehaviourProgressBar>();
					}

					if (m_animation != null)
					{
						float animProgress = 0f;
						switch (m_animProperties.State)
						{
							case EAnimState.Off:		// Idle off state
							{
								if (isActive)
								{
									m_animProperties.State = EAnimState.TransitionOn;
									m_animProperties.Timer = 0f;
								}
								break;
							}
							case EAnimState.On:			// Idle on state
							{
								animProgress = 1f;
								if (!isActive)
								{
									m_animProperties.State = EAnimState.TransitionOff;
									m_animProperties.Timer = 0f;
								}
								break;
							}
							case EAnimState.TransitionOff:		// Transitioning to the off state
							{
								m_animProperties.Timer += dt;
								animProgress = 1f - GenericUtils.Clamp( m_animProperties.Timer / m_animProperties.Duration, 0f, 1f );
								// Reversing halfway keeps the progress continuous: with duration
								// 0.5, a fade-out 0.2 s in shows 0.6, and switching sets the timer
								// to 0.3, which also gives 0.3 / 0.5 = 0.6.
								if (isActive)
								{
									m_animProperties.State = EAnimState.TransitionOn;
									m_animProperties.Timer = m_animProperties.Duration - m_animProperties.Timer;
								}
								else if (animProgress <= 0f)
								{
									m_animProperties.State = EAnimState.Off;
									m_animProperties.Timer = 0f;
								}
								break;
							}
							case EAnimState.TransitionOn:		// Transitioning to the on state
							{
								m_animProperties.Timer += dt;
								animProgress = GenericUtils.Clamp( m_animProperties.Timer / m_animProperties.Duration, 0f, 1f );
								if (!isActive)
								{
									m_animProperties.State = EAnimState.TransitionOff;
									m_animProperties.Timer = m_animProperties.Duration - m_animProperties.Timer;
								}
								else if (animProgress >= 1f)
								{
									m_animProperties.State = EAnimState.On;
									m_animProperties.Timer = 0f;
								}
								break;
							}
							default:
							{
								Debug.Assert(false, "[MiniMap]: Invalid animation state received, valid values are On, Off, TransitionOn and TransitionOff.");
								break;
							}
						}
						m_animation.Progress = animProgress;
					}
				}
			}

			// The canvas is hidden by moving it to the hidden-objects layer rather than
			// deactivating it, and only when visibility changes.
			if (m_visible != isActive)
			{
				m_visible = isActive;

				// Assumes that over the lifetime of the game, the visibility of the minimap will change less often than the level ends
				int requiredLayer = isActive ? GDConstants.OsdLayer : GDConstants.HiddenObjectsLayer;
				if (m_canvas != null && m_canvas.gameObject.layer != requiredLayer)
				{
					m_canvas.gameObject.layer = requiredLayer;
				}
			}
		}

		/// <summary>
		/// Treats the plane's map position as running from -1 to 1 and rescales it to the map size;
		/// for example, (-1, 0.5) on a 150x100 map becomes (0, 75).
		/// </summary>
		private void UpdateComponentPosition(float miniMapWidth, float miniMapHeight, MiniMapComponent component)
		{
			Vector3 worldPosition = component.GetWorldPosition();
			Vector2 uvPosition = m_levelBoundHelper.GetPositionOnMap(worldPosition);
			float U = ((uvPosition.x + 1f) * 0.5f);
			float V = ((uvPosition.y + 1f) * 0.5f);

			Vector2 mapPosition = new Vector2(U * miniMapWidth, V * miniMapHeight);

			component.SetMapPosition(mapPosition);
		}

		/// <summary>
		/// Starts from the flag set by _SetActive, then hides the map outside the
		/// Intro-to-Finishing range of flow states (this relies on enum order), and during the
		/// intro follows its timeline. It also hides while the respawn page is not off, and in two
		/// tutorial stages.
		/// </summary>
		private bool MiniMapVisible()
		{
			bool show = m_active;
			LevelFlow flow = LevelFlow.Instance();

			// Check if we are in a state which allows visibility of the Map
			if (flow == null || flow.CurrentState < ELevelFlowState.Intro || flow.CurrentState > ELevelFlowState.Finishing)
			{
				show = false;
			}

			// Check if Map is allowed to be visible based on current state, and time within state
			else if (flow.CurrentState == ELevelFlowState.Intro && m_introSequenceEntry != null)
			{
				float flowTime = (float)flow.CurrentStateTime;
				EStartSequenceOsdElement visibilityState = (EStartSequenceOsdElement)m_introSequenceEntry.MiniMapTimes.GetStateAtTime(flowTime);
				// Shows the map during the intro only when the timeline state is at or after
				// Visible in enum order.
				show &= visibilityState >= EStartSequenceOsdElement.Visible;
			}

			// Check if the Map should be hidden due to high state OSD being visible
			if (show)
			{
				OP_Respawn respawnPage = OverlaySystem.Instance().GetPageById(OP_Respawn.c_pageId) as OP_Respawn;
				show &= respawnPage == null ||
					respawnPage.State == UiPage.EState.eState_Off;
			}

			// Check if we need to hide for tutorial
			if (show && LevelLoadingContext.Instance().LobbyType == ELobbyType.Tutorial)
			{
				Tutorials.TutorialModule.ETutorialStage tutorialStage = Tutorials.TutorialModule.Instance().GetCurrentTutorialStageId();
				switch (tutorialStage)
				{
					case Tutorials.TutorialModule.ETutorialStage.BattleSetup:
					{
						show = false;
						break;
					}
						
					case Tutorials.TutorialModule.ETutorialStage.BattleZones:
					{
						Tutorials.TutorialStageBattleZones stageBattleZones = Tutorials.TutorialModule.Instance().GetCurrentTutorialStage() as Tutorials.TutorialStageBattleZones;
						if (stageBattleZones != null && !stageBattleZones.MessageDismissed)
						{
							show = false;
						}
						break;
					}
				}
			}

			return show;
		}
		#endregion

		#region Data
		/// <summary>
		/// Fade settings and live state; Timer counts seconds into the current transition.
		/// </summary>
		[System.Serializable]
		protected class AnimProperties
		{
			[SerializeField]
			protected Animator m_animator;

			[SerializeField]
			protected float m_duration = 0.5f;


			private float m_timer = 0f;

			/// <summary>
			/// Starting Off means the first frame in which the map is visible begins a fade-in
			/// rather than a jump to fully shown.
			/// </summary>
			private EAnimState m_state = EAnimState.Off;


			public Animator Anim
			{
				get { return m_animator; }
			}

			public float Duration
			{
				get { return m_duration; }
			}

			public float Timer
			{
				get { return m_timer; }
				set { m_timer = value; }
			}

			public EAnimState State
			{
				get { return m_state; }
				set { m_state = value; }
			}
		}
		#endregion
	}
}
