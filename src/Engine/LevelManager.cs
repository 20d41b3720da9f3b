/*
 * Holds the list of level assets and their matching properties assets. It loads or unloads the
 * current level as a set of scenes, one for each enabled layer, through GameManager. A load or
 * unload call only starts the work; Update then polls the scenes and moves through NotLoaded,
 * Loading, Loaded and Unloading. Layer switches can only change while nothing is loaded. The level
 * data arrives in OnGameAssetsLoaded, either during Initialise or later from the asset system's
 * event. If a preloaded scene belongs to a level, that level is adopted as already loaded.
 */
using System.IO;
using System.Collections.Generic;

namespace Engine
{
	public class LevelManager : GameModule
	{
		private enum State
		{
			NotLoaded,
			Loading,
			Loaded,
			Unloading,
		};
		
		private static LevelManager s_instance;
		/// <summary>
		/// Null until OnGameAssetsLoaded runs, which is what Initalised reports.
		/// </summary>
		private LevelSetup[] m_levels;
		private LevelSetup m_currentLevel;
		/// <summary>
		/// Parallel to m_levels by index. An entry is null when no asset named "&lt;level
		/// name&gt;_Properties" exists.
		/// </summary>
		private LevelPropertiesBase[] m_levelProperties;
		private LevelPropertiesBase m_currentLevelProperties;
		/// <summary>
		/// Indexed by LevelLayer, and that index also selects the matching entry of a level's
		/// SceneReferences. MainArt and MainDesign are always true.
		/// </summary>
		private bool[] m_loadLayers;
		/// <summary>
		/// Defaults to NotLoaded; Initialise sets it again.
		/// </summary>
		private State m_state;
		/// <summary>
		/// Filled by ProcessPreloadedScenes and consumed and cleared by OnGameAssetsLoaded. The
		/// names are used only if that handler runs after they were stored.
		/// </summary>
		private string[] m_preloadedSceneNames;

		public LevelManager() { s_instance = this; }

		public static LevelManager Instance()
		{
			return s_instance;
		}

		public bool Initalised
		{
			get { return m_levels != null; }
		}

		public int GetLevelCount()
		{
			return m_levels.Length;
		}

		public LevelSetup GetLevelAt(int index)
		{
			return m_levels[index];
		}

		/// <summary>
		/// Linear search by asset name; the first match wins, and null is returned if none matches.
		/// </summary>
		public LevelSetup GetLevelByName(string name)
		{
			for(int i = 0; i < m_levels.Length; i++)
			{
				if(m_levels[i].name.Equals(name))
				{
					return m_levels[i];
				}
			}
			return null;
		}

		public LevelPropertiesBase GetLevelPropertiesAt(int index)
		{
			return m_levelProperties[index];
		}

		public LevelPropertiesBase GetPropertiesByLevelName(string name)
		{
			for (int i = 0; i < m_levels.Length; i++)
			{
				if (m_levels[i].name.Equals(name))
				{
					return m_levelProperties[i];
				}
			}
			return null;
		}
		
		/// <summary>
		/// Clears only the layers after MainDesign; MainArt and MainDesign stay on.
		/// </summary>
		public void DisableAllLayers()
		{
			// Must not be called while a level is loaded
			if(m_state != State.NotLoaded)
			{
				return;
			}

			for(int i = (int)LevelLayer.MainDesign + 1; i < m_loadLayers.Length; i++)
			{
				m_loadLayers[i] = false;
			}
		}

		public void SetLayerEnabled(LevelLayer layer, bool enabled)
		{
			// Must not be called while a level is loaded
			if(m_state != State.NotLoaded)
			{
				return;
			}

			if(layer == LevelLayer.MainArt || layer == LevelLayer.MainDesign)
			{
				return;
			}

			// The layer value is used directly as an index into the switch array, so it must be
			// below the LevelLayer count.
			m_loadLayers[(int)layer] = enabled;
		}
		
		/// <summary>
		/// Reports the stored switch, not whether a scene is actually loaded. MainArt and
		/// MainDesign always report true.
		/// </summary>
		public bool IsLayerEnabled(LevelLayer layer)
		{
			bool isLoaded = true;
			
			if (layer != LevelLayer.MainArt && layer != LevelLayer.MainDesign)
			{
				isLoaded = m_loadLayers[(int)layer];
			}
			
			return isLoaded;
		}

