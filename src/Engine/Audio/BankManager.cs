/*
 * Tracks sound banks in a list of BankDescription records, and loads or unloads them through
 * AkSoundEngine so the loaded set follows the required set. Callers only change flags.
 * RequestDynamicBankLoading makes the next Update rebuild the required set from the bank
 * categories for the current game state. RequestLoadBankExternal and RequestUnloadBankExternal
 * adjust a per-bank managed counter that keeps a bank required across those rebuilds. Each Update
 * issues the pending unloads, or, only if no bank is busy and nothing was unloaded, the pending
 * loads; it then recomputes the busy flag that AudioSystem.IsReady reads. Asynchronous results
 * arrive in the static callbacks, which receive the BankDescription as their cookie.
 */
using System;
using System.Collections.Generic;

namespace Engine.Audio
{
    /// <summary>
    /// Per-bank state: m_required is what the game wants and m_loaded is what the sound engine has
    /// reported. ProcessQueue acts wherever these two differ and the bank is not busy.
    /// </summary>
    public class BankDescription
    {
        public BankId                                       m_bank;
        public uint                                         m_bankId;
        public bool                                         m_required;
        public bool                                         m_loaded;
        /// <summary>
        /// Seconds left before an in-flight operation stops blocking the bank. Setting Busy to true
        /// starts it at 5, and UpdateTimeout counts it down. So a bank whose callback never arrives
        /// becomes eligible again after about 5 seconds of unscaled time, roughly 300 frames at 60
        /// fps.
        /// </summary>
        float                                               m_busyTimer;
        /// <summary>
        /// Number of outstanding external load requests. While it is above 0, InvalidateBanks
        /// leaves the bank required.
        /// </summary>
        public int                                          m_managedCounter;

        /// <summary>
        /// Returns false for a null or empty name, which makes LoadBank and UnloadBank do nothing.
        /// Otherwise it fills m_bankId from the name only if it is still 0, so an id that is
        /// already set is kept.
        /// </summary>
        public bool EnsureValidity()
        {
            if ( !string.IsNullOrEmpty( m_bank ) )
            {
                uint bankId = AkSoundEngine.GetIDFromString( m_bank );
                
                if ( m_bankId == 0 )
                {
                    m_bankId = bankId;
                }

                return true;
            }

            return false;
        }

        public bool Busy
        {
            get
            {
                return m_busyTimer > 0.0f;
            }

            set
            {
                m_busyTimer = value ? 5.0f : 0.0f;
            }
        }

        public void UpdateTimeout( float timeStep )
        {
            // Clamped at 0, so a long frame cannot push the timer negative.
            m_busyTimer = UnityEngine.Mathf.Max( m_busyTimer - timeStep, 0.0f) ;
        }
    }

	[DebugLogOptions( 13196206, typeof(BankManager), ShowLog =DebugEntryManager.ShowLogMode.On, ShowTimeStamp = false, ShowHierarchyIndicator = false, ShowPropertyLayout = false)]
    public class BankManager
    {
        /// <summary>
        /// Set by RequestDynamicBankLoading and consumed by the next Update.
        /// </summary>
        bool                                                        m_requestBankLoading;
        bool                                                        m_busy;
        /// <summary>
        /// Created in Initialise. AudioSystem does not call Update before initialisation, so the
        /// list exists whenever it is iterated.
        /// </summary>
        List< BankDescription >                                     m_banks;
        BankCategoryPropertiesArray                                 m_bankCategoryPropertiesArray; 

        public BankManager()
        {
            m_requestBankLoading = false;
            m_busy = false;
        }

        public void Initialise()
        {
            m_bankCategoryPropertiesArray = GameAssetSystem.GetAsset<AudioProperties>().BankCategoryProperties;

            m_banks = new List<BankDescription>();
        }

        public void RequestDynamicBankLoading()
        {
            m_requestBankLoading = true;
        }

