/*
 * Runs the vehicle selection phase as a stage machine shared over the network, with each stage
 * number stored in a persona's sync-point data through the two static callbacks. On the host,
 * OnUpdate waits for peers to acknowledge entry, then for the car select page to report a
 * selection. Once that is acknowledged, it validates or randomly picks each entrant's vehicle,
 * loads and creates the vehicles, and waits for clients before requesting the intro state. Clients
 * move their own stage to follow what the host has set. OnEnter resets the flags and opens the
 * page; OnLeave closes it and queues stats.
 */
using UnityEngine;
using Multiplayer;

namespace Gameplay {
    // *************************************************************************
    /*! Holds the logic for the common vehicle selection phase. */
    public class LevelFlowStateCommonVehicleSelection : LevelFlowState {
        /// <summary>
        /// Stage values are compared as ints through the sync point, so the numbers here are what
        /// peers see and acknowledge.
        /// </summary>
        private enum VehicleSelectSync {
            NotInitialised = 0,
            StateEntered = 1,
            VehicleCanBeSelected = 2,
            VehicleWasSelected = 3,
            SpawningVehicles = 4,
            VehiclesCreated = 5,
            AllDone = 6
        }

        /// <summary>
        /// Set once the vehicles exist (and, on the host, once clients have reported them), and
        /// returned by IsReady.
        /// </summary>
        private bool m_readyToContinue = false;
        /// <summary>
        /// Both callbacks are static and take the persona, so stage values are read from and
        /// written to each persona's DAOSyncPoint rather than to this object.
        /// </summary>
        private Multiplayer.NetworkSyncPoint m_netSyncPoint = new Multiplayer.NetworkSyncPoint(
            new Multiplayer.NetworkSyncPoint.SyncPointSetStage(SetVehicleSelectionStage),
            new Multiplayer.NetworkSyncPoint.SyncPointGetStage(GetVehicleSelectionStage));
        /// <summary>
        /// Guards the validation pass on the host so it runs once per entry into the state, while
        /// the loading check repeats every update.
        /// </summary>
        bool m_allVehiclesAreSelected = false;

        /// =====================================================================
        /// <summary>
        /// Construct the sync point with callbacks.
        /// </summary>
        public LevelFlowStateCommonVehicleSelection(LevelFlow levelFlow) : base(levelFlow) {
            // The stage stays NotInitialised until OnEnter moves it to StateEntered.
            m_netSyncPoint.SetLocalStage((int)VehicleSelectSync.NotInitialised);
        }

        /// =====================================================================
        /// <summary>
        /// Static function to lookup the network stage and store it in a dao.
        /// </summary>
        public static void SetVehicleSelectionStage(Player.Persona persona, int value) {
            Player.DAOSyncPoint dao = persona.GetDAO<Player.DAOSyncPoint>();
            // Writing the same value again does nothing, so no desync mark and no sync signal are
            // raised for an unchanged stage.
            if (dao.VehicleSelectionSyncPoint != value) {
                dao.VehicleSelectionSyncPoint = value;
                dao.MarkAsDesync(Engine.DataAccessSystem.DataAccessPropertyFlags.All);
                // Here force is false, whereas the vehicle selection signal in OnUpdate passes
                // true.
                persona.TriggerSignalSync(Engine.DataAccessSystem.DataAccessPropertyFlags.NetworkSignal_SyncPoints, force: false);
            }
        }

        /// =====================================================================
        /// <summary>
        /// Static function to lookup the network stage from a dao.
        /// </summary>
        public static int GetVehicleSelectionStage(Player.Persona persona) {
            Player.DAOSyncPoint dao = persona.GetDAO<Player.DAOSyncPoint>();
            return dao.VehicleSelectionSyncPoint;
        }

        /// =====================================================================
        /// <summary>
        /// See whether all vehicles have been selected and spooled for loading.
        /// </summary>
        public bool IsReady() {
            return m_readyToContinue;
        }

        /// =====================================================================
        /// <summary>
        /// Defines whether the level flow is controlled by the host or not.
        /// </summary>
        public override bool IsTransitionControlledByHost() {
            // Returning true means clients never advance this state on their own; they only mirror
            // host stages in OnUpdate.
            return true;
        }

