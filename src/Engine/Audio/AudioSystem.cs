/*
 * Game module that owns the audio managers and drives them each frame. The constructor registers
 * the instance as a static singleton and creates every manager. Initialise looks up the
 * WwiseIntegration object and subscribes to GameAssetSystem.OnGameAssetsLoaded; that callback
 * fetches AudioProperties, initialises each manager and only then sets the initialised flag.
 * Update forwards to each manager's Update once that flag is set. Static helpers read the
 * singleton to report whether audio is initialised, ready, or in a front-end flow state.
 */
using GameDesign;
using UnityEngine;

namespace Engine.Audio
{
    public class AudioSystem : Engine.GameModule
    {
        public static int                                               s_defaultDebugColor = 13196206;

        /// <summary>
        /// Managers are public fields created in the constructor. Other audio code reaches them
        /// through Instance(), as BankManager's unload callback does.
        /// </summary>
        public CategoryManager                                          m_categoryManager = null;
        public FlowManager                                              m_flowManager = null;
		public LoopManager											    m_loopManager = null;
        public MusicManager                                             m_musicManager = null;
        public AudioObjectManager                                       m_audioObjectManager = null;
        public BankManager                                              m_bankManager = null;
        public SettingsManager                                          m_settingsManager = null;

        private GameObject                                              m_wwiseGlobal = null;
        private bool                                                    m_initialised = false;
        private bool                                                    m_showDebug = false;
        private AudioProperties                                         m_audioProperties = null;
        /// <summary>
        /// Set by the constructor and cleared by OnGameManagerDestroy; if more than one AudioSystem
        /// is constructed, the last one wins.
        /// </summary>
        static private AudioSystem                                      s_instance = null;


        public GameObject WWiseGlobal
        {
            get
            {
                return m_wwiseGlobal;
            }
        }

        public bool Initialised
        {
            get
            {
                return m_initialised;
            }
        }

        public bool ShowDebug
        {
            get
            {
                return m_showDebug;
            }
        }

        public AudioProperties AudioProperties
        {
            get
            {
                return m_audioProperties;
            }
        }

        /// <summary>
        /// Returns null before construction and after OnGameManagerDestroy.
        /// </summary>
        static public AudioSystem Instance()
        {
            return s_instance;
        }

		/// <summary>
		/// Returns false both when no instance exists and when game assets have not finished
		/// loading.
		/// </summary>
		static public bool IsInitialised()
		{
			if ( s_instance == null )
			{
				return false;
			}

			return s_instance.m_initialised;
		}

        /// <summary>
        /// Ready means three things: the system is initialised, FlowManager reports a state other
        /// than None, and BankManager is not busy. For example, while a newly required bank is
        /// still loading, isBusy is true, so this returns false.
        /// </summary>
        static public bool IsReady()
        {
            if(!IsInitialised())
            {
                return false;
            }

            return (s_instance.m_flowManager.GetCurrentState() != FlowType.None && !s_instance.m_bankManager.isBusy());
        }

        /// <summary>
        /// Returns false before initialisation instead of querying FlowManager. Afterwards it is
        /// true for exactly four flow states.
        /// </summary>
        static public bool IsFrontEnd()
        {
            if(!IsInitialised())
            {
                return false;
            }

            FlowType currentState = s_instance.m_flowManager.GetCurrentState();

            return   (
                        (currentState == FlowType.LoadingFrontEnd) || 
                        (currentState == FlowType.Boot) || 
                        (currentState == FlowType.FrontEnd) ||
                        (currentState == FlowType.PressStartScreen)
                     );
        }

        /// <summary>
        /// Managers are only constructed here. None is usable until OnGameAssetsLoaded calls its
        /// Initialise; for example, BankManager creates its bank list there.
        /// </summary>
        public AudioSystem()
        {
            s_instance = this;

            m_bankManager = new BankManager();
            m_categoryManager = new CategoryManager();
            m_flowManager = new FlowManager();
            m_loopManager = new LoopManager();
            m_musicManager = new MusicManager();
            m_audioObjectManager = new AudioObjectManager();
            m_settingsManager = new SettingsManager();
        }
        
        public override void OnGameManagerDestroy()
        {
            s_instance = null;
        }

        public override void Initialise()
        {
			// GameObject.Find returns null when no active object has this name, and in that case
			// WWiseGlobal stays null.
			m_wwiseGlobal = GameObject.Find( "WwiseIntegration" );

            // Manager setup waits for this event because the managers read AudioProperties, which
            // GameAssetSystem supplies only after assets load.
            GameAssetSystem.OnGameAssetsLoaded += OnGameAssetsLoaded;
        }

        void OnGameAssetsLoaded()
        {
            m_audioProperties = GameAssetSystem.GetAsset<AudioProperties>();
            
            m_audioObjectManager.Initialise();
            m_bankManager.Initialise();
            m_categoryManager.Initialise();
            m_flowManager.Initialise();
            m_musicManager.Initialise();
			m_settingsManager.Initialise();
            m_loopManager.Initialise();

			// Set last, so Update and IsInitialised see the system as ready only after every
			// manager has been initialised.
			m_initialised = true;
        }

        public override void ProcessPreloadedScenes(UnityEngine.SceneManagement.Scene[] preloadedScenes)
        {

        }

        public override void OnFinishedProcessingPreloadedScenes()
        {

        }

        public override void OnSceneLoaded(string scene)
        {

        }

        public override void OnSceneWillStartUnloading(string scene)
        {
            
        }

        public override void Update()
        {
            // Without this guard, BankManager.Update would iterate a bank list that its Initialise
            // has not created yet.
            if(!m_initialised)
            {
                return;
            }

            m_bankManager.Update();
            m_categoryManager.Update();
            m_flowManager.Update();
            m_loopManager.Update();
            m_musicManager.Update();
            m_audioObjectManager.Update();
            m_settingsManager.Update();
        }
    }
}