        public void Update()
        {
			// Capture any changes to the request
			if ( m_requestBankLoading == true )
			{
				// The request is consumed here, so several requests made between two updates
				// collapse into a single rebuild.
				LoadBanks();
				m_requestBankLoading = false;
            }

            // ProcessQueue runs before TestBusiness, so the busy flag already reflects the
            // operations issued in this same frame.
            ProcessQueue();
            TestBusiness();
        }

        public bool isBusy()
        {
            return m_busy;
        }

        /// <summary>
        /// The manager stays busy from a pending request until every bank has settled, and that is
        /// what AudioSystem.IsReady waits for.
        /// </summary>
        void TestBusiness()
        {
            // initial value
            m_busy = m_requestBankLoading;

            // calculate additions to the ISBUSY count
            for (int index = m_banks.Count, iter = 0; iter < index; ++iter)
            {
                var bank = m_banks[iter];

                // flag the system busy
                m_busy |= ( bank.Busy == true ) // bank operations still processing (load or unload)
                    || (bank.m_required != bank.m_loaded); // we still need to load or unload the bank, but haven't got to it yet
            }

            // optimise the bank array, now that we know that it's very safe to do so.
            if (m_busy == false)
            {
                CleanseBankArray();
            }
        }

        /// <summary>
        /// Unloads run before loads. Loads are skipped for the whole frame if any bank is busy or
        /// any unload was issued. For example, when one bank must be unloaded and another loaded,
        /// the unload goes out first; the load waits until the unload callback clears Busy.
        /// </summary>
        void ProcessQueue()
        {
            bool doChange = true;
            // Unscaled time keeps the timeout running even when Time.timeScale is 0.
            float timeStep = UnityEngine.Time.unscaledDeltaTime;

            // attempt unloads first
            for (int index = m_banks.Count, iter = 0; iter < index; ++iter)
            {
                var bank = m_banks[iter];

                if (bank.Busy == false)
                {
                    if ((bank.m_required == false) && (bank.m_loaded == true))
                    {
                        UnloadBank(bank);
                        doChange = false;
                    }
                }
                else
                {
                    // Only busy banks have their timer advanced, and this is what eventually
                    // releases a bank whose callback never came.
                    bank.UpdateTimeout(timeStep);
                    doChange = false;
                }
            }

            // then attempt loads
            if (doChange == true)
            {
                for (int index = m_banks.Count, iter = 0; iter < index; ++iter)
                {
                    var bank = m_banks[iter];

                    // should we load ?
                    if ((bank.Busy == false) && (bank.m_required == true) && (bank.m_loaded == false))
                    {
                        LoadBank(bank);
                    }
                }
            }
        }

        /// <summary>
        /// Core and Music are requested in every state, and the front-end and level sets are added
        /// by game state. GameStateUnloadingLevel matches both lists, so during an unload the union
        /// of both stays required. Requesting a category twice does no harm, because
        /// RequestLoadBankInternal reuses the existing description.
        /// </summary>
        void LoadBanks()
        {
            // Required is cleared first, so any bank that is not re-requested below and not held
            // by an external request gets unloaded by ProcessQueue. For example, a Hud bank is
            // dropped once the state becomes GameStateFrontend.
            InvalidateBanks();

            RequestLoadBankCategory(CategoryType.Core);
            RequestLoadBankCategory(CategoryType.Music);

            GameState gameState = GameStateManager.Instance().GetCurrentGameState();

			// Load bank categories depending on game state
			if ( ( gameState is GameStateLoadingFrontend ) || ( gameState is GameStateFrontend ) || ( gameState is GameStateUnloadingLevel ) )
			{
                RequestLoadBankCategory(CategoryType.FrontEnd);
                RequestLoadBankCategory(CategoryType.Powerups);
                RequestLoadBankCategory(CategoryType.Vehicle);
                RequestLoadBankCategory(CategoryType.Vocalisation);
                RequestLoadBankCategory(CategoryType.World);
                RequestLoadBankCategory(CategoryType.Physics);

            }

            if ( ( gameState is GameStateLoadingLevel ) || ( gameState is GameStateLevel ) || (gameState is GameStateUnloadingLevel ) )
			{
                RequestLoadBankCategory(CategoryType.Hud);
                RequestLoadBankCategory(CategoryType.Powerups);
                RequestLoadBankCategory(CategoryType.Vehicle);
                RequestLoadBankCategory(CategoryType.Vocalisation);
				RequestLoadBankCategory( CategoryType.World ); 
                RequestLoadBankCategory(CategoryType.Physics);
            }
        }

