/*
 * Serializable data classes that hold the audio configuration, with AudioProperties as the root
 * asset that groups them; none of these types does more than store fields and return them.
 * Settings per category, per music type and per flow are kept in EnumeratedProperties subclasses
 * keyed by an enum. AudioSystem fetches the AudioProperties asset from GameAssetSystem once game
 * assets have loaded. BankManager and CategoryManager each fetch it again in their own Initialise
 * to read BankCategoryProperties, and they index that table with the category cast to int. The
 * getters for class-typed tables such as BankCategoryPropertiesArray return the stored instance,
 * so every reader sees the same object.
 */
using UnityEngine;
using Engine.GVDB;
using GameDesign;
using Player;
using System;

namespace Engine.Audio
{
    /// <summary>
    /// Settings for one CategoryType. It lists the banks that BankManager.RequestLoadBankCategory
    /// marks as required for that category, and names the parameter that CategoryManager.SetVolume
    /// drives with the category volume.
    /// </summary>
    [System.Serializable]
    public class BankCategoryProperties	
    {
        /// <summary>
        /// Name of the sound engine parameter that receives the category volume.
        /// CategoryManager.SetVolume makes no engine call when this is null or empty.
        /// </summary>
        [SerializeField] SoundParameterId                   m_parameterId;
        /// <summary>
        /// Starts with size 0, so a category with no configured banks requests nothing when
        /// BankManager loops over Banks.Length.
        /// </summary>
        [SerializeField] BankIdArray                        m_banks = new BankIdArray(0);

        public BankIdArray                                  Banks                        { get { return m_banks; } }
        public SoundParameterId                             ParameterId                  { get { return m_parameterId; } }
    }

    /// <summary>
    /// Holds one BankCategoryProperties per CategoryType. BankManager and CategoryManager read it
    /// as m_bankCategoryPropertiesArray[(int)category].
    /// </summary>
    [System.Serializable]
    public class BankCategoryPropertiesArray : EnumeratedProperties<CategoryType, BankCategoryProperties>
    {

    }


    [System.Serializable]
    public class SoundSwitchIdArray : ExtendedArray<SoundSwitchId>
    {
        /// <summary>
        /// The size is passed straight to ExtendedArray; the fields in this file build it with size
        /// 0, so it starts empty.
        /// </summary>
        public SoundSwitchIdArray(int size) : base(size)
        {
        }
    }


    [System.Serializable]
    public class SoundEventIdArray : ExtendedArray<SoundEventId>
    {
        /// <summary>
        /// Same pattern as SoundSwitchIdArray; AudioProperties uses it for the team and solo finish
        /// events.
        /// </summary>
        public SoundEventIdArray(int size) : base(size)
        {
        }
    }


    /// <summary>
    /// Settings for one MusicType: an event description, a switch group, and the switch ids
    /// configured for that group.
    /// </summary>
    [System.Serializable]
    public class MusicProperties
    {
        [SerializeField] SoundEventDescription      m_soundEventDescription = new SoundEventDescription();
        [SerializeField] SoundSwitchGroupId         m_soundSwitchGroup = new SoundSwitchGroupId();
        [SerializeField] SoundSwitchIdArray         m_soundSwitchIds = new SoundSwitchIdArray(0);
        

        public SoundEventDescription SoundEventDescription
        {
            get
            {
                return m_soundEventDescription;
            }
        }

        public SoundSwitchGroupId SoundSwitchGroupId
        {
            get
            {
                return m_soundSwitchGroup;
            }
        }

        public SoundSwitchIdArray SoundSwitchIds
        {
            get
            {
                return m_soundSwitchIds;
            }
        }
    }


    /// <summary>
    /// Holds one MusicProperties per MusicType.
    /// </summary>
    [System.Serializable]
    public class MusicPropertiesArray : EnumeratedProperties<MusicType, MusicProperties>
    {
    }

    /// <summary>
    /// Listener tuning values plus a mixing event. When they are not overwritten by serialized
    /// data, the field initialisers give a scale factor of 1, a forward offset of -1 and a
    /// ground-to-camera factor of 0.
    /// </summary>
    [System.Serializable]
	[DebugLogOptions( 13196206, typeof(ListenerProperties), ShowLog = DebugEntryManager.ShowLogMode.ForceOff, ShowTimeStamp = false, ShowHierarchyIndicator = false, ShowPropertyLayout = true )]
    public class ListenerProperties
	{
		/// <summary>
		/// Has no initialiser, so it defaults to 0.
		/// </summary>
		[SerializeField] float							m_groundToCameraFactor;
		[SerializeField] float							m_scaleFactor = 1.0f;
		[SerializeField] float							m_forwardOffset = -1.0f;
		[SerializeField] SoundEventDescription			m_mixingEvent = new SoundEventDescription();


