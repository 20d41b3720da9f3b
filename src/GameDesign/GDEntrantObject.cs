/*
 * Represents one participant in a match as an abstract object that holds its persona and team and
 * points at whichever vehicle it currently drives. Initialise(persona, team) stores both and then
 * runs the parameterless Initialise. In Elimination mode that first attaches a one-instance
 * air-strike pool, then initialises the object and its gameplay components and caches the flow and
 * recovery components. SetVehicle swaps the owner vehicle in the shared context and tells each
 * entrant component about the old and the new vehicle. The input accessors only return something
 * for entrants treated as local.
 */
using Gameplay;
using UnityEngine;

namespace GameDesign
{
    public class GDEntrantObject : GDObject
    {
        //=====================================================================
        // Internal Instance State
        //=====================================================================
        private Player.Persona                  m_persona;
        private Team                            m_team;

        private GDPlayerFlowComponent           m_playerFlow;
        private GDVehicleRecoveryComponent      m_recovery;

        public GDEntrantObject()
        {
            m_persona = null;
            m_team = null;

            m_playerFlow = null;
            m_recovery = null;
        }

        public Player.Persona Persona
        {
            get { return m_persona; }
        }

        public GDVehicleObject Vehicle
        {
            get { return m_context.OwnerVehicle; }
        }

        /// <summary>
        /// Uses the live vehicle when there is one; with none, it looks up the properties of the
        /// vehicle chosen in the lobby, read through the persona's lobby data.
        /// </summary>
        public VehicleProperties VehiclePropertiesSafe
        {
            get
            {
                if (Vehicle != null)
                {
                    return Vehicle.VehicleProperties;
                }
                else
                {
                    Player.DAOLobby daoLobby = Persona.GetDAO<Player.DAOLobby>();
                    VehicleLoaderModule vehicleLoaderModule = VehicleLoaderModule.Instance();
                    return vehicleLoaderModule.GetVehicleProperties(daoLobby.VehicleSelection.ValidatedIndex);
                }
            }
        }

        public Team Team
        {
            get { return m_team; }
        }

        public GDPlayerFlowComponent PlayerFlow
        {
            get { return m_playerFlow; }
        }

        public GDVehicleRecoveryComponent Recovery
        {
            get { return m_recovery; }
        }

        /// <summary>
        /// True only for a local persona that is not an NPC.
        /// </summary>
        public bool IsLocalHuman
        {
            get { return m_persona.IsLocal && !m_persona.IsNPC; }
        }

        /// <summary>
        /// An entrant disconnected from the remote side also counts as local, so the input
        /// accessors below serve it too.
        /// </summary>
        public bool IsLocal
        {
            get { return m_disconnectedFromRemote || m_persona.IsLocal; }
        }

        public override bool IsLocallyControlled
        {
            get { return m_disconnectedFromRemote || m_persona.IsLocal; }
        }


