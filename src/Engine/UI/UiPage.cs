/*
 * Base behaviour for a UI page that is opened, closed, fed input and ticked each frame. Awake
 * hides the page and builds its action lists, with the default list first. Controls, selectables,
 * texts, images and canvases are added through the Register methods, and the page forwards its
 * Initialise, Shutdown, open, close and update calls to the controls list. Open activates the
 * object, sets the priority, raises the open event, then either hands off to the transition or
 * calls FinishOpening at once; Close ends in Deactivate by the same choice. Input is handled only
 * while State is On, and updates run in any state but Off.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GameDesign;

namespace Engine.UI
{
	/// <summary>
	/// GetMethodIds and GetObject are the two IActionOwner members implemented here.
	/// </summary>
	public class UiPage : MonoBehaviour, IActionOwner
	{
		public delegate void Delegate();
		
		/// <summary>
		/// This class itself assigns only eState_On (in FinishOpening) and eState_Off (in
		/// Deactivate); the public State setter is the only other way it changes.
		/// </summary>
		public enum EState
		{
			eState_Off,							// off state
			eState_TransitionOn,				// in transition (animation) from non-active.
			eState_On,							// fully open state
			eState_TransitionOff,				// in transition (animation) from active.
		}

		/// <summary>
		/// Read in Open. Fixed uses m_priorityDelta as the priority. OverlayDynamic stacks above
		/// the current top page: with a top priority of 5 and a delta of 2 the page gets 5 + 1 + 2
		/// = 8.
		/// </summary>
		public enum EPriorityMode
		{
			ePriorityMode_Fixed,
			ePriorityMode_OverlayDynamic,			// Will get a dynamic priority according to what's already on screen
		}

		public enum EType
		{
			Base,
			Menu,
			Overlay,
			Popup,
		}


		#region public Members 
		
		/// <summary>
		/// Raised in Open after the object is activated and the priority is set, but before the
		/// transition starts.
		/// </summary>
		public event Delegate OnPageOpenStarted
		{
			add
			{
				m_onPageOpenStarted += value;
			}

			remove
			{
				m_onPageOpenStarted -= value;
			}
		}

		/// <summary>
		/// Raised in Deactivate after EngineUiModule has been told of the close and before the
		/// object is disabled. With no transition, or a forced close, it therefore fires
		/// synchronously inside Close.
		/// </summary>
		public event Delegate OnPageCloseFinished
		{
			add
			{
				m_onPageCloseFinished += value;
			}

			remove
			{
				m_onPageCloseFinished -= value;
			}
		}

		public UiSystemBase UiSystem
		{
			get
			{
				return m_uiSystem;
			}

			set
			{
				m_uiSystem = value;
			}
		}
		
		public UiLoadingGroup.ELoadGroup LoadGroupMembership
		{
			get
			{
				return m_loadGroupMembership;
			}

			set
			{
				m_loadGroupMembership = value;
			}
		}
		
		public EState State
		{
			get
			{
				return m_state;
			}

			set
			{
				m_state = value;
			}
		}

		/// <summary>
		/// Stays at -1 until the first Open computes it.
		/// </summary>
		public int Priority
		{
			get
			{
				return m_priority;
			}
		}
	
		public bool Focus
		{
			get
			{
				return m_focus;
			}
            // Prompts are marked dirty on every assignment, even when the value does not change.
            set
            {
                m_focus = value;
                OverlaySystem.Instance().SetPromptDirty();
            }
		}
			
		public bool ConsumesAllInput
		{
			get
			{
				return m_consumesAllInput;
			}
		}
		
		public UiSelectable CurrentSelectable
		{
			get
			{
				return m_currentSelected;
			}
		}
		
		/// <summary>
		/// Returns the live list, so changes made by the caller affect the page's input pass.
		/// </summary>
		public List<UiSelectable> PageSelectables
		{
			get
			{
				return m_pageSelectables;
			}
		}
		
		public List<UiAction> PageActions
		{
			get
			{
				return m_pageActions;
			}
		}

		public CameraLogic StationaryPageCameraLogic
		{
			get
			{
				return m_stationaryPageCameraLogic;
			}
		}

		public Engine.Graphics.PostProcessLogic StationaryPagePostProcessLogic
		{
			get
			{
				return m_stationaryPagePostProcessLogic;
			}
		}

		public Animator PageAnimator
		{
			get
			{
				return m_pageAnimator;
			}
		}
		public UiAnim PageAnim
		{
			get
			{
				return m_uiAnim;
			}
		}
		public UiAlphaScale PageAlphaScale
		{
			get
			{
				return m_pageAlphaScale;
			}
			set
			{
				m_pageAlphaScale = value;
			}
		}

		/// <summary>
		/// The base returns 0, the same value as UiSystemBase.INVALID_PAGE_ID, so GetPageById never
		/// finds a page that keeps this default. AddPage also rejects a second page with an id
		/// already in use.
		/// </summary>
		public virtual int GetPageId()
        {
            return 0;
        }

        /// <summary>
        /// Gives the id a page derived from its name, for overrides of GetPageId to return.
        /// </summary>
        public static int GetPageIdFromName( string pageName )
        {
            return HashUtils.HashString(pageName );
        }
        
        public virtual EType GetTypeId()
        {
            return EType.Base;
        }
        
        #endregion

        #region Protected Methods
        
        /// <summary>
        /// The page is hidden as soon as it wakes, so it only becomes visible through Open. The
        /// default action list must be added first, because m_currentActions is taken from index 0.
        /// </summary>
        protected virtual void Awake()
		{
			if (gameObject.activeSelf)
			{
				gameObject.SetActive(false);
			}

			m_pageAnimator = GetComponent<Animator>();
			// A legacy Animation component is added only when the object also has an Animator and
			// legacy animations are switched on; otherwise m_uiAnim stays null.
			if (EngineUiModule.s_useLegacyAnimations == true &&
				m_pageAnimator != null)
			{
				Animation anim = gameObject.AddComponent<Animation>() as Animation;
				m_uiAnim = new UiAnim(anim);
			}
			
			// Store off the action list for the objects input events.
			m_actionList.Add(new UiActionList("default", m_pageInputActionMappings, m_pageActions));
			m_currentActions = m_actionList[0].GetActions();
			
			// Find any input mapping overrides.
			UiInputMappingOverride[] inputMappingOverrides = GetComponents<UiInputMappingOverride>();
			// Overrides that are not valid are skipped. An override whose id hash matches a list
			// already added, including the default one, is dropped, so the first list with a given
			// id wins.
			for (int i = 0; i < inputMappingOverrides.Length; i++)
			{
				if (inputMappingOverrides[i].IsValid())
				{
					// Check this ID does not already exist.
					bool exists = false;
					for (int j = 0; j < m_actionList.Count; j++)
					{
						if (m_actionList[j].GetId() == inputMappingOverrides[i].GetIdHash())
						{
							exists = true;
						}
					}
					
					// Create action list.
					if (!exists)
					{
						m_actionList.Add(new UiActionList(inputMappingOverrides[i].GetId(), inputMappingOverrides[i].GetInputMappings(), m_pageActions));
					}
				}
			}
		}
		
		// Virtual method for initialising that will be called from a UILoadingGroup.
		public virtual void Initialise()
		{
			int count = m_pageControls.Count;
			for (int i = 0; i < count; i++)
			{
				m_pageControls[i]._Initialise();
			}
		}
		
		// Virtual method for shutting down that will be called from a UILoadingGroup.
		public virtual void Shutdown()
		{
			int count = m_pageControls.Count;
			for (int i = 0; i < count; i++)
			{
				m_pageControls[i]._Shutdown();
			}
		}

		public virtual void OnUILoadingGroupLoadFinish()
		{
		}
		
		public virtual void OnUILoadingGroupUnloadStart()
		{
		}
		
		public virtual void Open(UiPage originatorPage)
		{
			// The camera is set before the controls open and before the object is activated.
			SetCamera();
			
			int count = m_pageControls.Count;
			for (int i = 0; i < count; i++)
			{
				m_pageControls[i]._Open();
			}
			
			if (gameObject.activeSelf == false)
			{
				gameObject.SetActive(true);
			}
			
			switch (m_priorityMode)
			{
			case EPriorityMode.ePriorityMode_Fixed:
				m_priority = m_priorityDelta;
				break;
			case EPriorityMode.ePriorityMode_OverlayDynamic:
				// For example, a top page at priority 3 with a delta of 0 gives this page a
				// priority of 4.
				m_priority = EngineUiModule.Instance().GetCurrentTopPagePriority() + 1 + m_priorityDelta;
				break;
			}
			
			if (m_onPageOpenStarted != null)
			{
				m_onPageOpenStarted();
			}

			StartPageOpenTransition(originatorPage);

			// With no transition, FinishOpening has already run here, so State is On before
			// EngineUiModule is told of the open.
			EngineUiModule.Instance().OnPageOpen(this);
		}
		
		protected virtual void StartPageOpenTransition(UiPage originatorPage)
		{
			// With no transition, the page finishes opening in the same call.
			if (m_currentPageTransition == null)
			{
				FinishOpening();
			}
			else
			{
				m_currentPageTransition.StartOpenTransition(originatorPage);
			}
		}
		
		public virtual void FinishOpening()
		{
            // Make sure the prompt buttons are updated, as
            // some pages may disable their buttons until
            // they are ready to allow input
            OverlaySystem.Instance().SetPromptDirty();

			State = EState.eState_On;
		}
		
		/// <summary>
		/// Passing force skips any transition and deactivates at once.
		/// </summary>
		public virtual void Close(UiPage causativePage, bool force = false)
		{
			StartPageCloseTransition(causativePage, force);
		}
		
		protected virtual void StartPageCloseTransition(UiPage causativePage, bool force = false)
		{
			// If not transition then just deactivate
			if ((m_currentPageTransition != null) && (force == false))
			{
				m_currentPageTransition.StartCloseTransition(causativePage);
			}
			else
			{
				Deactivate();
			}
		}
		
		public virtual void Deactivate()
		{
			// Order matters: the module is notified first, then the close event fires, then the
			// object is disabled, State becomes Off, and only then are the controls closed.
			EngineUiModule.Instance().OnPageClose( this );

			if (m_onPageCloseFinished != null)
			{
				m_onPageCloseFinished();
			}

			// Update Functionality.
			if (gameObject.activeSelf == true)
			{
				gameObject.SetActive(false);
			}
			
			State = EState.eState_Off;
			
			int count = m_pageControls.Count;
			for (int i = 0; i < count; i++)
			{
				m_pageControls[i]._Close();
			}
		}

		/// <summary>
		/// Runs only in state On. Selectables see every input first and cannot stop it; then each
		/// input type that has an action and a pressed button consumes the pad and performs that
		/// action. More than one action can fire in one call.
		/// </summary>
		public virtual void GameHandleInput(Player.Persona persona)
		{
			if (State == EState.eState_On)
			{
				// First pass input to the selectables (they don't conusme input).
				int count = m_pageSelectables.Count;
				for (int i = 0; i < count; i++)
				{
					m_pageSelectables[i]._HandleInput(persona);
				}

				{
					// Second pass input via the input system which may consume.
					UiGamePad gamepad = GetInput(persona);
					
					// A null pad, which happens when there is no persona and any-input is not
					// allowed, leaves only the selectable pass.
					if (gamepad != null)
					{
						for (int i = 0; i < UiInput.EInputType_Count; i++)
						{
							if (m_currentActions[i] != null)
							{
								bool validInput = false;
								
								// Get present states for the input.
								if (UiInput.c_inputButtonId[i] != -1 && gamepad._GetButtonPressed((CommonGamePad.CommonButtons)UiInput.c_inputButtonId[i]) == true)
								{
									validInput = true;
								}
								
								// Perform input.
								if (validInput == true)
								{
									gamepad.Consume = true;
									m_currentActions[i].PerformAction(this);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Runs while transitioning on or off as well as when On, so animations and transitions
		/// advance during them. Controls and texts whose objects are inactive in the hierarchy are
		/// skipped.
		/// </summary>
		public virtual void GameUpdate(UiTimeDelta timeDetla)
		{
			if (m_state != EState.eState_Off)
			{
				if (m_uiAnim != null)
				{
					m_uiAnim.Update(timeDetla);
				}
				if (m_currentPageTransition != null)
				{
					m_currentPageTransition.Update(timeDetla.m_deltaTime);
				}

				if (m_pageAlphaScale != null)
				{
					m_pageAlphaScale.UpdateAlphaScale();
				}

				int count = m_pageControls.Count;
				for (int i = 0; i < count; i++)
				{
					UiControl control = m_pageControls[i];
					if (control.CachedGameObject.activeInHierarchy == true)
					{
						control._Update();
					}
				}
				
				// Only texts registered with addToUpdateList are ticked; the others in m_pageText
				// are never updated here.
				int textCount = m_pageTextUpdateList.Count;
				for (int i = 0; i < textCount; i++)
				{
					UiText text = m_pageTextUpdateList[i];
					if (text.CachedGameObject.activeInHierarchy == true)
					{
						text._Update();
					}
				}
			}
		}

		public virtual void PostUpdate(UiTimeDelta timeDelta)
		{
		}
		
		public void RegisterUICanvas(UiCanvas uiCanvas)
		{
			// Duplicates are not checked, and Unregister removes only the first matching entry.
			// The same holds for the other Register pairs below.
			m_pageCanvases.Add(uiCanvas);
		}
		
		public void UnregisterUICanvas(UiCanvas uiCanvas)
		{
			m_pageCanvases.Remove(uiCanvas);
		}

		public int GetCanvasCount()
		{
			return m_pageCanvases != null ? m_pageCanvases.Count : 0;
		}

		/// <summary>
		/// An index out of range returns null, so with no canvases the default call also gives
		/// null.
		/// </summary>
		public UiCanvas GetCanvas(int index = 0)
		{
			UiCanvas canvas = null;

			if (index >= 0 && index < GetCanvasCount())
			{
				canvas = m_pageCanvases[index];
			}

			return canvas;
		}

		public void RegisterSelectable(UiSelectable item)
		{
			m_pageSelectables.Add(item);
		}
		
		public void UnregisterSelectable(UiSelectable item)
		{
			m_pageSelectables.Remove(item);
		}
		
		public void RegisterControl(UiControl item)
		{
			m_pageControls.Add(item);
		}
		
		public void UnregisterControl(UiControl item)
		{
			m_pageControls.Remove(item);
		}

		public void RegisterText(UiText item, bool addToUpdateList = false)
		{
			m_pageText.Add(item);
			
			if (addToUpdateList == true)
			{
				m_pageTextUpdateList.Add(item);
			}
		}

		public void UnregisterText(UiText item)
		{
			// The text is removed from both lists; if it is absent from the update list, that
			// removal does nothing.
			m_pageTextUpdateList.Remove(item);
			m_pageText.Remove(item);
		}

		public void RegisterImage(UiImage item)
		{
			m_pageImage.Add(item);
		}
		
		public void UnregisterImage(UiImage item)
		{
			m_pageImage.Remove(item);
		}

		public void RegisterRawImage(UiRawImage item)
		{
			m_pageRawImage.Add(item);
		}
		
		public void UnregisterRawImage(UiRawImage item)
		{
			m_pageRawImage.Remove(item);
		}
        
		public virtual bool IsReadyToTransitionOn()
		{
			return true;
		}
		
		public virtual bool IsReadyToTransitionOff()
		{
			return true;
		}

		public virtual void OnActionNotifyUi(ref GDContext context, GDActionNotifyUi.ENotificationType notificationType)
		{
		}
		
		public virtual bool GetAllowAnyInput()
		{
			return false;
		}
		
		/// <summary>
		/// A persona's own pad always wins. Without a persona, the shared any-input pad is used
		/// only when GetAllowAnyInput is overridden to return true.
		/// </summary>
		public virtual UiGamePad GetInput(Player.Persona persona)
		{
			if (persona != null)
			{
				return persona.InputCollector.UiGamePad;
			}
			if (GetAllowAnyInput() == true)
			{
				return GameInputModule.Instance().GetAnyInput().UiGamePad;
			}
			return null;
		}

		/// <summary>
		/// Does nothing unless the page handles input events and has a first selectable. A previous
		/// selection that is still active is reselected with force, so its OnSelect runs again even
		/// though it is already current; otherwise the first selectable is chosen.
		/// </summary>
		public void SetSelectedOnOpen()
		{
			if (m_hasInputEvents == true && m_firstUISelectableForNavInput != null)
			{
				if (m_currentSelected != null && m_currentSelected.gameObject.activeInHierarchy)
				{
					SetSelected(m_currentSelected, true);
				}
				else
				{
					SetSelected(m_firstUISelectableForNavInput);
				}
			}
		}
		
		/// <summary>
		/// The old item is deselected before the new one is selected. The return value is true
		/// whenever item differs from the current selection, including when the item is ignored
		/// because it belongs to another page. Re-forcing the current item runs OnSelect again and
		/// returns false.
		/// </summary>
		public virtual bool SetSelected(UiSelectable item, bool force = false)
		{
			bool focused = false;
			if (m_currentSelected != item)
			{
				if (item == null || item.GetOwnerPage() == this)
				{
					UiSelectable oldSelected = m_currentSelected;
					m_currentSelected = item;
					
					if (oldSelected != null)
					{
						oldSelected.OnDeselect(force);
					}
					if (m_currentSelected != null)
					{
						m_currentSelected.OnSelect(force);
					}
				}
				focused = true;
			}
			else if (force && m_currentSelected != null)
			{
				m_currentSelected.OnSelect(force);
			}
			return focused;
		}

		/// <summary>
		/// The base ignores its arguments and always returns false.
		/// </summary>
		public virtual bool SetSelected( int id, UiSelectable item, bool force = false )
		{
			return false;
		}

		public UiAction[] GetActions()
		{
			// If the object has not registered to handle input events then return a null list.
			if (m_hasInputEvents == false)
			{
				return null;
			}
			
			// Return current action list.
			return m_currentActions;
		}
		
		/// <summary>
		/// Switches back to the list Awake built from m_pageInputActionMappings.
		/// </summary>
		public void SetActions()
		{
			SetActions(c_defaultActionHash);
		}

		public void SetActions(string id)
		{
			SetActions(HashUtils.HashString(id));
		}

		/// <summary>
		/// Returns whether a list with the id exists. Prompts are marked dirty only when the
		/// current array actually changes. Awake never adds two lists with the same id, so at most
		/// one entry matches.
		/// </summary>
		public bool SetActions(int id)
		{
			// If the object has not registered to handle input events then return a false.
			bool retValue = false;
			
			for (int i = 0; i < m_actionList.Count; i++)
			{
				if (m_actionList[i].GetId() == id)
				{
					if (m_currentActions != m_actionList[i].GetActions())
					{
						m_currentActions = m_actionList[i].GetActions();
						OverlaySystem.Instance().SetPromptDirty();
					}
					
					retValue = true;
				}
			}
			
			return retValue;
		}

		public virtual string GetPromptOverride(UiInput.EInputType id)
		{
			return null;
		}

		// From IActionOwner, Exposes the methods of the class as a list of strings that can be associated to a trigger in the design tool.
		public List<string> GetMethodIds()
		{
			// Only public instance methods, inherited ones included, that return void, take no
			// parameters and carry UiActionable themselves are listed. The attribute is not looked
			// up through inheritance.
			MethodInfo[] mis = this.GetType().GetMethods( BindingFlags.Instance|BindingFlags.Public );
			
			List<string> retValues = mis.Where<MethodInfo>(x => (x.ReturnType == typeof(void)) && (x.GetParameters().Length == 0) && (x.GetCustomAttributes(typeof(UiActionable), false).Length > 0)).Select<MethodInfo, string>(x => x.Name).ToList();
			return retValues;
		}

		public UnityEngine.Object GetObject()
		{
			return this;
		}

		public virtual CameraID GetCameraId()
		{
			return CameraID.GameCamera0;
		}

		/// <summary>
		/// A stationary camera logic takes precedence and is applied instantly, with no curve and
		/// zero speed. Otherwise an explicit id overrides m_sceneCamera. With the Default scene
		/// camera and id -1 nothing changes. The force flag drops the transition curve and speed.
		/// </summary>
		public void SetCamera(bool force = false, int id = -1)
		{
			if (m_stationaryPageCameraLogic != null)
			{
				CameraManager.Instance().SetCameraLogic(GetCameraId(), m_stationaryPageCameraLogic, null, 0.0f, true);
				CameraManager.Instance().SetPostProcessLogic(GetCameraId(), m_stationaryPagePostProcessLogic);
			}
			else if (m_sceneCamera != UiFrontendWorldScene.ECamera.Default || id != -1)
			{
				UiFrontendWorldScene currentScene = FrontendWorldSceneSystem.Instance().GetCurrentScene();
				if (currentScene != null)
				{
                    UiFrontendWorldScene.UiSceneCamera camera = null;
					if (id != -1)
					{
                        camera = currentScene.GetSceneCamera((UiFrontendWorldScene.ECamera)id);
					}
					else
					{
						camera = currentScene.GetSceneCamera(m_sceneCamera);
					}
					
					if (camera != null)
					{
						if (force)
						{
							CameraManager.Instance().SetCameraLogic(GetCameraId(), camera.m_logic, null, 0.0f, true);
						}
						else
						{
							CameraManager.Instance().SetCameraLogic(GetCameraId(), camera.m_logic, m_curveCameraTransition, m_cameraTransitionSpeed, true);
						}
						CameraManager.Instance().SetPostProcessLogic(GetCameraId(), camera.m_postProcess);
					}
				}
			}
		}

		public void SetAnimUseUnscaledTime(bool active)
		{
			// The legacy path drives the UiAnim; otherwise the Animator's update mode is switched.
			if (EngineUiModule.s_useLegacyAnimations == true)
			{
				if (m_uiAnim != null)
				{
					m_uiAnim.SetUseUnscaledTime(active);
				}
			}
			else
			{
				if (m_pageAnimator != null)
				{
					m_pageAnimator.updateMode = active ? AnimatorUpdateMode.UnscaledTime : AnimatorUpdateMode.Normal;
				}
			}
		}

		public virtual bool IsPauseable()
		{
			return false;
		}
		#endregion

		#region Protected Members
		
		/// <summary>
		/// -1 until Open assigns a value from m_priorityMode and m_priorityDelta.
		/// </summary>
		protected int m_priority = -1;
		
		protected UiSystemBase m_uiSystem = null;
		protected UiLoadingGroup.ELoadGroup m_loadGroupMembership = UiLoadingGroup.ELoadGroup.Persistent;
		
		protected bool m_focus = false;
		protected EState m_state = EState.eState_Off;
		
		protected Animator m_pageAnimator = null;
		protected UiAlphaScale m_pageAlphaScale = null;
		protected bool m_pointerInputEnabled = false;
		
		protected CameraLogic m_stationaryPageCameraLogic = null;
		protected Engine.Graphics.PostProcessLogic m_stationaryPagePostProcessLogic = null;

		protected List<UiCanvas> m_pageCanvases = new List<UiCanvas>();
		
		/// <summary>
		/// Index 0 is always the default list built in Awake; later entries come from input mapping
		/// overrides.
		/// </summary>
		protected List<UiActionList> m_actionList = new List<UiActionList>();
		/// <summary>
		/// Indexed by input type in GameHandleInput, from 0 up to UiInput.EInputType_Count.
		/// </summary>
		protected UiAction[] m_currentActions = null;
		protected UiSelectable m_currentSelected = null;
		protected UiPage.Delegate m_onPageOpenStarted;
		
		protected UiPage.Delegate m_onPageCloseFinished;

		protected List<UiSelectable> m_pageSelectables = new List<UiSelectable>();
		protected List<UiControl> m_pageControls = new List<UiControl>();
		
		protected List<UiText> m_pageText = new List<UiText>();
		/// <summary>
		/// A subset of m_pageText, holding the texts that GameUpdate ticks.
		/// </summary>
		protected List<UiText> m_pageTextUpdateList = new List<UiText>();
		protected List<UiImage> m_pageImage = new List<UiImage>();
		protected List<UiRawImage> m_pageRawImage = new List<UiRawImage>();
		
		/// <summary>
		/// Hash of the id that Awake gives the default list; SetActions() selects that list through
		/// it.
		/// </summary>
		readonly private int c_defaultActionHash = HashUtils.HashString("default");
        
		[SerializeField] private CurveCameraTransition m_curveCameraTransition = new CurveCameraTransition("ChangeFrontEndCamera");
		[SerializeField] public float m_cameraTransitionSpeed = 1.0f;
		[SerializeField] public UiFrontendWorldScene.ECamera m_sceneCamera = UiFrontendWorldScene.ECamera.Default;
		
		/// <summary>
		/// Nothing in this class assigns it, so unless a derived page does, opening and closing
		/// complete immediately.
		/// </summary>
		protected BasePageTransition m_currentPageTransition = null;
		[SerializeField] private List<UiAction> m_pageActions = new List<UiAction>();
		[SerializeField] public List<UiInput.UiInputToActionMapping> m_pageInputActionMappings = new List<UiInput.UiInputToActionMapping>();
		
		// Priority Information for Overlays.
		[SerializeField] public UiPage.EPriorityMode m_priorityMode = UiPage.EPriorityMode.ePriorityMode_Fixed;
		/// <summary>
		/// Added to the priority in both modes.
		/// </summary>
		[SerializeField] public int m_priorityDelta = 0;
		/// <summary>
		/// Gates GetActions and SetSelectedOnOpen.
		/// </summary>
		[SerializeField] public bool m_hasInputEvents = false;
		[SerializeField] public bool m_consumesAllInput = false;
		[SerializeField] public UiSelectable m_firstUISelectableForNavInput = null;

		protected CameraID m_cameraId = CameraID.GameCamera0;
		protected UiAnim m_uiAnim = null;

		#endregion
	}
}
