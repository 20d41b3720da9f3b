/*
 * Keeps a checksum of the vehicle setups used by current entrants, and compares it across lobby
 * members to remove players whose data disagrees with most of their peers. NotifyVehicleLoaded
 * requests a hash, and a later Update calls ComputeNewHash. That hashes the sorted vehicle names
 * on the main thread and, if this header differs from the one in the local DAOLobby, queues the
 * full setup hash on a thread-pool thread. Once the worker flags completion, Update publishes both
 * values, resends them, runs CompareHashes and checks for suspicious loaded modules. Nothing runs
 * until game assets have loaded.
 */
using UnityEngine;
using Engine;
using Gameplay;
using System.Threading;
using System;
using OnlineServices.Utility;
using System.Collections.Generic;
using Multiplayer;
using UI;

namespace Player
{
    // The main cheat detection part of our user data checker
    public class UnreasonableBehaviourSystem : Engine.GameModule
    {
        private bool m_initialised = false;
        public bool Initialised { get { return m_initialised; } }
        private SDBMHash m_hash = new SDBMHash();
        private SDBMHash m_headerHash = new SDBMHash();
        /// <summary>
        /// Distinct vehicle setups of current entrants, sorted by name. The main thread fills it
        /// and the worker thread reads it; Update rebuilds it only while no hash is processing.
        /// </summary>
        private List<VehicleSetup> m_listOfVehicles;

        //////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        // Construction.
        //////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        public UnreasonableBehaviourSystem()
        {
            // Construction sets the static instance, and OnGameManagerDestroy clears it. The
            // callback is created once, so every queued job reuses the same delegate.
            s_instance = this;
            Callback = new WaitCallback(ComputeNewHash_Thread);
        }

        private static UnreasonableBehaviourSystem s_instance = null;
        public static UnreasonableBehaviourSystem Instance()
        {
            return s_instance;
        }
        public static bool IsInitialised()
        {
            // True only after OnGameAssetsLoaded has run on the live instance.
            return s_instance != null && s_instance.m_initialised;
        }
        public static bool IsReady()
        {
            return UnreasonableBehaviourSystem.IsInitialised();
        }
        public override void OnGameManagerDestroy()
        {
            s_instance = null;
        }

        //////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        // System methods.
        //////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        public override void Initialise()
        {
            // Initialisation only subscribes; the vehicle list and initialised flag are set once
            // game assets finish loading.
            GameAssetSystem.OnGameAssetsLoaded += OnGameAssetsLoaded;
        }
        private void OnGameAssetsLoaded()
        {
            m_initialised = true;
            m_listOfVehicles = new List<VehicleSetup>();
        }
        public void NotifyVehicleLoaded()
        {
            // Only flags the request. The hash is computed on a later Update, so several loads
            // before then collapse into one computation.
            m_hashRequested = true;
        }



