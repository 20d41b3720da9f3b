/*
 * Owns the spawn rules for the loaded level. On Initialise it picks one SpawnSystemLogic subclass
 * from the level's game archetype and mode, hands it every VehicleSpawnGroup found by tag, and
 * then lets it initialise. Each Update is forwarded to that logic, and OnDestroy shuts it down
 * before unregistering the groups it can still find. If there is no loading context, or the
 * archetype is neither Battle nor Racing, no logic is created and the system does nothing per
 * frame. A static reference, set by the constructor and cleared on destroy, gives other code
 * access through Instance.
 */
using Gameplay;
using GameDesign;
using UnityEngine;

namespace Gameplay
{
    public class SpawnPointSystem : GameSubsystem
    {
        //===========================================================================
        // Public methods:
        //===========================================================================
        public SpawnPointSystem()
        {
            s_instance = this;
        }
        
        /// <summary>
        /// Hides the base Instance with a typed one; it returns the most recently constructed
        /// system, or null after OnDestroy.
        /// </summary>
        new public static SpawnPointSystem Instance()
        {
            return s_instance;   
        }
        
        /// <summary>
        /// Returns null until Initialise has built a logic for a Battle or Racing level, and again
        /// after OnDestroy.
        /// </summary>
        public SpawnSystemLogic GetCurrentLogic()
        {
            return m_spawnSystemLogic;   
        }
    
        //===========================================================================
        // Public virtual methods:
        //===========================================================================
        public override void Initialise()
        {
            base.Initialise(); 
            
            // Create the SpawnSystemLogic.
            LevelLoadingContext loadingContext = LevelLoadingContext.Instance();
            if (loadingContext != null)
            {
                // Example: a Battle level in LocalDeathmatch mode gets
                // SpawnSystemLogicLocalDeathmatch, while any other Battle mode besides
                // TutorialBattle falls back to SpawnSystemLogicBattle. Racing likewise falls back
                // to SpawnSystemLogicTrack unless the mode is Elimination.
                switch (loadingContext.GameArchetype)
                {                
                    case EGameArchetype.Battle:
                        {
                             if(loadingContext.GameMode == EGameMode.TutorialBattle)
                            {
                                m_spawnSystemLogic = new SpawnSystemLogicLocalTutorialBattle();
                            }
                            else if(loadingContext.GameMode == EGameMode.LocalDeathmatch)
                            {
                                m_spawnSystemLogic = new SpawnSystemLogicLocalDeathmatch();
                            }
                            else
                            {
                                m_spawnSystemLogic = new SpawnSystemLogicBattle();
                            }
                            break;
                        }
                        
                        case EGameArchetype.Racing:
                        {
                            if(loadingContext.GameMode == EGameMode.Elimination)
                            {
                                m_spawnSystemLogic = new SpawnSystemLogicElimination();
                            }
                            else
                            {
                                m_spawnSystemLogic = new SpawnSystemLogicTrack();
                            }
                            break;
                        }
                }
            }
            
            if (m_spawnSystemLogic != null)
            {
                // Register all the SpawnGroups.                
                GameObject[] spawnGroups = GameObject.FindGameObjectsWithTag(VehicleSpawnGroup.sc_vehicleSpawnGroupTag);
                // FindGameObjectsWithTag returns only active objects, so inactive groups are never
                // registered. Tagged objects without a VehicleSpawnGroup component are skipped.
                for (int spawnGroupIndex = 0, numSpawnGroups = spawnGroups.Length; spawnGroupIndex < numSpawnGroups; ++spawnGroupIndex)
                {
                	GameObject spawnGroupObject = spawnGroups[spawnGroupIndex];
                    VehicleSpawnGroup spawnGroup = spawnGroupObject.GetComponent<VehicleSpawnGroup>();
                    if (spawnGroup != null)
                    {
                        m_spawnSystemLogic.RegisterSpawnGroup(spawnGroup);
                    }
                }
                
                // Runs after registration because the base logic's Initialise calls Initialise on
                // each group already in its list.
                m_spawnSystemLogic.Initialise();
            }
        }
        public override void OnDestroy()
        {
            if (m_spawnSystemLogic != null)
            {
                // Shutdown comes before unregistering because the base Shutdown walks the
                // registered list; reversing the order would leave those groups without a Shutdown
                // call.
                m_spawnSystemLogic.Shutdown();
                
                // Unregister all the SpawnGroups (this allows us to see which groups are still alive).
				GameObject[] spawnGroups = GameObject.FindGameObjectsWithTag(VehicleSpawnGroup.sc_vehicleSpawnGroupTag);
                for (int spawnGroupIndex = 0, numSpawnGroups = spawnGroups.Length; spawnGroupIndex < numSpawnGroups; ++spawnGroupIndex)
                {
					GameObject spawnGroupObject = spawnGroups[spawnGroupIndex];
                    VehicleSpawnGroup spawnGroup = spawnGroupObject.GetComponent<VehicleSpawnGroup>();
                    if (spawnGroup != null)
                    {
                        m_spawnSystemLogic.UnregisterSpawnGroup(spawnGroup);
                    }
                }                
            }
            // Cleared even when no logic existed, so GetCurrentLogic and Update see null from here
            // on.
            m_spawnSystemLogic = null;
            
            s_instance = null;
            base.OnDestroy();
        }

        public override void Update()
        {
            if (m_spawnSystemLogic != null)
            {
                m_spawnSystemLogic.Update();
            }
        }
        
        public override GDUpdateType GetRequiredUpdates()
        {
            return GDUpdateType.Update;
        }        

        //===========================================================================
        // Private data:
        //===========================================================================
        private static SpawnPointSystem s_instance = null;
        private SpawnSystemLogic m_spawnSystemLogic = null;
    }
}
