using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;

using GameDesign;

namespace Engine.UI
{
	public class UiSystemBase : MonoBehaviour
	{
		// Consts
		public const int INVALID_PAGE_ID = 0;

		#region Public Methods

		// Create all loading groups based on the children of this object.
		public virtual void Initialise()
		{
			int count = transform.childCount;
			for (int i = 0; i < count; i++)
			{
				Transform t = transform.GetChild(i);
				if (t == null)
				{
					continue;
				}

				UiLoadingGroup childUiLoadingGroup = t.GetComponent<UiLoadingGroup>();
				if (childUiLoadingGroup != null)
				{
					// Only assign if no other group present.
					if (m_uiLoadingGroups[(int)childUiLoadingGroup.LoadingGroup] == null)
					{
						m_uiLoadingGroups[(int)childUiLoadingGroup.LoadingGroup] = childUiLoadingGroup;
					}
				}
			}
		}
		
		// Inform each page assigned to this group that the group has been loaded.
		public virtual void OnUILoadingGroupLoadFinish(UiLoadingGroup.ELoadGroup loadGroup)
		{
			// For each page maintained by this system, notify them.
			int count = m_uiPages.Count;
			for (int i = 0; i < count; i++)
			{
				UiPage uiPage = m_uiPages[i];
				if (uiPage != null && uiPage.LoadGroupMembership == loadGroup)
				{
					uiPage.OnUILoadingGroupLoadFinish();
				}
			}
		}
		
		// Inform each page assigned to this group that the group is about to be unloaded.
		public virtual void OnUILoadingGroupUnloadStart(UiLoadingGroup.ELoadGroup loadGroup)
		{
			// For each page maintained by this system, notify them.
			int count = m_uiPages.Count;
			for (int i = 0; i < count; i++)
			{
				UiPage uiPage = m_uiPages[i];
				if (uiPage != null && uiPage.LoadGroupMembership == loadGroup)
				{
					uiPage.OnUILoadingGroupUnloadStart();
				}
			}
		}
		
		public virtual void OnSceneLoaded(string scenePath)
		{
			// Call loaded method for all loading groups.
			int count = UiLoadingGroup.ELoadGroup_Count;
			for (int i = 0; i < count; i++)
			{
				if (m_uiLoadingGroups[i] != null)
				{
					m_uiLoadingGroups[i].OnSceneLoaded(scenePath, InitialiseScene);
				}
			}
		}
		
		public virtual void OnSceneUnloaded(string scenePath)
		{
			// Call unloaded method for all loading groups.
			int count = UiLoadingGroup.ELoadGroup_Count;
			for (int i = 0; i < count; i++)
			{
				if (m_uiLoadingGroups[i] != null)
				{
					m_uiLoadingGroups[i].OnSceneUnloaded(scenePath);
				}
			}
		}
		
		public virtual void OnActionNotifyUi(ref GDContext context, GDActionNotifyUi.ENotificationType notificationType)
		{
			// For each page maintained by this system, send them the data.
			int count = m_uiPages.Count;
			for (int i = 0; i < count; i++)
			{
				if (m_uiPages[i] != null &&
				    m_uiPages[i].State == UiPage.EState.eState_On)
				{
					m_uiPages[i].OnActionNotifyUi(ref context, notificationType);
				}
			}
		}

		public virtual void GameHandleInput(Player.Persona persona)
		{
			// For each existing page, handle the input.
			int count = m_uiPages.Count;
			for (int i = 0; i < count; i++)
			{
				if (m_uiPages[i] != null &&
				    m_uiPages[i].State == UiPage.EState.eState_On)
				{
					m_uiPages[i].GameHandleInput(persona);
				}
			}
		}
		
		public virtual void GameUpdate(UiTimeDelta timeDelta)
		{
		}
		
		#endregion
		
		#region Protected
		
		/// <summary>
		/// Page ids must be unique, and a duplicate is rejected without setting its owner. The null
		/// check in other loops does not protect this loop from a destroyed entry.
		/// </summary>
		protected virtual bool AddPage(UiPage page)
		{
			int pageId = page.GetPageId();
			
			// Check page id is not already in use.
			for (int i = 0; i < m_uiPages.Count; i++)
			{
				if (pageId == m_uiPages[i].GetPageId())
				{
					return false;
				}
			}
			
			// Set owning system.
			page.UiSystem = this;
			
			// Add to page list.
			m_uiPages.Add(page);
			
			return true;
		}
		
		protected virtual bool RemovePage(UiPage page)
		{
			return m_uiPages.Remove(page);
		}
		
		/// <summary>
		/// Loading is only started from NotLoaded or Unloading, so a second call while already
		/// loading or loaded does nothing.
		/// </summary>
		public virtual void TriggerLoad(UiLoadingGroup.ELoadGroup loadGroup)
		{
			UiLoadingGroup findLoadGroup = m_uiLoadingGroups[(int)loadGroup];
			if (findLoadGroup != null)
			{
				if (findLoadGroup.LoadState == UiLoadingGroup.ELoadState.eNotLoaded ||
					findLoadGroup.LoadState == UiLoadingGroup.ELoadState.eUnloading)
				{
					findLoadGroup.LoadGroup();
				}
			}
		}
		