		public float ScaleFactor
		{
			get
			{
				return m_scaleFactor;
			}
		}

		public float GroundToCameraFactor
		{
			get
			{
				return m_groundToCameraFactor;
			}
		}

		public float ForwardOffset
		{
			get
			{
				return m_forwardOffset;
			}
		}

		public SoundEventDescription MixingEvent
		{
			get
			{
				return m_mixingEvent;
			}
		}
    }



    /// <summary>
    /// Settings for one FlowType: a priority stack level and the event description for that flow.
    /// </summary>
    [System.Serializable]
    public class FlowProperties
    {
        /// <summary>
        /// Has no initialiser, so it defaults to 0.
        /// </summary>
        [SerializeField] int                            m_priorityStackLevel;
        [SerializeField] SoundEventDescription          m_soundEventDescription = new SoundEventDescription();
        

        public SoundEventDescription SoundEventDescription
        {
            get
            {
                return m_soundEventDescription;
            }
        }

        public int PriorityStackLevel
        {
            get
            {
                return m_priorityStackLevel;
            }
        }
    }


    /// <summary>
    /// Holds one FlowProperties per FlowType.
    /// </summary>
    [System.Serializable]
    public class FlowPropertiesArray : EnumeratedProperties<FlowType, FlowProperties>
    {

    }

    /// <summary>
    /// Root audio configuration asset, derived from GVDBAsset and tagged as a Config game asset
    /// with LoadAtStartup set. AudioSystem, BankManager and CategoryManager all retrieve it with
    /// GameAssetSystem.GetAsset&lt;AudioProperties&gt;().
    /// </summary>
    [GameAsset(GameAssetType.Config, FriendlyName="Audio", LoadAtStartup=true)]
    [DebugLogOptions(13196206, typeof(AudioProperties), ShowLog = DebugEntryManager.ShowLogMode.ForceOff, ShowTimeStamp=false, ShowHierarchyIndicator=true, ShowPropertyLayout=true)]
	public class AudioProperties : GVDBAsset
	{
        [SerializeField] SoundEventId                                                           m_FEMainStateEvent;
        [SerializeField] SoundEventId                                                           m_FERockinStateEvent;
        [SerializeField] SoundEventId                                                           m_FEChilledStateEvent;

        /// <summary>
        /// These five pause and transition descriptions have no field initialiser, unlike the emote
        /// and radio descriptions further down.
        /// </summary>
        [SerializeField] SoundEventDescription                                                  m_pauseEventDescription;
        [SerializeField] SoundEventDescription                                                  m_pauseOnlineEventDescription;
        [SerializeField] SoundEventDescription                                                  m_pauseByNotificationEventDescription;
        [SerializeField] SoundEventDescription                                                  m_toRaceEventDescription;
        [SerializeField] SoundEventDescription                                                  m_restartEventDescription;

        /// <summary>
        /// Per-category and per-type tables. Of these, only the bank category table is read by the
        /// managers in this code.
        /// </summary>
        [SerializeField]  ObjectCategoryPropertiesArray                                         m_objectCategoryProperties = new ObjectCategoryPropertiesArray();
        [SerializeField] BankCategoryPropertiesArray                                            m_bankCategoryProperties = new BankCategoryPropertiesArray();
        [SerializeField] MusicPropertiesArray                                                   m_musicProperties = new MusicPropertiesArray();
        [SerializeField] FlowPropertiesArray                                                    m_flowProperties = new FlowPropertiesArray();
        [SerializeField] EmoteTestArray                                                         m_emoteTestSequence = new EmoteTestArray();
        [SerializeField] SoundEventDescription                                                  m_emoteInterruptionDescription = new SoundEventDescription();
		[SerializeField] SoundEventDescription                                                  m_radioBackgroundDescription = new SoundEventDescription();
        [SerializeField] SoundEventDescription                                                  m_rejectedEmoteDescription = new SoundEventDescription();
        [SerializeField] SoundEventId                                                           m_emoteStopId = new SoundEventId();
        /// <summary>
        /// The team and solo finish events are arrays that start empty, while the neutral finish is
        /// a single SoundEventId.
        /// </summary>
        [SerializeField] SoundEventIdArray                                                      m_finishedTeamDescription = new SoundEventIdArray(0);
        [SerializeField] SoundEventIdArray                                                      m_finishedSoloDescription = new SoundEventIdArray(0);
        [SerializeField] SoundEventId                                                           m_finishedNeutralDescription = new SoundEventId();

