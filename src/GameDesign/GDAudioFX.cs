/*
 * Plays and stops a sound event through a GDAudioComponent that is looked up lazily on first use.
 * LinkToAudioObject takes the owner object's component, a component on this GameObject, or a newly
 * added GDStandaloneAudioComponent, and caches the result for every later call. Start may
 * deactivate the GameObject when no component is present yet, and LinkToAudioObject reactivates it
 * if it has to add one. Before each play, isAllowedToPlay applies a front-end check, a random
 * probability roll and a skip counter that Awake seeds at random.
 */
namespace GameDesign
{
    using UnityEngine;
    using Engine.Audio;
    using Engine;

    /// <summary>
    /// FX coordination of sound using GDAudioComponent
    /// </summary>
    [DebugLogOptions(13196206, typeof(GDAudioFX), ShowLog = DebugEntryManager.ShowLogMode.On, ShowTimeStamp = false, ShowHierarchyIndicator = true, ShowPropertyLayout = true)]
    public class GDAudioFX : GDFX
    {
        /// <summary>
        /// Its Description is the key passed to the audio component for every play, stop and
        /// playing query.
        /// </summary>
        [SerializeField]
        protected SoundEvent m_soundEvent = new SoundEvent();

        /// <summary>
        /// When set, only a component on this GameObject or a newly added standalone one is used,
        /// and the owner object's audio component is ignored.
        /// </summary>
        [SerializeField]
        protected bool m_OwnAudioObject;

        /// <summary>
        /// Applied only when a GDStandaloneAudioComponent has to be added to this GameObject.
        /// </summary>
        [SerializeField]
        protected GDAudioComponent.EMode m_audioComponentModeIfStandalone;

        [SerializeField]
        protected bool m_onlyOnceAtATime;

        [SerializeField]
        protected bool m_enabledInFrontEnd;

        /// <summary>
        /// Number of play requests refused after each accepted one. For example, with m_skip = 2,
        /// an accepted play resets the counter to 2, so the next two requests are refused and one
        /// request in three plays.
        /// </summary>
        [SerializeField]
        protected int m_skip;

        [SerializeField]
        protected float m_dynamicReleaseDistance = 100.0f;

        /// <summary>
        /// Chance that a single play request passes. Values of 1 or more skip the roll entirely,
        /// and 0 refuses every request because the roll is never below 0.
        /// </summary>
        [SerializeField]
        protected float m_probability = 1.0f;

        /// <summary>
        /// Stops Start from deactivating this GameObject, and is also set on any standalone
        /// component that this FX adds.
        /// </summary>
        public bool NeverDisableGameobject;

        GDAudioComponent m_audioComponent;
        int m_skipCounter;
        bool m_hasAudioComponentOnThisObject;

        public bool OnlyOnceAtATime
        {
            get { return m_onlyOnceAtATime; }
            set { m_onlyOnceAtATime = value; }
        }

        /// <summary>
        /// Check to see if this is playing
        /// </summary>
        public override bool IsPlaying
        {
            // Each branch returns false until LinkToAudioObject has cached a component.
            get
            {
                if (SoundEvent.IsALoop)
                {
                    // Looping sounds can always be queried on the audio component.
                    return IsLoopPlaying;
                }
                else
                {
                    if (m_onlyOnceAtATime)
                    {
                        // One-shot sounds are only tracked as playing when a single instance at a
                        // time is enforced.
                        return IsEventPlaying;
                    }
                    else
                    {
                        return false; // can't tell in this case 
                    }
                }
            }
        }

        public bool IsLoopPlaying
        {
            get { return m_audioComponent == null ? false : m_audioComponent.IsLoopPlaying(m_soundEvent.Description); }
        }

        public bool IsEventPlaying
        {
            get { return m_audioComponent == null ? false : m_audioComponent.IsEventPlaying(m_soundEvent.Description); }
        }

        public SoundEvent SoundEvent
        {
            get { return m_soundEvent; }
        }

        /// <summary>
        /// Check whether this FX is a looping sound
        /// </summary>
        public override bool IsALoop
        {
            // The FX counts as a loop only when the sound event loops and the base class also
            // reports a loop.
            get { return m_soundEvent.IsALoop ? base.IsALoop : false; }
        }

        /// <summary>
        /// Never cull sound as they need to be known about until disabled
        /// </summary>
        public override bool IsCullable
        {
            get { return false; }
        }

        /// <summary>
        /// Cache required references and do initialisation. Base implementation is required.
        /// </summary>
        public override void Awake()
        {
            base.Awake();
            if (m_skip > 0)
            {
                // The integer overload of Random.Range excludes its maximum, so the counter starts
                // anywhere from 0 to m_skip inclusive. This staggers instances that wake at the
                // same time.
                m_skipCounter = UnityEngine.Random.Range(0, m_skip + 1);
            }
        }