		/// <summary>
		/// Chooses the level, resets the optional layers, and turns on the layers the current game
		/// mode requires. It then asks GameManager to load the scene for each enabled layer and
		/// returns at once; Update completes the load.
		/// </summary>
		public void LoadLevel(int index)
		{
			if(m_state != State.NotLoaded)
			{
				return;
			}

			GameManager gm = GameManager.Instance();

			m_currentLevel = m_levels[index];
			m_currentLevelProperties = m_levelProperties[index];

			DisableAllLayers();

			Gameplay.GameModeProperties gameMode = Gameplay.GameModeSpecificProperties.GetCurrentGameModeProperties();
			int requiredLayerListCount = gameMode.RequiredDesignLayers.Length;

			// this must be done here because because the flow type is set much later, so when this is run
			// at that point no game mode is set!
			for(int i = 0; i < requiredLayerListCount; ++i)
			{
				SetLayerEnabled(gameMode.RequiredDesignLayers[i], true);
			}

			for(int i = 0; i < m_currentLevel.SceneReferences.Length; i++)
			{
				// Scene index i is checked against layer switch i. Entries with an empty file name
				// are not loaded.
				if(m_loadLayers[i])
				{
					string sceneName = m_currentLevel.SceneReferences[i];
					string sceneShortName = Path.GetFileNameWithoutExtension(sceneName);
					if(sceneShortName != null && sceneShortName.Length > 0)
					{
						gm.LoadScene(sceneShortName);
					}
				}
			}

			m_state = State.Loading;
		}

		/// <summary>
		/// Returns true once a level with this name exists, even if LoadLevel then returns early
		/// because the state is not NotLoaded.
		/// </summary>
		public bool LoadLevelByName(string name)
		{
			for(int i = 0; i < m_levels.Length; i++)
			{
				if(m_levels[i].name.Equals(name))
				{
					LoadLevel(i);
					return true;
				}
			}
			return false;
		}

		public void LoadLevelFromContext()
		{
			LoadLevelByName(LevelLoadingContext.Instance().LevelName);
		}

		public bool IsLevelLoaded()
		{
			return m_state == State.Loaded;
		}

		/// <summary>
		/// Only acts when fully loaded. Unloads the scenes for the same layer switches used to
		/// load, so the switches must not differ from load time.
		/// </summary>
		public void UnloadLevel()
		{
			if(m_state != State.Loaded)
			{
				return;
			}

			GameManager gm = GameManager.Instance();

			for(int i = 0; i < m_currentLevel.SceneReferences.Length; i++)
			{
				if(m_loadLayers[i])
				{
					string sceneName = m_currentLevel.SceneReferences[i];
					string sceneShortName = Path.GetFileNameWithoutExtension(sceneName);
					gm.UnloadScene(sceneShortName);
				}
			}
			m_state = State.Unloading;
		}

		public bool IsLevelUnloaded()
		{
			return m_state == State.NotLoaded;
		}

		/// <summary>
		/// While loading, returns the mean progress of the enabled scenes, counting a scene that is
		/// no longer loading as 1. For example, scenes at 0.2 and 0.5 plus one finished give (0.2 +
		/// 0.5 + 1) / 3, about 0.57. Unloading always reports 0.5.
		/// </summary>
		public float GetLoadingProgression()
		{
			switch(m_state)
			{
				case State.NotLoaded:
				{
					return 0.0f;
				}
				case State.Loading:
				{
					GameManager gm = GameManager.Instance();

					int numScenes = 0;
					float progression = 0.0f;
					for(int i = 0; i < m_currentLevel.SceneReferences.Length; i++)
					{
						if(m_loadLayers[i])
						{
							string sceneName = m_currentLevel.SceneReferences[i];
							string sceneShortName = Path.GetFileNameWithoutExtension(sceneName);
							
							float sceneProgression;
							if(gm.IsSceneLoading(sceneShortName, out sceneProgression) == false)
							{
								sceneProgression = 1.0f;
							}
							
							progression += sceneProgression;
							numScenes++;
						}
					}
					return progression / numScenes;
				}
				case State.Loaded:
				{
					return 1.0f;
				}
				case State.Unloading:
				{
					return 0.5f;
				}
			}
			return 0.0f;
		}

		public LevelSetup GetCurrentLevel()
		{
			return m_currentLevel;
		}

		public LevelPropertiesBase GetCurrentLevelProperties()
		{
			return m_currentLevelProperties;
		}