        /// <summary>
        /// Maps each ActiveObjectNotification value to its own GDActionArray of game design
        /// actions. The next two nested types do the same for player flow and level flow
        /// notifications.
        /// </summary>
        [System.Serializable]
        public class ActiveObjectNotificationEnumeratedGDActionArray : EnumeratedProperties<GameDesign.ActiveObjectNotification, GameDesign.GDActionArray>
        {
        }
        [SerializeField] ActiveObjectNotificationEnumeratedGDActionArray                        m_onActiveObjecNotification = new ActiveObjectNotificationEnumeratedGDActionArray();

        [System.Serializable]
        public class PlayerFlowNotificationEnumeratedGDActionArray : EnumeratedProperties<GameDesign.PlayerFlowNotification, GameDesign.GDActionArray>
        {
        }
        [SerializeField] PlayerFlowNotificationEnumeratedGDActionArray                          m_onPlayerFlowNotification = new PlayerFlowNotificationEnumeratedGDActionArray();

        [System.Serializable]
        public class LevelFlowNotificationEnumeratedGDActionArray : EnumeratedProperties<GameDesign.LevelFlowNotification, GameDesign.GDActionArray>
        {
        }
        [SerializeField] LevelFlowNotificationEnumeratedGDActionArray                           m_onLevelFlowNotification = new LevelFlowNotificationEnumeratedGDActionArray();

        /// <summary>
        /// One action list for taking damage, not keyed by any enum.
        /// </summary>
        [SerializeField] GameDesign.GDActionArray                                               m_onTakeDamage = new GameDesign.GDActionArray();



        /// <summary>
        /// Every property from here on only returns its field and has no setter. This class assigns
        /// the fields nowhere except in their initialisers, so their values otherwise come from
        /// serialized data.
        /// </summary>
        public ObjectCategoryPropertiesArray ObjectCategoryProperties
        {
            get
            {
                return m_objectCategoryProperties;
            }
        }

        public BankCategoryPropertiesArray BankCategoryProperties
        {
            get
            {
                return m_bankCategoryProperties;
            }
        }

        public MusicPropertiesArray MusicProperties
        {
            get
            {
                return m_musicProperties;
            }
        }

        public FlowPropertiesArray FlowProperties
        {
            get
            {
                return m_flowProperties;
            }
        }

        public EmoteTestArray EmoteTestSequence
        {
            get
            {
                return m_emoteTestSequence;
            }
        }

        public SoundEventDescription EmoteInterruptionDescription
        {
            get
            {
                return m_emoteInterruptionDescription;
            }
        }

        public SoundEventDescription RadioBackgroundDescription
        {
            get
            {
                return m_radioBackgroundDescription;
            }
        }

        public SoundEventDescription RejectedEmoteDescription
        {
            get
            {
                return m_rejectedEmoteDescription;
            }
        }

        public SoundEventId EmoteStopId
        {
            get
            {
                return m_emoteStopId;
            }
        }

        public SoundEventIdArray FinishedTeamDescription
        {
            get
            {
                return m_finishedTeamDescription;
            }
        }

        public SoundEventIdArray FinishedSoloDescription
        {
            get
            {
                return m_finishedSoloDescription;
            }
        }

        public SoundEventId FinishedNeutralDescription
        {
            get
            {
                return m_finishedNeutralDescription;
            }
        }

        public ActiveObjectNotificationEnumeratedGDActionArray OnActiveObjecNotification
        {
            get
            {
                return m_onActiveObjecNotification;
            }
        }

        public PlayerFlowNotificationEnumeratedGDActionArray OnPlayerFlowNotification
        {
            get
            {
                return m_onPlayerFlowNotification;
            }
        }

        public LevelFlowNotificationEnumeratedGDActionArray OnLevelFlowNotification
        {
            get
            {
                return m_onLevelFlowNotification;
            }
        }

        public GameDesign.GDActionArray OnTakeDamage
        {
            get
            {
                return m_onTakeDamage;
            }
        }

        public SoundEventId FEMainStateEvent
        {
            get
            {
                return m_FEMainStateEvent;
            }
        }

        public SoundEventId FERockinStateEvent {
            get
            {
                return m_FERockinStateEvent;
            }
        }

        public SoundEventId FEChilledStateEvent {
            get
            {
                return m_FEChilledStateEvent;
            }
        }

        public SoundEventDescription PauseEventDescription
        {
            get
            {
                return m_pauseEventDescription;
            }
        }

        public SoundEventDescription PauseOnlineEventDescription
        {
            get
            {
                return m_pauseOnlineEventDescription;
            }
        }

        public SoundEventDescription PauseByNotificationEventDescription
        {
            get
            {
                return m_pauseByNotificationEventDescription;
            }
        }

        public SoundEventDescription ToRaceEventDescription
        {
            get
            {
                return m_toRaceEventDescription;
            }
        }

        public SoundEventDescription RestartEventDescription
        {
            get
            {
                return m_restartEventDescription;
            }
        }
    }
}