        /// <summary>
        /// Returns null for an entrant that is not treated as local.
        /// </summary>
        public Engine.InputCollector GetInputCollector()
        {
            if (IsLocal)
            {
                return m_persona.InputCollector;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// This and the next two accessors return null when the entrant is not local or its persona
        /// has no input collector.
        /// </summary>
        public Engine.GameplayGamePad GameplayGamePad()
        {
            if (IsLocal && m_persona.InputCollector != null)
            {
                return m_persona.InputCollector.GameplayGamePad;
            }
            else
            {
                return null;
            }
        }

        public Engine.UiGamePad UiGamePad()
        {
            if (IsLocal && m_persona.InputCollector != null)
            {
                return m_persona.InputCollector.UiGamePad;
            }
            else
            {
                return null;
            }
        }

        public Engine.VehicleInputTransformer getVehicleInput()
        {
            if (IsLocal && m_persona.InputCollector != null)
            {
                return m_persona.InputCollector.VehicleInputTransformer;
            }
            else
            {
                return null;
            }
        }


        public override GDObjectType GetObjectType()
        {
            return GDObjectType.Entrant;
        }

        public override GDObjectCategory GetObjectCategory()
        {
            return GDObjectCategory.AbstractObject;
        }

        public override void Initialise()
        {
            SetInitialStatus(GDObjectStatus.Active);

            // In Elimination the entrant gets its own pool holding one air-strike deployable,
            // added before the object and its gameplay components are initialised.
            if (LevelLoadingContext.Instance().GameMode == EGameMode.Elimination)
            {
                GameModeEliminationProperties eliminationProperties = GameModeSpecificProperties.GetCurrentGameModeProperties() as GameModeEliminationProperties;

                GDDeployablePoolArray poolArray = new GDDeployablePoolArray(1);
                GDDeployablePool poolAirStrike = new GDDeployablePool
                {
                    Prefab          = eliminationProperties.AirStrike.SpawnMissileAction.DeployablePrefab,
                    InstanceCount   = 1
                };
                poolArray[0] = poolAirStrike;

                GDDeployablePoolComponent poolComponent = GameObject.AddComponent<GDDeployablePoolComponent>();
                poolComponent.Deployables = poolArray;
            }


            InitialiseObject();
            InitialiseGameplayComponents();

            base.InitialiseValidity();
            
            // Looked up only after InitialiseGameplayComponents has run.
            m_playerFlow = this.GetGameplayComponent<GDPlayerFlowComponent>();
            m_recovery = this.GetGameplayComponent<GDVehicleRecoveryComponent>();
        }

        public void Initialise(Player.Persona persona, Team team)
        {
            m_persona = persona;
            m_team = team;

            // Persona and team are stored first, so they are already set while initialisation
            // runs.
            Initialise();
        }

        /// <summary>
        /// The event is also passed to the level flow when one exists.
        /// </summary>
        public override void NotifyCustomEventTriggered(GDActionCustomEvent.ECustomEvent type, ref GDContext context)
        {
            base.NotifyCustomEventTriggered(type, ref context);

            LevelFlow flow = LevelFlow.Instance();
            if (flow != null)
            {
                flow.OnCustomEventTriggered(type, ref context);
            }
        }

        /// <summary>
        /// The entrant is its own network owner.
        /// </summary>
        protected override GDEntrantObject GetNetworkOwnerEntrant()
        {
            return this;
        }

        /// <summary>
        /// Entrants can't be found or targeted, and CanChangeStatusTo refuses every change.
        /// </summary>
        public override bool IsFindableBy(GDObject obj)
        {
            return false;
        }

        public override bool IsTargetableBy(GDObject obj)
        {
            return false;
        }

        public override bool CanChangeStatusTo(GDObjectStatus status, GDStatusChangeType statusChangeType, ref GDContext context)
        {
            return false;
        }

        //=====================================================================
        // Internal
        //=====================================================================

        public void SetVehicle(GDVehicleObject vehicle)
        {
            // Components hear about the removal while the old vehicle is still in the context,
            // then about the new one once it is set; passing null only removes.
            if (Vehicle != null)
            {
                OnRemoveVehicle(Vehicle);
            }

            m_context.OwnerVehicle = vehicle;

            if (Vehicle != null)
            {
                OnSetVehicle(Vehicle);
            }
        }

        protected void OnRemoveVehicle(GDVehicleObject vehicle)
        {
            // Only gameplay components that are entrant components are told; the rest are skipped.
            int count = m_gameplayComponents.Length;
            for (int i = 0; i < count; i++)
            {
                GDEntrantComponent entrantComponent = m_gameplayComponents[i] as GDEntrantComponent;
                if (entrantComponent != null)
                {
                    entrantComponent.OnRemoveVehicle(vehicle);
                }
            }
        }

        protected void OnSetVehicle(GDVehicleObject vehicle)
        {
            int count = m_gameplayComponents.Length;
            for (int i = 0; i < count; i++)
            {
                GDEntrantComponent entrantComponent = m_gameplayComponents[i] as GDEntrantComponent;
                if (entrantComponent != null)
                {
                    entrantComponent.OnSetVehicle(vehicle);
                }
            }
        }
    }
}