        /// <summary>
        /// Start method. Base implementation required.
        /// </summary>
        public override void Start()
        {
            base.Start();

            //cache the interfaces to save list traversal later

            m_hasAudioComponentOnThisObject = GetComponent<GDAudioComponent>() != null;

            // With no owned audio object and no component on this object, the GameObject is hidden
            // until LinkToAudioObject needs it.
            if (!m_OwnAudioObject && !m_hasAudioComponentOnThisObject && !NeverDisableGameobject)
            {
                gameObject.SetActive(false);
            }
        }//end method:Start

        /// <summary>
        /// Resolves the audio component once and caches it, so later calls only test the cached
        /// field. Play, Stop and SetParameter all call it first.
        /// </summary>
        private bool LinkToAudioObject()
        {
            if (m_audioComponent == null)
            {
                // An owned audio object never falls back to the owner object's component.
                if (m_OwnAudioObject)
                {
                    m_audioComponent = GetComponent<GDAudioComponent>();

                    if (m_audioComponent == null)
                    {
                        // Start may have deactivated this object, so it is activated before the
                        // standalone component is added and initialised.
                        if (!gameObject.activeSelf)
                        {
                            gameObject.SetActive(true);
                        }

                        GDStandaloneAudioComponent soundArrangement = gameObject.AddComponent<GDStandaloneAudioComponent>();
                        m_audioComponent = soundArrangement;
                        m_audioComponent.Mode = m_audioComponentModeIfStandalone;
                        m_audioComponent.DynamicReleaseDistance = m_dynamicReleaseDistance;

                        soundArrangement.Initialise();
                        m_hasAudioComponentOnThisObject = true;

                        if (NeverDisableGameobject)
                        {
                            m_audioComponent.NeverDisableGameobject = true;
                        }
                    }
                }
                else
                {
                    // When the audio object is not owned, the owner object's component is
                    // preferred over anything on this GameObject.
                    if (m_ownerObject != null && m_ownerObject.AudioComponent != null)
                    {
                        m_audioComponent = m_ownerObject.AudioComponent;
                    }
                    else
                    {
                        m_audioComponent = GetComponent<GDAudioComponent>();

                        if (m_audioComponent == null)
                        {
                            // As in the owned branch, the object is reactivated before the
                            // component is added.
                            if (!gameObject.activeSelf)
                            {
                                gameObject.SetActive(true);
                            }

                            GDStandaloneAudioComponent soundArrangement = gameObject.AddComponent<GDStandaloneAudioComponent>();

                            m_audioComponent = soundArrangement;
                            m_audioComponent.Mode = m_audioComponentModeIfStandalone;
                            m_audioComponent.DynamicReleaseDistance = m_dynamicReleaseDistance;

                            soundArrangement.Initialise();
                            m_hasAudioComponentOnThisObject = true;

                            if (NeverDisableGameobject)
                            {
                                m_audioComponent.NeverDisableGameobject = true;
                            }
                        }
                    }
                }
            }//end if

            return m_audioComponent != null;
        }

        /// <summary>
        /// Start the sound being played
        /// </summary>
        public override void Play()
        {
            base.Play();

            // Linking happens before the play gate is consulted, so a component can be created
            // even when this request is then refused.
            if (LinkToAudioObject())
            {
                if (isAllowedToPlay())
                {
                    m_audioComponent.PlayEvent(m_soundEvent.Description, this);
                }
            }
        }

        /// <summary>
        /// Stop the sound event
        /// </summary>
        public override void Stop()
        {
            base.Stop();

            if (LinkToAudioObject())
            {
                m_audioComponent.StopEvent(m_soundEvent.Description);
            }
        }

        public void SetParameter(SoundParameterId parameterId, float value)
        {
            // Invalid ids return early, before any audio component is looked up or created.
            if (!parameterId.IsValid())
            {
                return;
            }

            if (LinkToAudioObject())
            {
                m_audioComponent.SetParameter(parameterId, value);
            }
        }

        public bool isAllowedToPlay()
        {
            // This rejection and the probability rejection below both leave the skip counter
            // untouched.
            if (!m_enabledInFrontEnd && AudioSystem.IsFrontEnd())
            {
                return false;
            }

            if (m_probability < 1.0f)
            {
                var rand = UnityEngine.Random.Range(0.0f, 1.0f);
                // Random.Range with floats includes both ends. For example, with m_probability =
                // 0.25, rolls from 0.25 upwards are refused.
                if (rand >= m_probability)
                {
                    return false;
                }
            }

            // Each refused request counts the counter down by one until it reaches zero.
            if (m_skipCounter > 0)
            {
                m_skipCounter--;
                return false;
            }

            // An accepted play reloads the full skip count.
            m_skipCounter = m_skip;
            return true;
        }
    }//end class:GDAudioFX
}//end namespace:GameDesign
