/*
 * Decides each tick whether the AI should fire one weapon, and hands that decision to the battle
 * AI's UpdateReactionTimeAndFire, which does the firing. The constructor captures the AI, the
 * weapon and the shared AI manager. Perform then combines the weapon's activation conditions with
 * its targetting, keeping the condition result between frames. Completed is an empty hook that
 * subclasses can override.
 */
using UnityEngine;


namespace GameDesign
{
	/// <summary>
	/// AI action class for implementation of specific logic 
	/// </summary>
    public class AICombatAction
    {                
        public AICombatAction(VehicleAILogicBattle ai, GDWeaponComponent weaponForAction)
        {
            m_ai = ai;
            m_weapon = weaponForAction;			
            m_activationCondition = false;            
            m_aiManager = AI.AIManager.Instance();            
        }
		
		/// <summary>
		/// Perform the combat action
		/// </summary>
		/// <param name="controllable">whether the AI is controllable or not</param>
		public virtual void Perform(bool controllable)
		{
			if(!controllable)
			{
				// When the AI is not controllable, the fire flag is always false, and the early
				// return means Completed is not called on this path.
				m_ai.UpdateReactionTimeAndFire(m_weapon, false);
				return;
			}
			else
			{
				GDContext context = (m_weapon != null) ? m_weapon.GetWeaponContext() : m_ai.Vehicle.Context;

				if ( m_weapon.WeaponAsset.AIActiviationConditions.Length > 0)
				{
					// Conditions are re-evaluated only on frames the manager picks for a full
					// update. On other frames the result cached at the last full update is reused,
					// and that cache starts at false.
					if ( m_aiManager.ShouldDoFullUpdateThisFrame( m_ai.Vehicle.VehicleAI.AILogic ) )
					{
						m_activationCondition = m_weapon.WeaponAsset.AIActiviationConditions.AreFulfilled(ref context);
					}
					
					if(m_weapon.Targetting != null)
					{
						m_ai.UpdateReactionTimeAndFire(m_weapon,  m_weapon.Targetting.CurrentTarget != null && m_activationCondition);
					}
					else
					{
						m_ai.UpdateReactionTimeAndFire(m_weapon, m_activationCondition);
					}
				}
				else
				{
					// With no activation conditions, firing depends only on the weapon having a
					// current target.
					m_ai.UpdateReactionTimeAndFire(m_weapon, m_weapon.Targetting != null && m_weapon.Targetting.CurrentTarget != null);
				}
			}
		
			Completed();
		}
		
		/// <summary>
		/// Performed when this action is completed
		/// </summary>
		public virtual void Completed()
		{
			
		}
				
		/*********************************************************************/
		// Protected Member Data & Methods 
		/*********************************************************************/
        protected GDWeaponComponent m_weapon;
        protected VehicleAILogicBattle m_ai;
        private AI.AIManager m_aiManager;        
        private bool m_activationCondition;
	}
} // namespace GameDesign