        /// =====================================================================
        /// <summary>
        /// Called by level flow when entering this state. Used to re-initialise
        /// all member variables necessary for this level flow state.
        /// </summary>
        public override void OnEnter(NetworkUtils.Reader activationParameters) {
            Engine.UI.OverlaySystem.Instance().Open(UI.OP_CarSelect.c_pageId, null);
            // Both flags are cleared on each entry so a repeated visit to this state redoes
            // validation and waits again for spawning.
            m_readyToContinue = false;
            m_allVehiclesAreSelected = false;
            // StateEntered is the stage the host needs every peer to acknowledge before it allows
            // selection.
            m_netSyncPoint.SetLocalStage((int)VehicleSelectSync.StateEntered);
            m_netSyncPoint.RefreshNetworkState();
            // Selection uses its own throttle mode, which OnLeave switches back to Playing.
            Engine.Graphics.QualityManager.Instance().SetThrottleMode(Engine.Graphics.QualityManager.EThrottleMode.VehicleSelection);
        }

        /// =====================================================================
        /// <summary>
        /// Called by level flow when leaving this state.
        /// </summary>
        public override void OnLeave() {
            Engine.UI.OverlaySystem.Instance().Close(UI.OP_CarSelect.c_pageId, null, false);
            Engine.UI.EngineUiModule.Instance().TriggerUIFadeOff();
            Engine.Graphics.QualityManager.Instance().SetThrottleMode(Engine.Graphics.QualityManager.EThrottleMode.Playing);

            // Each stats field is filled only when its source exists, so a missing lead entrant
            // vehicle, loading context or lobby leaves that field unset.
            OnlineServices.PritarelStats.StatsRequest stats = new OnlineServices.PritarelStats.StatsRequest();
            GameDesign.GDEntrantObject leadEntrant = EntrantSystem.Instance().GetLeadEntrant();
            if (leadEntrant != null && leadEntrant.Vehicle != null && leadEntrant.Vehicle.VehicleChoice != null) {
                stats.Vehicle = leadEntrant.Vehicle.VehicleChoice.VehicleName;
            }
            if (LevelLoadingContext.Instance() != null) {
                stats.GameType = LevelLoadingContext.Instance().GameMode.ToString();
                stats.EventType = LevelLoadingContext.Instance().LobbyType.ToString();
            }

            Player.FrontendLobbyGroup frontendLobby = Player.PersonaManager.Instance().FrontendLobby;
            if (frontendLobby != null) {
                // Uses the internal member count of the frontend lobby group as the group size.
                stats.SizeOfGroup = frontendLobby.InternalGroupMemberCount;
            }

            // The stats are only handed over as pending data here, not sent directly.
            OnlineServices.PritarelStats.SetPendingData(stats);
        }

