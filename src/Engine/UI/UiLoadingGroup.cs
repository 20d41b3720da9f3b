/*
 * Tracks one named set of scenes (front end, in-game, persistent or boot) and moves it through
 * not-loaded, loading, loaded and unloading. LoadGroup and UnloadGroup ask GameManager to load or
 * unload each required scene that is not already in the target state, and record those paths in
 * m_processingScenes. OnSceneLoaded and OnSceneUnloaded must then be called as each scene
 * finishes. Each removes the matching path, and the group switches to its final state once the
 * list is empty. Because those callbacks ignore calls unless the group is in the matching
 * in-progress state, Load or Unload must be called first.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using System.Collections.Generic;

namespace Engine.UI
{
	/// <summary>
	/// Allows the loading and unloading of collections of scenes. Generation of an event on completion of the loading or unloading of each loading group.
	/// </summary>
	public class UiLoadingGroup : MonoBehaviour
	{
		/// <summary>
		/// Passed to the scene initialisation callback, so a scene can tell which group brought it
		/// in.
		/// </summary>
		public enum ELoadGroup
		{
			Frontend,
			InGame,
			Persistent,
			Boot,
		}

		/// <summary>
		/// LoadGroup and UnloadGroup set the in-progress or final states; the scene callbacks only
		/// ever set the final states.
		/// </summary>
		public enum ELoadState
		{
			eNotLoaded,
			eLoading,
			eLoaded,
			eUnloading,
		}

		/// <summary>
		/// Computed from the enum itself, so adding a group changes the count (currently 4) without
		/// further edits.
		/// </summary>
		static public readonly int ELoadGroup_Count = Enum.GetNames(typeof(ELoadGroup)).Length;

		public ELoadState LoadState
		{
			get
			{
				return m_loadState;
			}
		}

		public ELoadGroup LoadingGroup
		{
			get
			{
				return m_loadGroup;
			}
		}

		public int SceneCount
		{
			get
			{
				return m_requiredScenes.Count;
			}
		}

		/// <summary>
		/// An out-of-range index returns an empty string instead of throwing.
		/// </summary>
		public string GetScenePath(int index)
		{
			if (index >= 0 && m_requiredScenes.Count > index)
			{
			   return m_requiredScenes[index];
			}
			return string.Empty;
		}

		[SerializeField]
		protected ELoadGroup m_loadGroup;


		protected ELoadState m_loadState;

		[SerializeField]
		protected List<string> m_requiredScenes = new List<string>();
		/// <summary>
		/// Paths with an outstanding load or unload request, shared by both directions. An empty
		/// list is what ends the loading or unloading state.
		/// </summary>
		protected List<string> m_processingScenes = new List<string>();

		/// <summary>
		/// Scenes that are already loaded are not requested again. If none needed loading,
		/// including when the list is empty, the group becomes loaded at once and no OnSceneLoaded
		/// call is needed.
		/// </summary>
		public void LoadGroup()
		{
			bool allLoaded = true;

			//load scenes
			GameManager gameManager = GameManager.Instance();
			int scenesCount = m_requiredScenes.Count;
			for (int i=0; i<scenesCount; i++)
			{
			   string scenePath = m_requiredScenes[i];
			   if (!gameManager.IsSceneLoaded(scenePath))
			   {
				   allLoaded = false;
				   m_processingScenes.Add(scenePath);
				   gameManager.LoadScene(scenePath);
			   }
			}
			if (allLoaded)
			{
			   //everything already loaded - can flag as loaded
			   m_loadState = ELoadState.eLoaded;
			}
			else
			{
			   //some loading in progress
			   m_loadState = ELoadState.eLoading;
			}
		}	// public void LoadGroup()

		/// <summary>
		/// Mirrors LoadGroup: only scenes that are currently loaded are shut down and unloaded, and
		/// a group with none goes straight to not-loaded.
		/// </summary>
		public void UnloadGroup(Action<Scene> shutdownSceneFunc)
		{
			bool allUnloaded = true;

			//unload scenes
			GameManager gameManager = GameManager.Instance();
			int scenesCount = m_requiredScenes.Count;
			for (int i=0; i<scenesCount; i++)
			{
			   string scenePath = m_requiredScenes[i];
			   if (gameManager.IsSceneLoaded(scenePath))
			   {
				   allUnloaded = false;
				   // The shutdown callback runs before the unload is requested, while the scene
				   // can still be reached.
				   shutdownSceneFunc(gameManager.GetSceneByName(scenePath));
				   m_processingScenes.Add(scenePath);
				   gameManager.UnloadScene(scenePath);
			   }
			}
			if (allUnloaded)
			{
			   //everything already unloaded - can flag as unloaded
			   m_loadState = ELoadState.eNotLoaded;
			}
			else
			{
			   //some unloading in progress
			   m_loadState = ELoadState.eUnloading;
			}
		}	// public void UnloadGroup(Action<Scene> shutdownSceneFunc)
		
		/// <summary>
		/// Called for every finished scene load. Paths not in the pending list are ignored, apart
		/// from the emptiness check below, so other groups' scenes pass through safely.
		/// </summary>
		public void OnSceneLoaded(string scenePath, Action<Scene, ELoadGroup> initialiseSceneFunc)
		{
			if (m_loadState != ELoadState.eLoading)
				return;
			Scene? loadedScene = null;
			int processingScenesCount = m_processingScenes.Count;
			for (int i=0; i<processingScenesCount; i++)
			{
				if (m_processingScenes[i] == scenePath)
				{
					loadedScene = GameManager.Instance().GetSceneByName(scenePath);
					m_processingScenes.RemoveAt(i);
					break;
				}
			}
			// Initialisation runs only for scenes this group requested that actually exist and
			// report loaded.
			if (loadedScene != null && loadedScene.Value.IsValid() && loadedScene.Value.isLoaded)
			{
				initialiseSceneFunc(loadedScene.Value, m_loadGroup);
			}
			if (m_processingScenes.Count <= 0)
			{
				m_loadState = ELoadState.eLoaded;
			}
		}

		public void OnSceneUnloaded(string scenePath)
		{
			if (m_loadState != ELoadState.eUnloading)
				return;
			int processingScenesCount = m_processingScenes.Count;
			for (int i=0; i<processingScenesCount; i++)
			{
				if (m_processingScenes[i] == scenePath)
				{
					m_processingScenes.RemoveAt(i);
					break;
				}
			}
			if (m_processingScenes.Count <= 0)
			{
				m_loadState = ELoadState.eNotLoaded;
			}
		}

		/// <summary>
		/// Rejects null and duplicate paths, so each required scene is loaded or unloaded once per
		/// request. Returns whether the list changed.
		/// </summary>
		public bool AddScene(string scene)
		{
			if (scene != null && !m_requiredScenes.Contains(scene) )
			{
				m_requiredScenes.Add(scene);
				return true;
			}
			return false;
		}

		public bool RemoveScene(string scene)
		{
			if (scene != null && m_requiredScenes.Contains(scene) )
			{
				m_requiredScenes.Remove(scene);
				return true;
			}
			return false;
		}
	}
}	// namespace Engine.UI
