/*
 * Shows the ability indicators of one locally controlled entrant on the OSD, plus an air-strike
 * indicator for the elimination game mode. OSD components arrive through RegisterOsdComponent: an
 * ability indicator component supplies weapon components, and an elimination target controller
 * supplies the air-strike source. Initialise caches level settings and builds one UiAbilityLogic
 * per weapon type that has an assigned indicator and an existing weapon. A registration that
 * arrives after Initialise builds its logic at once, while an earlier one waits for Initialise.
 * Each _Update ticks every logic and then sets the Animator's Visible and AirStrike booleans from
 * IsVisible and the air-strike logic.
 */
using System;
using Gameplay;
using GameDesign;
using Player;
using Engine;
using Engine.UI;
using Engine.Audio;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
	public class UiAbilityGroup : UiControl
	{
		[System.Serializable]
		public class UiEntrantAbilities : EnumeratedProperties<GDWeaponType, UiAbilityIndicator>
		{
			protected override UiAbilityIndicator CreateInstance( int enumIndex )
			{
				return null;
			}
		}
		#region PRIVATE
		/// <summary>
		/// When set, _SetActive hides the group by moving this canvas onto the hidden-objects
		/// layer.
		/// </summary>
		[SerializeField]
		private UiCanvas m_canvas;
		/// <summary>
		/// Used by _SetActive only when no canvas is set, and hides the group by scaling it to
		/// zero.
		/// </summary>
		[SerializeField]
		private RectTransform m_rootTransform;
		[SerializeField]
		private UiEntrantAbilities m_abilityIndicators = new UiEntrantAbilities();
		
		[SerializeField]
		protected Animator m_stateAnimator;
		//0 = off, 1=TransitionOn, 2= On, 3 = TransitionOff
		protected enum EAnimState
		{
			Off = 0,
			TransitionOn = 1,
			On = 2,
			TransitionOff = 3,
		}
		
		//Animator parameters
		protected static class AnimationParameters
		{
			public const string c_initialised = "Initialised";
			public const string c_visible = "Visible";
			public const string c_airStrikeMode = "AirStrike";
		}
		
		
		[SerializeField]
		private UiAbilityIndicator m_airStrikeIndicator;
		
		/// <summary>
		/// Set at the end of Initialise and cleared first in Shutdown. Register and unregister only
		/// build or tear down logic while it is true.
		/// </summary>
		protected bool m_initialised = false;
		/// <summary>
		/// Set on the first initialised _Update that finds an Animator, so the animator reset runs
		/// once.
		/// </summary>
		protected bool m_animatorInitialised = false;
		private IntroSequencePropertiesEntry m_introSequenceEntry = null;
		private GDOsdAbilityIndicator m_abilityInterface = null;
		private GDOsdEliminationTargetController m_airStrikeController = null;
		private UiAbilityLogic m_airStrikeLogic;
		
		#endregion
		
		#region PROTECTED
		/// <summary>
		/// While true, only components that belong to the local lead entrant are accepted; derived
		/// classes may clear it.
		/// </summary>
		protected bool m_leadEntrantOnly = true;
		/// <summary>
		/// The last entrant accepted by RegisterOsdComponent. It is never cleared here, and
		/// IsVisible reads its player flow state.
		/// </summary>
		protected GDEntrantObject m_cachedEntrant = null;
		protected bool m_cachedNerfEnabled;
		protected bool m_cachedAirstikeEnabled;
		/// <summary>
		/// Live logic per weapon type, using the same indices as m_abilityIndicators. A slot is
		/// null where there is no indicator, no weapon, or the logic was shut down.
		/// </summary>
		private EnumeratedProperties<GDWeaponType, UiAbilityLogic> m_activeAbilities = new EnumeratedProperties<GDWeaponType, UiAbilityLogic>();
		protected EGameMode m_cachedGameMode = EGameMode.Debug;
		protected EGameArchetype m_cachedGameArchetype = EGameArchetype.Debug;
		protected UiPage m_cachedRespawnPage;
		#endregion

		/// <summary>
		/// Accepts only locally controlled components. Each component is tested separately as an
		/// ability indicator and as an elimination target controller, so one passing both casts is
		/// handled twice. Before Initialise the component is only stored, and Initialise builds its
		/// logic later.
		/// </summary>
		public virtual void RegisterOsdComponent(GDOsdComponent osdComponent)
		{
			if (osdComponent != null && osdComponent.IsLocallyControlled == true)
			{
				GDOsdAbilityIndicator abilityInterface = osdComponent as GDOsdAbilityIndicator;
				if (abilityInterface != null)
				{
					// The ability indicator's object must be a vehicle; the entrant cached is the
					// vehicle's entrant.
					GDVehicleObject vehicle = abilityInterface.Object as GDVehicleObject;
					if (vehicle != null)
					{
						if (m_leadEntrantOnly == false || vehicle.Entrant == EntrantSystem.Instance().LocalLeadEntrant)
						{
							m_cachedEntrant = vehicle.Entrant;
							m_abilityInterface = abilityInterface;
							if (m_initialised == true)
							{
								InitialiseAbilitiesLogic();
							}
						}
					}
				}

				GDOsdEliminationTargetController airStrikeController = osdComponent as GDOsdEliminationTargetController;
				if (airStrikeController != null)
				{
					// The cached entrant is only updated once the NPC and lead-entrant checks pass.
					GDEntrantObject entrant = airStrikeController.Object as GDEntrantObject;
					// NPC entrants are skipped, so the air-strike indicator only binds to a human
					// entrant.
					if (entrant != null && entrant.Persona.IsNPC == false)
					{
						if (m_leadEntrantOnly == false || entrant == EntrantSystem.Instance().LocalLeadEntrant)
						{
							m_cachedEntrant = entrant;
							m_airStrikeController = airStrikeController;
							if (m_initialised == true)
							{
								InitialiseAirStrikeLogic();
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Applies the same checks as RegisterOsdComponent, so only components that register would
		/// accept are released. The logic is shut down before the interface is cleared because
		/// ShutdownAbilitiesLogic reads m_abilityInterface to fetch each weapon component.
		/// m_cachedEntrant is left unchanged.
		/// </summary>
		public virtual void UnregisterOsdComponent(GDOsdComponent osdComponent)
		{
			if (osdComponent != null && osdComponent.IsLocallyControlled == true)
			{
				GDOsdAbilityIndicator abilityInterface = osdComponent as GDOsdAbilityIndicator;
				if (abilityInterface != null)
				{
					GDVehicleObject vehicle = abilityInterface.Object as GDVehicleObject;
					if (vehicle != null)
					{
						if (m_leadEntrantOnly == false || vehicle.Entrant == EntrantSystem.Instance().LocalLeadEntrant)
						{
							if (m_initialised == true)
							{
								ShutdownAbilitiesLogic();
							}
							m_abilityInterface = null;
						}
					}
				}
				
				GDOsdEliminationTargetController airStrikeController = osdComponent as GDOsdEliminationTargetController;
				if (airStrikeController != null)
				{
					GDEntrantObject entrant = airStrikeController.Object as GDEntrantObject;
					if (entrant != null && entrant.Persona.IsNPC == false)
					{
						if (m_leadEntrantOnly == false || entrant == EntrantSystem.Instance().LocalLeadEntrant)
						{
							if (m_initialised == true)
							{
								ShutdownAirStrikeLogic();
							}
							m_airStrikeController = null;
						}
					}
				}
			}
		}

		public virtual void Initialise()
		{
			LevelLoadingContext loadingContext = LevelLoadingContext.Instance();
			m_cachedGameMode = loadingContext.GameMode;
			m_cachedGameArchetype = loadingContext.GameArchetype;
			// A mutator counts as enabled when its value is non-zero. For example,
			// RaceWeaponPickups at 0.0 makes IsVisible hide the group in the racing archetype.
			m_cachedNerfEnabled = (loadingContext.GetMutator(Gameplay.Mutator.MutatorType.RaceWeaponPickups) != 0.0f);
			m_cachedAirstikeEnabled = (loadingContext.GetMutator(Gameplay.Mutator.MutatorType.EliminationAirstrike) != 0.0f);
			OverlaySystem overlaySystem = OverlaySystem.Instance();
			// The respawn page is looked up once here, and IsVisible hides the group while that
			// page is not off.
			m_cachedRespawnPage = overlaySystem.GetPageById(OP_Respawn.c_pageId);
			

			IntroSequenceProperties introProps = GameAssetSystem.GetAsset<IntroSequenceProperties>();
			m_introSequenceEntry = introProps.GetCurrentIntroSequence();


			InitialiseAbilitiesLogic();
			InitialiseAirStrikeLogic();

			// Set after both builds; from here on, register and unregister build or tear down
			// logic themselves.
			m_initialised = true;
		}

		public virtual void Shutdown()
		{
			// Cleared first, so that later unregistrations skip their own shutdown calls.
			m_initialised = false;
			ShutdownAbilitiesLogic();
			ShutdownAirStrikeLogic();
		}
		
		/// <summary>
		/// Hides or shows the group without calling the base implementation. With a canvas it
		/// switches the canvas's layer between the OSD and hidden layers, writing only when the
		/// layer differs. Otherwise it scales the root to one or to zero.
		/// </summary>
		public override void _SetActive(bool active)
		{
			if (m_canvas != null)
			{
				int layer = (active == true) ? GDConstants.OsdLayer : GDConstants.HiddenObjectsLayer;
				if (m_canvas.gameObject.layer != layer)
				{
					m_canvas.gameObject.layer = layer;
				}
			}
			else if (m_rootTransform != null)
			{
				Vector3 localScale = (active == true) ? Vector3.one : Vector3.zero;
				m_rootTransform.localScale = localScale;
			}
		}
		
		public override void Awake()
		{
			base.Awake();
		}

		public override void _Update()
		{
			base._Update();

			// Does nothing until Initialise has run.
			if (m_initialised == true)
			{  
				if (m_animatorInitialised == false)
				{
					InitialiseStateAnimator();
				}

				// Logic is ticked before visibility is computed, so the AirStrike flag reads the
				// air-strike logic's state after this frame's update.
				int controllerCount = m_activeAbilities.Count;
				for (int i = 0; i < controllerCount; ++i)
				{
					if (m_activeAbilities[i] != null)
					{
						m_activeAbilities[i].Update();
					}
				} 

				if (m_airStrikeLogic != null)
				{
					m_airStrikeLogic.Update();
				}
				
				
				bool visible = IsVisible();
				if (m_stateAnimator != null)
				{
					// Written every frame, so a write skipped while the Animator is not
					// initialised is sent again on a later frame.
					SetAnimationParameter(AnimationParameters.c_visible, visible);

					bool airStrikeActive = false;
					if (m_airStrikeLogic != null)
					{
						airStrikeActive = m_airStrikeLogic.IsVisible;
					}
					SetAnimationParameter(AnimationParameters.c_airStrikeMode, airStrikeActive);
				}
			}           
		}
		#region PRIVATE
		/// <summary>
		/// Runs only once an ability interface is registered. For each weapon type with an assigned
		/// indicator whose weapon the entrant has, any previous logic is shut down and replaced by
		/// fresh logic from the indicator. A weapon type with no weapon component keeps its
		/// previous logic. Each indicator is then shown only when its slot holds logic.
		/// </summary>
		private void InitialiseAbilitiesLogic()
		{
			if (m_abilityInterface != null && m_activeAbilities != null)
			{
				int controllerCount = m_abilityIndicators.Count;
				for (int abilityIndex = 0; abilityIndex < controllerCount; ++abilityIndex)
				{
					if (m_abilityIndicators[abilityIndex] != null)
					{ 
						// The slot index maps directly to the weapon type; for example, slot 2
						// asks for (GDWeaponType)2.
						GDWeaponType weaponType = (GDWeaponType)abilityIndex;
						GDWeaponComponent weaponComponent = m_abilityInterface.GetWeaponComponent(weaponType);
						if (weaponComponent != null)
						{
							if (m_activeAbilities[abilityIndex] != null)
							{
								m_activeAbilities[abilityIndex].Shutdown(weaponComponent);
								m_activeAbilities[abilityIndex] = null;
							}
							
							UiAbilityLogic newAbility = m_abilityIndicators[abilityIndex].GetLogic(m_abilityInterface);
							m_activeAbilities[abilityIndex] = newAbility;
						}
						m_abilityIndicators[abilityIndex]._SetActive(m_activeAbilities[abilityIndex] != null);
					}
				}
			}
		}
		
		/// <summary>
		/// Hands each live logic its weapon component, fetched through m_abilityInterface, then
		/// clears the slot and hides its indicator. m_abilityInterface must therefore be set
		/// whenever any slot holds logic.
		/// </summary>
		private void ShutdownAbilitiesLogic()
		{
			if (m_activeAbilities != null)
			{
				int controllerCount = m_activeAbilities.Count;
				for (int controllerIndex = 0; controllerIndex < controllerCount; ++controllerIndex)
				{
					if (m_activeAbilities[controllerIndex] != null)
					{
						GDWeaponType weaponType = (GDWeaponType)controllerIndex;
						GDWeaponComponent weaponComponent = m_abilityInterface.GetWeaponComponent(weaponType);
						m_activeAbilities[controllerIndex].Shutdown(weaponComponent);
						m_activeAbilities[controllerIndex] = null;
						m_abilityIndicators[controllerIndex]._SetActive(false);
					}
				}
			}
		}
		
		private void InitialiseAirStrikeLogic()
		{
			// Builds logic only when both a controller and an indicator exist, and shows the
			// indicator only if logic was returned.
			if (m_airStrikeController != null && m_airStrikeIndicator != null)
			{
				m_airStrikeLogic = m_airStrikeIndicator.GetLogic(m_airStrikeController);
				m_airStrikeIndicator._SetActive(m_airStrikeLogic != null);
			}
		}
		
		private void ShutdownAirStrikeLogic()
		{
			if (m_airStrikeIndicator != null && m_airStrikeLogic != null)
			{
				// Air-strike logic is shut down with no weapon component.
				m_airStrikeLogic.Shutdown(null);
				m_airStrikeLogic = null;
				m_airStrikeIndicator._SetActive(false);
			}
		}
		
		/// <summary>
		/// Starts as visible and narrows from there. It hides outside Intro up to Finishing, during
		/// the intro until the abilities timeline reaches Visible, during the elimination dance and
		/// respawning, and while the respawn page is not off. After that, an eliminated entrant in
		/// elimination follows the air-strike mutator, and the racing archetype follows the
		/// weapon-pickups mutator.
		/// </summary>
		protected virtual bool IsVisible()
		{
			bool visible = true;
			
			LevelFlow levelFlow = LevelFlow.Instance();
			ELevelFlowState currentState = (levelFlow != null) ? levelFlow.CurrentState : ELevelFlowState.Init;
			
			// In tutorial races the intro sequence is fetched again on every call while the level
			// is still in Init.
			if (m_cachedGameMode == EGameMode.TutorialRace && levelFlow != null && 
				currentState == ELevelFlowState.Init)
			{
				IntroSequenceProperties introProps = GameAssetSystem.GetAsset<IntroSequenceProperties>();
				m_introSequenceEntry = introProps.GetCurrentIntroSequence();
			}


			// Relies on the order of ELevelFlowState: a missing level flow, any state before
			// Intro, or any state from Finishing onward hides the group.
			if (levelFlow == null || currentState < ELevelFlowState.Intro || currentState >= ELevelFlowState.Finishing)
			{
				visible = false;
			}
			else if (levelFlow.CurrentState == ELevelFlowState.Intro)
			{
				if (m_introSequenceEntry != null)
				{
					float currentTimeInState = (float)levelFlow.CurrentStateTime;
					// The abilities timeline gives the element state at the time spent in Intro.
					// Any state ordered at or after Visible keeps the group visible.
					EStartSequenceOsdElement introElementState = (EStartSequenceOsdElement)m_introSequenceEntry.AbilitiesTimes.GetStateAtTime(currentTimeInState);
					visible &= (introElementState >= EStartSequenceOsdElement.Visible);
				}
			}
			else if (levelFlow.CurrentState == ELevelFlowState.EliminationDance ||
					 levelFlow.CurrentState == ELevelFlowState.EliminationRespawning)
			{
				visible = false;
			}
			
			if (visible == true)
			{
				//Are we in the Respawn page? If so, do not update
				visible = (m_cachedRespawnPage == null ||
						   m_cachedRespawnPage.State == UiPage.EState.eState_Off);
			}
			
			if (visible == true)
			{
				// m_cachedEntrant is non-null here, because air-strike logic only exists after a
				// controller registration has cached an entrant.
				if (m_cachedGameMode == EGameMode.Elimination && m_airStrikeLogic != null &&
					m_cachedEntrant.PlayerFlow.CurrentState == EPlayerFlowState.Eliminated)
				{
					visible &= m_cachedAirstikeEnabled;
				}
				else if (m_cachedGameArchetype == EGameArchetype.Racing)
				{
					visible &= m_cachedNerfEnabled;
				}
			}
			
			return visible;
		}
		
		
		/// <summary>
		/// Marks the animator as initialised even when its object is inactive or the Animator is
		/// not ready yet, so the reset to false is attempted only once.
		/// </summary>
		private void InitialiseStateAnimator()
		{
			if (m_stateAnimator != null)
			{
				m_animatorInitialised = true;
				if(m_stateAnimator.gameObject.activeInHierarchy && m_stateAnimator.isInitialized)
				{
					m_stateAnimator.SetBool(AnimationParameters.c_airStrikeMode, false);
					m_stateAnimator.SetBool(AnimationParameters.c_visible, false);
				}
			}
		}
		
		/// <summary>
		/// Skips the write while the Animator is not initialised.
		/// </summary>
		private void SetAnimationParameter(string parameter, bool value)
		{
			if (m_stateAnimator != null && m_stateAnimator.isInitialized)
			{
				m_stateAnimator.SetBool(parameter, value);
			}
		}
		#endregion
	}
}
