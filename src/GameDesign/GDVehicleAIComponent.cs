using UnityEngine;

namespace GameDesign
{
	/// <summary>
	/// Defines the implementation for the AI - race or battle
	/// </summary>
    public class GDVehicleAIComponent : GDComponent
    {		
		/*********************************************************************/
		// Public Member Data & Methods 
		/*********************************************************************/
		/// <summary>
		/// Get the AI logic class
		/// </summary>
		public VehicleAILogic AILogic
		{			
			get { return m_AILogic; }		
		}
		
		/// <summary>
		/// Whether the AI is ai controlled or not
		/// </summary>
		public bool IsAIControlled
		{
			get { return m_isAIControlled; }
		}
		
		/// <summary>
		/// If the component is active or not
		/// </summary>
		public bool IsActive
		{
			get { return m_isActive; }
		}
		
		/// <summary>
		/// Wether the Ai component is controlled by the AI
		/// </summary>
		public bool IsBeingActivelyControlled
		{
			// Counts as actively controlled only when the component is both active and
			// AI-controlled.
			get {return m_isActive && m_isAIControlled;}
		}
		
		/// <summary>
		/// States compoenent
		/// </summary>
		public GDStatesComponent VehicleStatesComponent
		{
			get { return m_vehicleStatesComponent; }
		}
		
		/// <summary>
		///  Get/Set the CTF role 
		/// </summary>
		public AI.AIManager.CTFRole CTFRole
		{
			get { return m_captureTheFlagRole; }
			set { m_captureTheFlagRole = value; }
		}
		
		/// <summary>
		/// Whether the weapons are enabled or not
		/// </summary>
		public bool WeaponsEnabled
		{
			get { return m_weaponsEnabled; }		
			set { m_weaponsEnabled = value;	}			
		}
		
		/// <summary>
		/// Initialise
		/// </summary>
		/// <param name="self"></param>
		public override void InitialiseComponent( GDObject self )
		{
            base.InitialiseComponent(self);
    
            self.OnUpdateComponent += UpdateComponent;            
            self.OnDealDamage += OnDealDamage;            

            // The owning object must be a GDVehicleObject; otherwise the next line throws.
            m_vehicle = m_self as GDVehicleObject;
			m_vehicleStatesComponent = m_vehicle.GetGameplayComponent<GDStatesComponent>();
            
            // With AI disabled, or with an archetype that is neither race nor battle, m_AILogic
            // stays null and every other method does nothing.
            if (BootConfig.Instance.EnableAI)
            {
                LevelLoadingContext levelLoadingContext = LevelLoadingContext.Instance();

                if (levelLoadingContext.GameArchetype == Gameplay.EGameArchetype.Racing) 
                { 
                    m_AILogic = new VehicleAILogicRace();
                }
                else if (levelLoadingContext.GameArchetype == Gameplay.EGameArchetype.Battle)
                {
                    m_AILogic = new VehicleAILogicBattle();
                }

                if (m_AILogic != null) 
                {
                    m_AILogic.Initialise(this, m_vehicle);                              
                }
            }
            else
            {
                m_AILogic = null;
            }
       }

        /// <summary>
        /// When vehicle becomes valid
        /// </summary>
       public override void OnBecomeValid()
       {
            base.OnBecomeValid();
           
            if (m_AILogic != null)
            {	                
				Player.Persona persona = m_vehicle.Entrant.Persona;				
				// NPC personas, and all vehicles while the lap tool is active, switch to AI
				// control before the component is activated.
				if (   ( persona != null && persona.IsNPC )
					|| LapToolModule.Instance( ).Activated )
				{
					this.SetAIControlled(true); 
				}
        
				SetAIActive(true);
            }
       }

        /// <summary>
        /// Vehicle becomes invalid
        /// </summary>
       public override void OnBecomeInvalid()
       {
            base.OnBecomeInvalid();

            if (m_AILogic != null)
            {
                // Deregisters and clears the active state, so a later OnBecomeValid registers
                // again.
                UnregisterAI();
                m_isActive = false;
                m_isAIControlled = false;
            }
       }
       
