/*
 * Decides on each update what an indicator above a vehicle shows: the driver's name, an arrow, and
 * turret owned and buffed markers. InitialiseComponent resolves the owner's persona name, works
 * out whether the vehicle is a local human player, and caches the progress component.
 * GameplayUpdate resets every flag, then, if the base update left the indicator visible, derives
 * them from game mode, locality, targeting and friendliness. The overrides expose these flags, the
 * name and race progress.
 */
using UnityEngine;
using Gameplay;

namespace GameDesign {
	public class GDOsdWorldComponentVehicleNameIndicator : GDOsdWorldComponentNameIndicator {

		/// <summary>
		/// Both conditions are evaluated against the vehicle's own context, and a null condition
		/// counts as not fulfilled.
		/// </summary>
		[SerializeField] GDCondition m_turretOwnedCondition = null;
		[SerializeField] GDCondition m_turretBuffCondition = null;

		protected bool m_turretBuffed;
		protected bool m_turretOwned;
		protected GDProgressComponent m_progressComponent;

		//--------------------------------------------------------------------------------------------------
		public override void InitialiseComponent( GDObject self ) {
			base.InitialiseComponent( self );
			
			// A vehicle with no owner or no persona keeps an empty name.
			GDEntrantObject owner = m_self.Context.Owner;
			Player.Persona persona = owner != null ? owner.Persona : null;
			
			m_progressComponent = 	m_self.GetGameplayComponent< GDProgressComponent >();	
			m_name = string.Empty;
			if ( persona != null ) {
				m_name = persona.GetName( );
			}
			
			m_isLocal = false;
			// Local means a non-NPC persona whose owner is locally controlled. NPCs and remote
			// players stay non-local.
			if ( ( persona != null ) && ( owner.IsLocallyControlled ) && ( !persona.IsNPC ) ) {
				m_isLocal = true;
			} 
		}

		//--------------------------------------------------------------------------------------------------  
		protected override void GameplayUpdate() {
			base.GameplayUpdate();
			
			// Flags are cleared on every update, so anything the code below does not set again
			// stays off.
			m_isNameVisible = false;                                                        
			m_isArrowVisible = false;
			
			m_turretOwned = false;
			m_turretBuffed = false;
			
			if ( m_isVisible ) {
				
				m_turretOwned = false;
				m_turretBuffed = false;
				
				if ( m_isVisible ) {
					switch ( m_gameMode ) {
					case EGameMode.CaptureTheFlag:
					case EGameMode.BombDelivery:
					case EGameMode.Territory:
					case EGameMode.LocalDeathmatch:
					case EGameMode.TutorialBattle:
						if ( m_isLocal ) {
							GDContext context = m_self.Context;												
							m_turretOwned = ( m_turretOwnedCondition != null ) && m_turretOwnedCondition.IsFulfilled( ref context );
							// A turret counts as buffed only if it is also owned, and both are
							// computed only for the local vehicle in these five modes.
							m_turretBuffed = m_turretOwned && ( ( m_turretBuffCondition != null ) && m_turretBuffCondition.IsFulfilled( ref context ) );
						}
						break;
					default:
						break;
					}
				}
				
				GDEntrantObject owner = m_self.Context.Owner;
				Player.Persona persona = owner != null ? owner.Persona : null;
				if ( persona != null ) {
					// The name is refreshed on each update, so a change to the persona's name
					// shows without reinitialising.
					m_name = persona.GetName();
				}
				
				if ( m_isVisible ) {
					if ( m_isLocal ) {
						switch ( m_gameMode ) {
							case EGameMode.Race:
							case EGameMode.Elimination:
							case EGameMode.LocalDeathmatch:
							case EGameMode.TutorialRace:
								m_isArrowVisible = true;
								break;
						}
						switch ( m_gameMode ) {
							case EGameMode.LocalDeathmatch:
								m_isNameVisible = true;
								m_nameState = ENameState.Highlight;
								break;
							case EGameMode.Elimination:
								// In Elimination, the local player's own name shows only in a
								// local lobby.
								m_isNameVisible = m_lobbyType == ELobbyType.Local;
								m_nameState = ENameState.Highlight;
								break;
						}
					}
					else {
						switch ( m_gameMode ) {
							case EGameMode.Elimination:
							case EGameMode.LocalDeathmatch:
							case EGameMode.TutorialRace:
								m_isArrowVisible = true;
								break;
							case EGameMode.Race:
							case EGameMode.CaptureTheFlag:					
								case EGameMode.BombDelivery:
							case EGameMode.Territory:
							case EGameMode.TutorialBattle:
								// In these modes, a remote vehicle's arrow appears only while it
								// is being targeted.
								m_isArrowVisible = m_beingTargeted;
								break;
						}
							
						switch ( m_gameMode ) {
							case EGameMode.Race:
							case EGameMode.Elimination:
								m_isNameVisible = true;
								m_nameState = m_beingTargeted ? ENameState.Highlight : ENameState.Standard;
								break;
							case EGameMode.LocalDeathmatch:
								m_isNameVisible = true;
								m_nameState = ENameState.Highlight;
								break;
							default:
								// In other modes a remote name shows only when the vehicle is
								// targeted or friendly, and being targeted also switches it to the
								// highlight style.
								m_isNameVisible = m_beingTargeted || m_isFriendly;
								m_nameState = m_beingTargeted ? ENameState.Highlight : ENameState.Standard;
								break;
						}
					}
	            }
				
				// Visibility is narrowed to whether anything is shown. If no flag is set, the
				// vehicle is not targeted and the button prompt equals BUTTON_MAX, the indicator
				// hides.
				m_isVisible = m_isNameVisible || m_isArrowVisible || m_turretOwned || m_turretBuffed || m_beingTargeted || ( m_buttonPrompt != Engine.CommonGamePad.CommonButtons.BUTTON_MAX ); 
			}
		}
							
		//---------------------------------------------------------------------------------------------------
		public override string GetName() {
			return m_name;
		}

		//---------------------------------------------------------------------------------------------------
		public override int GetRacingPosition() {
			// Returns 0 when the vehicle has no progress component; GetCurrentProgress likewise
			// returns 0.
			int position = 0;
			
			if ( m_progressComponent != null ) {
				position = m_progressComponent.RacingPosition;
			}
			
			return position;
		}
		
		//---------------------------------------------------------------------------------------------------
		public override float GetCurrentProgress() {
			float distance = 0.0f;
			if ( m_progressComponent != null ) {
				distance = m_progressComponent.Progress;
			}
			
			return distance;
		}

		//---------------------------------------------------------------------------------------------------
		public override bool IsTurretBuffActive() {
			return m_turretBuffed;
		}

		//---------------------------------------------------------------------------------------------------
		public override bool IsTurretActive() {
			return m_turretOwned;
		}       

	} // class GDOsdWorldComponentVehicleNameIndicator
}// namespace GameDesign