		/// <summary>
		/// Targets the level's first scene reference. It should be paired with
		/// EndAddGameObjectsToLevel; both do nothing when no level is current.
		/// </summary>
		public void BeginAddGameObjectsToLevel()
		{
			if(m_currentLevel != null)
			{
				GameManager gm = GameManager.Instance();

				string sceneName = m_currentLevel.SceneReferences[0];
				string sceneShortName = Path.GetFileNameWithoutExtension(sceneName);
				
				UnityEngine.SceneManagement.Scene scene = gm.GetSceneByName(sceneShortName);
				gm.BeginAddGameObjectsToScene(scene);
			}
		}

		public void EndAddGameObjectsToLevel()
		{
			if(m_currentLevel != null)
			{
				GameManager gm = GameManager.Instance();
				gm.EndAddGameObjectsToScene();
			}
		}

		#region GameModule Overrides
		/// <summary>
		/// MainArt and MainDesign are on from the start and cannot be turned off.
		/// </summary>
		public override void Initialise()
		{
			// The layer count comes from the LevelLayer enum, so the switch array has one entry
			// per layer.
			int numLayers = EnumUtils.Count<LevelLayer>();
			m_loadLayers = new bool[numLayers];
			m_loadLayers[(int)LevelLayer.MainArt] = true;
			m_loadLayers[(int)LevelLayer.MainDesign] = true;

			m_state = State.NotLoaded;

			// If assets are not loaded yet, the level lists stay null until the asset system
			// raises its event.
			if(GameAssetSystem.IsLoaded())
			{
				OnGameAssetsLoaded();
			}
			else
			{
				GameAssetSystem.OnGameAssetsLoaded += new GameAssetSystem.OnGameAssetsLoadedDelegate(OnGameAssetsLoaded);
			}
		}

		public override void ProcessPreloadedScenes(UnityEngine.SceneManagement.Scene[] preloadedScenes)
		{
			int numScenes = preloadedScenes.Length;
			m_preloadedSceneNames = new string[numScenes];
			for(int i = 0; i < numScenes; i++)
			{
				m_preloadedSceneNames[i] = preloadedScenes[i].name;
			}
		}

		public override void Update()
		{
			switch(m_state)
			{
				case State.NotLoaded:
				{
				}
				break;
				case State.Loading:
				{
					GameManager gm = GameManager.Instance();

					// Check if all scenes are finished loading
					bool isAnySceneLoading = false;
					// Stops at the first enabled scene still loading. Only when none are loading
					// does the level's first scene become active and the state become Loaded.
					for(int i = 0; i < m_currentLevel.SceneReferences.Length; i++)
					{
						if(m_loadLayers[i])
						{
							string sceneName = m_currentLevel.SceneReferences[i];
							string sceneShortName = Path.GetFileNameWithoutExtension(sceneName);
							
							float sceneProgression;
							if(gm.IsSceneLoading(sceneShortName, out sceneProgression))
							{
								isAnySceneLoading = true;
								break;
							}
						}
					}
					
					// Once all are finished, setup currently selected scene and move to next state
					if(!isAnySceneLoading)
					{
						SetupSelectedScene();
						m_state = State.Loaded;
					}
				}
				break;
				case State.Loaded:
				{
					// Nothing to do
				}
				break;
				case State.Unloading:
				{
					GameManager gm = GameManager.Instance();

					// Check if all scenes are finished unloading
					bool isAnySceneLoading = false;
					// Once no enabled scene is still unloading, the state returns to NotLoaded and
					// the current level is cleared, so a new LoadLevel can run.
					for(int i = 0; i < m_currentLevel.SceneReferences.Length; i++)
					{
						if(m_loadLayers[i])
						{
							string sceneName = m_currentLevel.SceneReferences[i];
							string sceneShortName = Path.GetFileNameWithoutExtension(sceneName);
							
							if(gm.IsSceneUnloading(sceneShortName))
							{
								isAnySceneLoading = true;
								break;
							}
						}
					}
					
					if(!isAnySceneLoading)
					{
						m_state = State.NotLoaded;
						m_currentLevel = null;
						m_currentLevelProperties = null;
					}
				}
				break;
			}
		}
		#endregion
		
		/// <summary>
		/// Compares the given name with each level's first scene file name. When nothing matches,
		/// it returns m_levels.Length as a not-found value, so callers test the result against the
		/// length.
		/// </summary>
		public int GetLevelIndexByMainArtScene(string sceneName)
		{
			for(int i = 0; i < m_levels.Length; i++)
			{
				string levelSceneName = m_levels[i].SceneReferences[0];
				string levelShortName = Path.GetFileNameWithoutExtension(levelSceneName);
				
				if(levelShortName.Equals(sceneName))
				{
					return i;
				}
			}
			
			return m_levels.Length;
		}
		