        /// =====================================================================
        /// <summary>
        /// Called by level flow for each update to be handled by this new state
        /// </summary>
        public override void OnUpdate() {
            EntrantSystem entrantSystem = EntrantSystem.Instance();
            // The page is fetched every update, but only the host branch reads it.
            UI.OP_CarSelect carSelectPage = (UI.OP_CarSelect)(Engine.UI.OverlaySystem.Instance().GetPageById(UI.OP_CarSelect.c_pageId));
            // Refreshing first makes the peer and host stage checks below use the current network
            // values.
            m_netSyncPoint.RefreshNetworkState();

            if (IsHost) {

                if (m_netSyncPoint.GetLocalStage() == (int)VehicleSelectSync.StateEntered) {
                    // The host stays at StateEntered until every peer reports that stage, then
                    // opens selection.
                    if (m_netSyncPoint.AllPeersAcknowledge((int)VehicleSelectSync.StateEntered)) {
                        m_netSyncPoint.SetLocalStage((int)VehicleSelectSync.VehicleCanBeSelected);
                    }
                }

                else if (m_netSyncPoint.GetLocalStage() == (int)VehicleSelectSync.VehicleCanBeSelected) {
                    // Advances only once the car select page reports a selection.
                    if (carSelectPage.IsSelected()) {
                        m_netSyncPoint.SetLocalStage((int)VehicleSelectSync.VehicleWasSelected);
                    }
                }

                else if (m_netSyncPoint.GetLocalStage() == (int)VehicleSelectSync.VehicleWasSelected) {
                    if (m_netSyncPoint.AllPeersAcknowledge((int)VehicleSelectSync.VehicleWasSelected)) {
                        int numEntrants = entrantSystem.GetEntrantCount();

                        LevelLoadingContext levelContext = LevelLoadingContext.Instance();
                        // Validation and random picks run only on the first update after all peers
                        // acknowledge VehicleWasSelected; later updates skip straight to loading.
                        if (!m_allVehiclesAreSelected) {
                            for (int entrantIndex = 0; entrantIndex < numEntrants; ++entrantIndex) {
                                bool anythingWasSynced = false;

                                // Validate selection
                                GameDesign.GDEntrantObject entrant = entrantSystem.GetEntrant(entrantIndex);
                                Player.Persona persona = entrant.Persona;
                                Player.DAOLobby daoLobby = persona.GetDAO<Player.DAOLobby>();
                                Player.VehicleSelectionDescription vehicleSelection = daoLobby.VehicleSelection;

                                // Any non-zero RandomSpawn mutator value forces a fresh pick for
                                // every entrant, even one whose selection is already validated.
                                bool needsRandomSpawn = (LevelLoadingContext.Instance().GetMutator(Mutator.MutatorType.RandomSpawn) != 0.0f);
                                bool needsVehicleValidation = !vehicleSelection.HasValidatedIndex;

                                // Test to validate vehicle
                                if (persona.IsLocal && !persona.IsNPC && needsVehicleValidation) {
                                    // Only local human personas are re-validated here: the unsafe
                                    // index is requested again with ForgetValidated and then
                                    // checked against the team choice.
                                    vehicleSelection.Set(Player.VehicleSelectionDescription.VehicleSelectionState.Requested, vehicleSelection.UnsafeIndex, Player.VehicleSelectionDescription.ValidationMethod.ForgetValidated);
                                    vehicleSelection.Validate(daoLobby.TeamChoice, true);
                                    // If the index is still unvalidated after this, the random
                                    // pick below supplies a vehicle.
                                    needsVehicleValidation = !vehicleSelection.HasValidatedIndex;
                                    anythingWasSynced = true;
                                }

                                // Pick random vehicle
                                if (needsVehicleValidation || needsRandomSpawn) {
                                    // NPCs may skip vehicle selection only in a local lobby with
                                    // the battle archetype.
                                    bool allowNPCsToSkipVehicleSelection = persona.IsNPC 
                                        && levelContext.LobbyType == ELobbyType.Local 
                                        && levelContext.GameArchetype == EGameArchetype.Battle;

                                    vehicleSelection.PickValidVehicle(Player.VehicleSelectionDescription.VehicleSelectionState.Validated, daoLobby.TeamChoice, allowNPCsToSkipVehicleSelection);
                                    anythingWasSynced = true;
                                }

                                // The selection is signalled with force only when validation or a
                                // pick changed something for this persona.
                                if (anythingWasSynced) {
                                    persona.TriggerSignalSync(Engine.DataAccessSystem.DataAccessPropertyFlags.NetworkSignal_VehicleSelection, force: true);
                                }
                            }
                            m_allVehiclesAreSelected = true;
                        }

                        // Every update, each entrant's vehicle customisation is checked; any
                        // vehicle not yet loaded starts loading and holds the stage. For example,
                        // with four entrants and one vehicle still loading, the stage stays at
                        // VehicleWasSelected and the check repeats next update.
                        bool allVehiclesAreSelectedAndLoaded = true;
                        VehicleLoaderModule vehicleLoader = VehicleLoaderModule.Instance();
                        for (int entrantIndex = 0; entrantIndex < numEntrants; ++entrantIndex) {
                            // Prepare asset to load
                            GameDesign.GDEntrantObject entrant = entrantSystem.GetEntrant(entrantIndex);
                            Player.Persona persona = entrant.Persona;
                            Player.DAOPlayerCustomisation daoCustomisation = persona.GetDAO<Player.DAOPlayerCustomisation>();
                            Player.DAOPlayerUnlocks daoUnlocks = persona.GetDAO<Player.DAOPlayerUnlocks>();
                            Player.DAOLobby daoLobby = persona.GetDAO<Player.DAOLobby>();
                            Player.VehicleSelectionDescription vehicleSelection = daoLobby.VehicleSelection;

                            VehicleProperties vehicleProperties = VehicleLoaderModule.Instance().GetVehicleProperties(vehicleSelection.ValidatedIndex);
                            // The choice is built from the validated index plus the persona's
                            // customisation and unlocks, and the creation loop below rebuilds it
                            // the same way.
                            Gameplay.Progression.VehicleChoice choice = daoCustomisation.GetVehicleCustomisation(vehicleProperties, daoUnlocks);

                            // Is it loaded?
                            if (!vehicleLoader.IsLoaded(choice)) {
                                vehicleLoader.StartLoading(choice, null);
                                allVehiclesAreSelectedAndLoaded = false;
                            }
                        }

                        // Have all been spooled in and loaded?
                        if (allVehiclesAreSelectedAndLoaded) {
                            // Vehicles are created only after every choice reports loaded, and the
                            // stage change below makes this loop run once.
                            for (int entrantIndex = 0; entrantIndex < numEntrants; ++entrantIndex) {
                                GameDesign.GDEntrantObject entrant = entrantSystem.GetEntrant(entrantIndex);
                                Player.Persona persona = entrant.Persona;

                                Player.DAOPlayerCustomisation daoCustomisation = persona.GetDAO<Player.DAOPlayerCustomisation>();
                                Player.DAOPlayerUnlocks daoUnlocks = persona.GetDAO<Player.DAOPlayerUnlocks>();
                                Player.DAOLobby daoLobby = persona.GetDAO<Player.DAOLobby>();
                                Player.VehicleSelectionDescription vehicleSelection = daoLobby.VehicleSelection;

                                VehicleProperties vehicleProperties = VehicleLoaderModule.Instance().GetVehicleProperties(vehicleSelection.ValidatedIndex);
                                Gameplay.Progression.VehicleChoice choice = daoCustomisation.GetVehicleCustomisation(vehicleProperties, daoUnlocks);

                                VehicleSystem.Instance().CreateVehicleForEntrant(
                                    entrant,
                                    choice,
                                    GameDesign.GDObjectStatus.Active);
                            }
                            m_netSyncPoint.SetLocalStage((int)VehicleSelectSync.SpawningVehicles);
                        }
                    }
                }

                else if (m_netSyncPoint.GetLocalStage() == (int)VehicleSelectSync.SpawningVehicles) {
                    bool allClientsAreLoaded = false;
                    // With no active network, the client check is skipped; otherwise every peer
                    // except the host must report VehiclesCreated.
                    if (!IsNetworkActive || m_netSyncPoint.AllPeersButHostAcknowledge((int)VehicleSelectSync.VehiclesCreated)) {
                        allClientsAreLoaded = true;
                    }

                    // See whether all the vehicles are spawned
                    bool allVehiclesAreSpawned = true;
                    int numEntrants = entrantSystem.GetEntrantCount();
                    for (int entrantIndex = 0; entrantIndex < numEntrants; ++entrantIndex) {
                        GameDesign.GDEntrantObject entrant = entrantSystem.GetEntrant(entrantIndex);
                        // A null or invalid vehicle on any entrant stops the scan, so readiness
                        // needs every entrant to have a valid vehicle.
                        if (entrant.Vehicle == null || !entrant.Vehicle.IsValid) {
                            allVehiclesAreSpawned = false;
                            break;
                        }
                    }

                    // Have all clients ready?
                    if (allVehiclesAreSpawned && allClientsAreLoaded) {
                        // Ready is set before the page check, so IsReady returns true while the
                        // host still waits for the page to complete.
                        m_readyToContinue = true;

                        if (carSelectPage.IsComplete()) {
                            m_netSyncPoint.SetLocalStage((int)VehicleSelectSync.AllDone);
                            RequestStateChangeToGameIntro();
                        }
                    }
                }
            }
            else {

                // The host stages are tested in this order and only the first one that matches is
                // handled in this update.
                if (m_netSyncPoint.HostHasSet((int)VehicleSelectSync.VehicleCanBeSelected)) {
                    if (m_netSyncPoint.GetLocalStage() != (int)VehicleSelectSync.VehicleCanBeSelected) {
                        m_netSyncPoint.SetLocalStage((int)VehicleSelectSync.VehicleCanBeSelected);
                    }
                }
                else if (m_netSyncPoint.HostHasSet((int)VehicleSelectSync.VehicleWasSelected)) {
                    // This runs only on the first update that sees the host at VehicleWasSelected,
                    // because the local stage is set to match at the end.
                    if (m_netSyncPoint.GetLocalStage() != (int)VehicleSelectSync.VehicleWasSelected) {
                        int numEntrants = entrantSystem.GetEntrantCount();
                        for (int entrantIndex = 0; entrantIndex < numEntrants; ++entrantIndex) {
                            GameDesign.GDEntrantObject entrant = entrantSystem.GetEntrant(entrantIndex);
                            Player.Persona persona = entrant.Persona;
                            if (persona.IsLocal) {
                                Player.DAOLobby daoLobby = persona.GetDAO<Player.DAOLobby>();
                                Player.VehicleSelectionDescription vehicleSelection = daoLobby.VehicleSelection;

                                // Test to validate vehicle
                                if (!vehicleSelection.HasValidatedIndex) {
                                    // A local persona without a validated index re-requests its
                                    // unsafe index so the host can validate or replace it.
                                    vehicleSelection.Set(Player.VehicleSelectionDescription.VehicleSelectionState.Requested, vehicleSelection.UnsafeIndex, Player.VehicleSelectionDescription.ValidationMethod.ForgetValidated);
                                    persona.TriggerSignalSync(Engine.DataAccessSystem.DataAccessPropertyFlags.NetworkSignal_VehicleSelection, force: false);
                                }
                            }
                        }

                        m_netSyncPoint.SetLocalStage((int)VehicleSelectSync.VehicleWasSelected);
                    }
                }
                else if (m_netSyncPoint.HostHasSet((int)VehicleSelectSync.SpawningVehicles)) {
                    // See whether all the vehicles are spawned
                    bool allVehiclesAreSpawned = true;
                    int numEntrants = entrantSystem.GetEntrantCount();
                    for (int entrantIndex = 0; entrantIndex < numEntrants; ++entrantIndex) {
                        GameDesign.GDEntrantObject entrant = entrantSystem.GetEntrant(entrantIndex);
                        if (entrant.Vehicle == null || !entrant.Vehicle.IsValid) {
                            allVehiclesAreSpawned = false;
                            break;
                        }
                    }

                    if (allVehiclesAreSpawned) {
                        if (m_netSyncPoint.GetLocalStage() != (int)VehicleSelectSync.VehiclesCreated) {
                            // VehiclesCreated is the stage the host waits for from every non-host
                            // peer before it finishes.
                            m_netSyncPoint.SetLocalStage((int)VehicleSelectSync.VehiclesCreated);
                        }
                        // Clients become ready as soon as all entrant vehicles are valid, without
                        // waiting on the page.
                        m_readyToContinue = true;
                    }
                }
            }
        }

        /// =====================================================================
        /// <summary>
        /// Handle the switch to the intro state once the host has finished
        /// this state.
        /// </summary>
        private void RequestStateChangeToGameIntro() {
            // Skips the request if the intro state has already been requested, so repeated calls
            // on later updates do nothing.
            if (m_levelFlow.RequestedState != ELevelFlowState.Intro) {
                m_netSyncPoint.SetLocalStage((int)VehicleSelectSync.AllDone);
                LevelFlowStateCommonIntro introState = m_levelFlow.GetState(ELevelFlowState.Intro) as LevelFlowStateCommonIntro;
                NetworkUtils.Writer writer = m_levelFlow.StartStateChangeData();
                // The intro state writes its own activation parameters into the state change data
                // that goes with the request.
                introState.SerializeActivationParameters(writer);
                m_levelFlow.RequestStateChange(ELevelFlowState.Intro, writer);
            }
        }
    }
}