		/// <summary>
		/// Update Component
		/// </summary>
       public void UpdateComponent()
       {
            // The logic updates only while it is registered, and registration is limited to
            // locally controlled vehicles.
            if (m_AILogic != null && m_isRegistered)
            {
                m_AILogic.Update();
            }
       }

		/// <summary>
		/// Sets the AI control
		/// </summary>
		/// <param name="aiControlled"></param>
        public void SetAIControlled(bool aiControlled)
        {	
            if (m_AILogic != null && m_isAIControlled != aiControlled)
            {
                m_isAIControlled = aiControlled;
               
                if (m_isActive)
                {
                    if (aiControlled)
                    {					
						RegisterAI();
                    }
                    else
                    {
                        UnregisterAI();
                    }
                }
                else
                {
                    UnregisterAI();
                }
            }
        }
		
		/// <summary>
		/// Sets whether the ai is active or not
		/// </summary>
		/// <param name="active"></param>
		public void SetAIActive(bool active)
		{            
            if (m_AILogic != null && active != m_isActive)
            {
                m_isActive = active;

                if (m_isAIControlled)
                {
                    if (active)
                    {                       
						RegisterAI();
                    }
                    else
                    {                        
                        UnregisterAI();
                    }
                }
                else
                {                   
                    UnregisterAI();
                }
            }
		}
				
		/// <summary>
		/// When the AI is dealing damage
		/// </summary>
		/// <param name="amount"></param>
		/// <param name="affectMode"></param>
		/// <param name="context"></param>
		/// <param name="callback"></param>
		public void OnDealDamage(float amount, GDRemoteAffectMode affectMode, ref GDContext context, IGDCallback callback)
		{
			// Looks at the vehicle dealing the damage, not the one receiving it. Note that the
			// threshold it compares against is read from this vehicle.
			GDVehicleObject owner = context.OwnerVehicle;
			VehicleAILogicBattle ai = owner != null ? owner.VehicleAI.AILogic as VehicleAILogicBattle : null;
			
			if(owner != null && ai != null)
			{
				AI.AIManager aiManager = AI.AIManager.Instance();
				
				// A heal request is posted only if the vehicle is not already seeking health, is
				// not carrying an objective, and health packs exist. This avoids duplicate
				// requests and abandoning the objective.
				if(owner.VehicleHealth.CurrentHP < m_vehicle.VehicleHealth.LowHealthThreshold
					&& ! (ai.LocomotionState is AILocomotionStateSeekingHealth)
					&& ! aiManager.IsVehicleCarryingObjective(owner)
					&& AILocomotionStateSeekingHealth.AreHealthPacksAvailable()
					)
				{
					aiManager.Blackboard.PostRequest( owner, AI.Blackboard.ERequestType.Heal);
				}
			}
		}
		
		
		/*********************************************************************/
		// Private Member Data & Methods 
		/*********************************************************************/
        void RegisterAI()
        {            
            // Only locally controlled vehicles register. The flag makes repeated calls harmless.
            if (IsLocallyControlled && !m_isRegistered)
            {                               
                m_isRegistered = true;
                AI.AIManager.Instance().RegisterAI(m_AILogic);	          
            }
        }

        void UnregisterAI()
        {            
            if (m_isRegistered)
            {                                
                m_isRegistered = false;                            
                AI.AIManager.Instance().UnregisterAI(m_AILogic);  
            }
        }
		
        private GDVehicleObject m_vehicle;
        private VehicleAILogic m_AILogic;
        private bool m_isAIControlled;
        private bool m_isActive;
		private bool m_weaponsEnabled = true;
		private GDStatesComponent m_vehicleStatesComponent;
        private AI.AIManager.CTFRole m_captureTheFlagRole;

        public bool m_isRegistered;	
    } // public class GDVehicleAIComponent : GDComponent
} // namespace GameDesign