        void InvalidateBanks()
        {
            // Used by RequestLoadBankCategory, this function sets all banks as not-required...
            // ...systems will mark banks as they choose.. banks that never get marked will
            //    die eventually in the cycle

            for (int index = m_banks.Count, iter = 0; iter < index; ++iter)
            {
                var bank = m_banks[iter];

                if (bank.m_managedCounter == 0)
                {
                    bank.m_required = false;
                }
            }
        }

        void CleanseBankArray()
        {
            // Called in cases where there are banks we no longer need...
            // ...this is THE ONLY SAFE POINT to shorten the m_banks array
        }

        /// <summary>
        /// Does nothing unless the bank has a name, is no longer required, and is currently loaded.
        /// </summary>
        void UnloadBank( BankDescription bankDescription )
        {
            if (bankDescription.EnsureValidity() == false)
            {
                return;
            }

            if ( bankDescription.m_required == true )
                return;

            if ( bankDescription.m_loaded == false )
                return;

            // this will block out any other operations to this bank until we 'know' whats going on with the bank
            bankDescription.Busy = true;

            AKRESULT result = AkSoundEngine.UnloadBank( bankDescription.m_bank, System.IntPtr.Zero, GlobalBankUnloadedCallback, bankDescription );
            // On an immediate failure the bank is marked unloaded and its busy timer is cleared
            // here.
            if ( result != AKRESULT.AK_Success )
            {
                bankDescription.m_loaded = false;
                bankDescription.Busy = false;
            }
        }

        /// <summary>
        /// Does nothing unless the bank has a name, is required, and is not yet loaded.
        /// </summary>
        void LoadBank(BankDescription bankDescription)
        {
            if (bankDescription.EnsureValidity() == false)
            {
                return;
            }

            if ( bankDescription.m_required == false )
                return;

            if ( bankDescription.m_loaded == true )
                return;

            // this will block out any other operations to this bank until we 'know' whats going on with the bank
            bankDescription.Busy = true;

            // The engine writes the bank id into m_bankId through the out parameter, and the
            // description is passed as the cookie that GlobalBankLoadedCallback receives.
            AKRESULT result = AkSoundEngine.LoadBank( bankDescription.m_bank, GlobalBankLoadedCallback, bankDescription, -1, out bankDescription.m_bankId );
            if ( result != AKRESULT.AK_Success )
            {
                // A failed request also drops m_required, so ProcessQueue will not retry the bank
                // until a later request marks it required again.
                bankDescription.m_loaded = false;
                bankDescription.m_required = false;
                bankDescription.Busy = false;
            }
        }

        /// <summary>
        /// Linear search by engine id; returns the first match, or null.
        /// </summary>
        BankDescription FindBankDescription(uint bankId)
        {
            for (int index = m_banks.Count, iter = 0; iter < index; ++iter)
            {
                if (m_banks[iter].m_bankId == bankId)
                {
                    return m_banks[iter];
                }
            }

            return null;
        }

        /// <summary>
        /// Every bank listed for the category is requested as unmanaged. Its counter is untouched,
        /// so the next InvalidateBanks can drop it again.
        /// </summary>
        void RequestLoadBankCategory( CategoryType category )
        {
            BankCategoryProperties properties = m_bankCategoryPropertiesArray[(int)category];

            for ( int iter = 0; iter < properties.Banks.Length; ++iter )
            {
                RequestLoadBankInternal(properties.Banks[iter], false);
			}
		}