        public void ComputeNewHash()
        {
            var eSystem = EntrantSystem.Instance();
            var entrantCount = eSystem.GetEntrantCount();
            // Duplicate setups are skipped, so entrants sharing a vehicle add it once; entrants
            // without a vehicle or setup are ignored.
            m_listOfVehicles.Clear();
            for (int i = 0; i < entrantCount; ++i)
            {
                var entrant = eSystem.GetEntrant(i);
                var entrantVehicle = entrant != null ? entrant.Vehicle : null;
                var vehicleSetup = entrantVehicle != null ? entrantVehicle.VehicleSetup : null;
                if (vehicleSetup != null)
                {
                    if(!m_listOfVehicles.Contains(vehicleSetup))
                        m_listOfVehicles.Add(vehicleSetup);
                }
            }


            // Sorting by name makes both hashes independent of entrant order, so clients with the
            // same vehicles in any order get equal values.
            m_listOfVehicles.Sort( ( VehicleSetup lhs, VehicleSetup rhs ) =>
                                 {
                                     return lhs.name.CompareTo( rhs.name );
                                 }
                                 );


            m_headerHash.Reset();
            int headerListCount = m_listOfVehicles.Count;
            for(int i = 0; i < headerListCount; ++i)
            {
                VehicleSetup setup = m_listOfVehicles[i];
                m_headerHash.Append(setup.name);
            }


            var localLeadPersona = PersonaManager.Instance().LocalLeadPersona;
            var daoLobby = localLeadPersona.GetDAO<DAOLobby>();
            // The full hash is queued only when the header differs from the published one; with
            // the same vehicle set, nothing runs in the background.
            if (daoLobby.DataChecksumHeader != m_headerHash.Hash())
            {
                m_hashProcessing = true;
                m_hashCompleted = false;
                System.Threading.ThreadPool.QueueUserWorkItem(Callback);
            }


            // The request is cleared even when no hash was queued.
            m_hashRequested = false;
        }
        public void CompareHashes()
        {
            var lobbyGroup = PersonaManager.Instance().GameLobby;

            // Each human persona is compared with every other human whose header matches, counting
            // how many of those peers have a different full checksum.
            var personaCount = lobbyGroup.MemberCount;
            for (int iPersona = 0; iPersona < personaCount; ++iPersona)
            {
                var persona = lobbyGroup.GetMemberByArrayIndex(iPersona);
                if (persona.IsNPC)
                    continue;

                var samePlayersAsUs = 0;
                var differentHashes = 0;


                var daoLobby = persona.GetDAO<DAOLobby>();
                for (int iOtherPersona = 0; iOtherPersona < personaCount; ++iOtherPersona)
                {
                    var otherPersona = lobbyGroup.GetMemberByArrayIndex(iOtherPersona);
                    if (persona == otherPersona || otherPersona.IsNPC)
                        continue;

                    var otherDaoLobby = otherPersona.GetDAO<DAOLobby>();
                    if (daoLobby.DataChecksumHeader == otherDaoLobby.DataChecksumHeader)
                    {
                        ++samePlayersAsUs;
                        if (daoLobby.DataChecksum != otherDaoLobby.DataChecksum)
                        {
                            ++differentHashes;
                        }
                    }
                }
                // A persona is judged only with more than two matching peers, and is eliminated
                // when more than half of them disagree. Example: with 5 matching peers, 5/2 is 2
                // in integer division, so 3 or more differing checksums eliminate it.
                if (samePlayersAsUs > 2)
                {
                    if (differentHashes > samePlayersAsUs / 2) //we should now do something with this data...
                    {
                        EliminatePersona(persona);
                    }
                }
            }
        }
        public void CheckNotTooSlowBehaviour()
        {
            bool shouldEliminate = false;

            // Any flagged module leads to eliminating the local lead persona.
            if (Steam.SteamModule.SuspiciousModulesLoaded)
            {
                //Barring  any funny business, this module should never be loaded.
                shouldEliminate = true;
            }

            if (shouldEliminate)
            {
                EliminatePersona(PersonaManager.Instance().LocalLeadPersona);
            }
        }
        public void EliminatePersona(Persona persona )
        {
            if (persona == null)
                return;
            
            //if we're targeting ourselves, pop up the error.
            if( persona.IsLocal)
            {
                 // A local target gets an auto-quit with the player-data-check reason.
                 UiServer.Instance().TriggerNetworkAutoQuitGame(UiServer.AutoQuitReason.ePlayerDataCheckFail);
            }
            else //we're targeting a remote player, give them the boot.
            {
                // A remote persona is removed from the game lobby only when networking is inactive
                // or this client is running the server.
                var networkActive = UnityEngine.Networking.NetworkManager.singleton.isNetworkActive;
                if( !networkActive || UnityEngine.Networking.NetworkServer.active )
                {
                    var lobbyGroup = PersonaManager.Instance().GameLobby;
                    if( lobbyGroup != null )
                    {
                        lobbyGroup.RemoveLobbyMember( persona );
                    }
                }
            }
        }

        public override void Update()
        {
            // Check we're ready.
            if (!m_initialised)
                return;
            
            //okay, let's do something with the hash, see if any of it is dodgy.

            if (m_hashProcessing)
            {
                // Waits for the worker. The header is published only if it still differs; the new
                // values are then marked dirty and resent, followed by the comparison and the
                // module check.
                if (m_hashCompleted)
                {
                    m_hashProcessing = false;
                    var localLeadPersona = PersonaManager.Instance().LocalLeadPersona;
                    var daoLobby = localLeadPersona.GetDAO<DAOLobby>();
                    if (daoLobby.DataChecksumHeader != m_headerHash.Hash())
                    {
                        daoLobby.DataChecksumHeader = m_headerHash.Hash();
                        daoLobby.DataChecksum = m_hash.Hash();
                        daoLobby.MarkAsDesync(Engine.DataAccessSystem.DataAccessPropertyFlags.All);
                        localLeadPersona.TriggerSignalSync(Engine.DataAccessSystem.DataAccessPropertyFlags.NetworkSignal_DataChecksum, false); //resend our data packet, because it's different and actually matters.

                        CompareHashes();
                        CheckNotTooSlowBehaviour();

                    }
                }
            }
            else if (m_hashRequested)
            {
                // A new request is handled only after any running hash has finished.
                ComputeNewHash();
            }
        }



        #region MultithreadedHashingJive
        /// <summary>
        /// Flags shared by Update and the worker thread: NotifyVehicleLoaded sets requested, while
        /// processing and completed bracket one background hash.
        /// </summary>
        private bool m_hashProcessing = false;
        private bool m_hashRequested = false;
        private bool m_hashCompleted = false;
        public readonly WaitCallback Callback; //really really wish there was non copy modifiers on fields.

        public void ComputeNewHash_Thread(object threadContext)
        {
            // If an exception is thrown, it is swallowed and m_hash may hold only part of the
            // setups; the completion flag is still set afterwards.
            try
            {
                // Perf Scope
                {
                    // Runs on a thread-pool thread, folding every setup into the full checksum in
                    // name order.
                    int numVehicles = m_listOfVehicles.Count;

                    m_hash.Reset();
                    for (int iVehicle = 0; iVehicle < numVehicles; ++iVehicle)
                    {
                        VehicleSetup setup = m_listOfVehicles[iVehicle];
                        setup.AppendToChecksum(m_hash);
                    }

                }
            }
            catch (Exception)
            {
                //squish.
            }

            //always set hash computation to complete, or else we'll reset and try to check again infinitely.
            m_hashCompleted = true;
        }
        #endregion
    }
}