		/// <summary>
		/// Also returns m_levels.Length when no level has this name.
		/// </summary>
		public int GetLevelIndexByName(string levelName)
		{
			for(int i = 0; i < m_levels.Length; i++)
			{
				if (m_levels[i].name == levelName)
				{
					return i;
				}
			}
			
			return m_levels.Length;
		}

		#region Event Handlers
		private void OnGameAssetsLoaded()
		{
			List<UnityEngine.ScriptableObject> levelSetupList = GameAssetSystem.GetAssets<LevelSetup>();
			m_levels = new LevelSetup[levelSetupList.Count];
			for(int i = 0; i < levelSetupList.Count; i++)
			{
				m_levels[i] = levelSetupList[i] as LevelSetup;
			}

			List<UnityEngine.ScriptableObject> levelPropertiesList = GameAssetSystem.GetAssets<LevelPropertiesBase>();
			m_levelProperties = new LevelPropertiesBase[m_levels.Length];
			int numLevelPropertiesFound = levelPropertiesList.Count;
			for(int i = 0; i < m_levels.Length; i++)
			{
				// Properties assets are paired by name. For example, a level asset "Canyon" takes
				// the properties asset named "Canyon_Properties", and an unmatched level gets
				// null.
				string requiredPropertiesName = m_levels[i].name + "_Properties";
				LevelPropertiesBase levelProperties = null;
				for(int j = 0; j < numLevelPropertiesFound; j++)
				{
					UnityEngine.ScriptableObject propertyAsset = levelPropertiesList[j];
					if(propertyAsset.name.Equals(requiredPropertiesName))
					{
						levelProperties = propertyAsset as LevelPropertiesBase;
						break;
					}
				}
				m_levelProperties[i] = levelProperties;
			}

			// Check if this post-processing set a world as active already
			m_currentLevel = null;
			if(m_preloadedSceneNames != null)
			{
				// Find first scene listed as a level
				int numScenes = m_preloadedSceneNames.Length;
				for(int i = 0; i < numScenes; i++)
				{
					// The first preloaded scene that is some level's first scene selects that
					// level; any later matches are ignored.
					int levelIndex = GetLevelIndexByMainArtScene(m_preloadedSceneNames[i]);
					if(levelIndex < m_levels.Length)
					{
						m_currentLevel = m_levels[levelIndex];
						m_currentLevelProperties = m_levelProperties[levelIndex];
						break;
					}
				}

				// If a level was found, fully setup it up, including state change
				if(m_currentLevel != null)
				{
					// Turn off all optional layers
					DisableAllLayers();

					// Look through all scenes for this level, and enable layers for any preloaded ones
					for(int i = 0; i < m_currentLevel.SceneReferences.Length; i++)
					{
						string sceneName = m_currentLevel.SceneReferences[i];
						string sceneShortName = Path.GetFileNameWithoutExtension(sceneName);
						if(sceneShortName != null && sceneShortName.Length > 0)
						{
							for(int j = 0; j < numScenes; j++)
							{
								if(m_preloadedSceneNames[j] == sceneShortName)
								{
									// SetLayerEnabled only works while the state is NotLoaded,
									// which is why the state becomes Loaded after this loop. The
									// scene index i is cast to the layer it stands for.
									SetLayerEnabled((LevelLayer)i, true);
									break;
								}
							}
						}
					}

					// Moving to "loaded" state means the level is ready
					m_state = State.Loaded;
				}
				// Either way, clear variable so the names are not kept around
				m_preloadedSceneNames = null;
			}
		}
		#endregion

		/// <summary>
		/// Makes the current level's first scene the active scene. It is called when Update sees
		/// all scenes loaded, and does nothing without a current level.
		/// </summary>
		public void SetupSelectedScene()
		{
			GameManager gm = GameManager.Instance();

			// Setup the level's first scene as active scene
			if(m_currentLevel != null)
			{
				string sceneName = m_currentLevel.SceneReferences[0];
				string sceneShortName = Path.GetFileNameWithoutExtension(sceneName);
				
				UnityEngine.SceneManagement.Scene scene = gm.GetSceneByName(sceneShortName);
				gm.SetActiveScene(scene);
			}
		}
	}
}