        /// <summary>
        /// Only decrements the managed counter, never below 0. The bank stays required until the
        /// next InvalidateBanks, which runs only when a dynamic bank loading request is processed.
        /// </summary>
        public void RequestUnloadBankExternal( BankId bank, CategoryType category )
        {
            uint bankid = AkSoundEngine.GetIDFromString( bank );

            var bankDescription = FindBankDescription(bankid);

            if (bankDescription != null)
            {
                if (bankDescription.m_managedCounter > 0)
                {
                    bankDescription.m_managedCounter--;
                }
            }
        }

        /// <summary>
        /// Marks the bank required and counts one managed reference. The bank becomes releasable
        /// only after as many RequestUnloadBankExternal calls as load calls.
        /// </summary>
        public BankDescription RequestLoadBankExternal( BankId bank, CategoryType category )
        {
            return RequestLoadBankInternal(bank, true);
        }

        /// <summary>
        /// Returns null for a null or empty name. A bank is identified by the engine id of its
        /// name, so a second request for the same name reuses the existing description instead of
        /// adding an entry.
        /// </summary>
        private BankDescription RequestLoadBankInternal( BankId bank, bool managed )
        {
            if ( string.IsNullOrEmpty( bank ) )
            {
                return null;
            }

			uint bankid = AkSoundEngine.GetIDFromString( bank );

            var bankDescription = FindBankDescription(bankid);

            if (bankDescription == null)
            {
                bankDescription = new BankDescription();
                bankDescription.m_bank = bank;
                bankDescription.m_loaded = false;
                bankDescription.m_bankId = bankid;
                // New entries start idle and unloaded, and ProcessQueue picks them up.
                bankDescription.Busy = false;

                m_banks.Add(bankDescription);
            }

            if (managed == true)
            {
                bankDescription.m_managedCounter++;
            }

            // Set on every request, including for an existing entry. This revives a bank whose
            // earlier load failed.
            bankDescription.m_required = true;

            return bankDescription;
		}

		/*
		 * Response functions
		 */
        // This is a single established funnel for all callbacks to take, so we can
        // correctly set business flags, and revive failed banks.

		public static void GlobalBankLoadedCallback( uint in_bankID, System.IntPtr in_pInMemoryBankPtr, AKRESULT in_eLoadResult, uint in_memPoolId, System.Object in_Cookie )
		{
            // The cookie is the BankDescription that LoadBank passed in.
            BankDescription bankDescription = (BankDescription)in_Cookie;

            // Both success and an already-loaded result count as loaded. Any other result drops
            // m_required, so ProcessQueue will not retry the failed bank.
            if ( in_eLoadResult == AKRESULT.AK_Success )
			{
                bankDescription.m_loaded = true;
            }
            else if ( in_eLoadResult == AKRESULT.AK_BankAlreadyLoaded )
			{
                bankDescription.m_loaded = true;
            }
			else
			{
                bankDescription.m_required = false;
			}

            // no matter what, we need to clear the busy flag.
            bankDescription.Busy = false;
        }

        public static void GlobalBankUnloadedCallback(uint in_bankID, System.IntPtr in_pInMemoryBankPtr, AKRESULT in_eLoadResult, uint in_memPoolId, System.Object in_Cookie)
        {
            // Marks the bank unloaded and idle whatever the result code is.
            BankDescription bankDescription = (BankDescription)in_Cookie;

            var internalBank = AudioSystem.Instance().m_bankManager.FindBankDescription(bankDescription.m_bankId);

            bankDescription.m_loaded = false;
            bankDescription.Busy = false;
        }

 
        /// <summary>
        /// True only when the first entry with this name's id is loaded, still required and not
        /// busy. A name that was never requested returns false.
        /// </summary>
        public bool IsBankLoaded(string bankName)
        {
            uint bankNameId = AkSoundEngine.GetIDFromString(bankName);

            foreach(var bank in m_banks)
            {
                if (bank.m_bankId == bankNameId )
                {
                    return (bank.m_loaded == true) && (bank.m_required == true) && (bank.Busy == false);
                }
            }

            return false;
        }

        public void SetLanguage(string language)
		{
			// Only sets the engine language; no bank is reloaded here.
			AkSoundEngine.SetCurrentLanguage( language );
		}
    }
}