		/// <summary>
		/// Unloading is only started from Loaded or Loading; ShutdownScene runs for each scene as
		/// it unloads.
		/// </summary>
		public virtual void TriggerUnload(UiLoadingGroup.ELoadGroup loadGroup)
		{
			UiLoadingGroup findLoadGroup = m_uiLoadingGroups[(int)loadGroup];
			if (findLoadGroup != null)
			{
				if (findLoadGroup.LoadState == UiLoadingGroup.ELoadState.eLoaded ||
				    findLoadGroup.LoadState == UiLoadingGroup.ELoadState.eLoading)
				{
					findLoadGroup.UnloadGroup(ShutdownScene);
				}
			}
		}
		
		public bool GetLoadState(ref UiLoadingGroup.ELoadState loadState, UiLoadingGroup.ELoadGroup loadGroup)
		{
			UiLoadingGroup findLoadGroup = m_uiLoadingGroups[(int)loadGroup];
			if (findLoadGroup != null)
			{
				loadState = findLoadGroup.LoadState;
				return true;
			}
			else
			{
				return false;
			}
		}
		
		public UiPage GetPageById(int pageId)
		{
			// Id 0 is reserved as invalid and always yields null.
			if (INVALID_PAGE_ID != pageId)
			{
				int count = m_uiPages.Count;
				for (int i = 0; i < count; i++)
				{
					UiPage uiPage = m_uiPages[i];
					if (uiPage.GetPageId() == pageId)
					{
						return uiPage;
					}
				}
			}
			return null;
		}
		
		/// <summary>
		/// Only the first root object carrying a UiPage is registered, but every root object is
		/// still stripped of networking components. The page's group is assigned after AddPage and
		/// before Initialise, so a rejected duplicate is still initialised.
		/// </summary>
		protected virtual void InitialiseScene(Scene scene, UiLoadingGroup.ELoadGroup loadGroup)
		{
			// Assume only one page per scene so find that.
			List<GameObject> rootObjects = new List<GameObject>();
			scene.GetRootGameObjects(rootObjects);
			UiPage sceneUiPage = null;
			int count = rootObjects.Count;
			for (int i = 0; i < count; i++)
			{
				GameObject rootObject = rootObjects[i];
				// If page not found attempt and find it.
				if (sceneUiPage == null)
				{
					sceneUiPage = rootObject.GetComponent<UiPage>();
				}
				
				// Check for network sync object, destroy as page will cause issues and none of this object is sync'd anyway.
				ValidatePageObject(rootObject);
			}
			
			// If page found then add it to system.
			if (sceneUiPage != null)
			{
				AddPage(sceneUiPage);
				sceneUiPage.LoadGroupMembership = loadGroup;

				// Now Initialise it.
				sceneUiPage.Initialise();
			}
		}
		
		/// <summary>
		/// Shutdown is called before the page is removed so that its controls are torn down while
		/// the page is still registered.
		/// </summary>
		protected virtual void ShutdownScene(Scene scene)
		{
			// Assume only one page per scene so find that.
			List<GameObject> rootObjects = new List<GameObject>();
			scene.GetRootGameObjects(rootObjects);
			UiPage sceneUiPage = null;
			int count = rootObjects.Count;
			for (int i = 0; i < count; i++)
			{
				GameObject rootObject = rootObjects[i];
				sceneUiPage = rootObject.GetComponent<UiPage>();
				if (sceneUiPage != null)
				{
					break;
				}
			}
			
			// If page found then remove it from system.
			if (sceneUiPage != null)
			{
				// Now Shutdown it.
				sceneUiPage.Shutdown();
				RemovePage(sceneUiPage);
			}
		}
		
		// If this is a page object strip out any relevant network objects as we dont want to sync anyway and it will cause problems.
		protected void ValidatePageObject(GameObject pageObject)
		{
			// Remove any game design networking component.
			GDObjectNetworking networkObject = pageObject.GetComponent<GDObjectNetworking>();
			if (networkObject != null)
			{
				UnityEngine.Object.Destroy(networkObject);
			}
			
			// Remove any network identity component.
			NetworkIdentity networkIdentity = pageObject.GetComponent<NetworkIdentity>();
			if (networkIdentity != null)
			{
				UnityEngine.Object.Destroy(networkIdentity);
			}
			
			// Recurse.
			int count = pageObject.transform.childCount;
			for (int i = 0; i < count; i++)
			{
				// Get child transform.
				Transform childTransform = pageObject.transform.GetChild(i);
				if (childTransform == null)
				{
					continue;
				}
				
				// Get child gameObject.
				GameObject childGameObject = childTransform.gameObject;
				if (childGameObject == null)
				{
					continue;
				}
				
				ValidatePageObject(childGameObject);
			}
		}
		#endregion
		
		#region Protected Members
		
		protected List<UiPage> m_uiPages = new List<UiPage>();
		protected UiLoadingGroup[] m_uiLoadingGroups = new UiLoadingGroup[UiLoadingGroup.ELoadGroup_Count];
		
		#endregion
	}
}
