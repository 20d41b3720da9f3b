/*
 * Design asset describing one emote: text tags, minimap icon, how its voice sound is chosen,
 * behaviour flags, timing values, activation conditions, actions and a fixed sound ID.
 * GDEmoteInstance reads these at runtime. BespokeBehaviour and Reference select the sound in
 * ComputeSoundDescription, ActivationConditions gate IsRelevant, and EmoteActions run on Play. The
 * duration and cooldown values drive the interruption, relevancy and cooldown checks, compared
 * against GameTime.Time offsets or against time accumulated from frame deltas.
 */
using Engine;
using Engine.Audio;
using UnityEngine;

namespace GameDesign
{
	[GameAsset(8, Category = GDEmote.ASSET_CATEGORY, PrefixWithType = true, RemovePrefix = GDEmote.ASSET_PREFIX)]
	[DebugLogOptions(16218007, typeof(GDEmote), ShowLog = DebugEntryManager.ShowLogMode.On, ShowTimeStamp = false, ShowHierarchyIndicator = false, ShowPropertyLayout = true)]
	public class GDEmote : GDElement
	{
		#region Constants
		public new const string ASSET_CATEGORY = "GameDesignEmote";
		public const string ASSET_PREFIX = "GDEmote";
		#endregion Constants

		//loc tag, sound...
		#region Variables
		[SerializeField]
		private string m_reference = string.Empty;

		[SerializeField]
		private string m_titleLocTag = string.Empty;
		[SerializeField]
		private string m_chatLocTag = string.Empty;
		[SerializeField]
		private Sprite m_miniMapSprite = null;
		/// <summary>
		/// Picks how GDEmoteInstance.ComputeSoundDescription builds the play event. With the
		/// default Reference, m_reference becomes the tail of a Play_Vox_ event name after the
		/// vehicle name; m_soundId is used only by the SoundId choice.
		/// </summary>
		[SerializeField]
		private EmoteBespokeBehaviour m_bespokeBehaviour = EmoteBespokeBehaviour.Reference;
		[SerializeField, EnumFlags]
		private EmoteBehaviour m_behaviour = EmoteBehaviour.None;
		/// <summary>
		/// Time after Play during which CanBeInterrupted stays false, even when the behaviour
		/// carries the CanBeInterrupted flag.
		/// </summary>
		[SerializeField]
		private float m_uninterruptibleDuration = 0.6f;
		/// <summary>
		/// IsRelevant opens its window m_relevancyValidation after the request and keeps it open
		/// m_relevancyDuration longer. With the defaults 0 and 2, an emote requested at time 10 is
		/// relevant until 12.
		/// </summary>
		[SerializeField]
		private float m_relevancyValidation = 0.0f;
		[SerializeField]
		private float m_relevancyDuration = 2.0f;
		/// <summary>
		/// Set as the interruption timer by Interrupt; while it runs, IsPlaying stays true and
		/// further Interrupt calls do nothing.
		/// </summary>
		[SerializeField]
		private float m_interruptionTime = 0.2f;
		/// <summary>
		/// Cooldowns are compared with time accumulated after the emote has played. A value of 0
		/// means IsCoolingDown is false at once, since 0 &lt; 0 fails.
		/// </summary>
		[SerializeField]
		private float m_sharedCooldown = 0.0f;
		[SerializeField]
		private float m_individualCooldown = 0.0f;
		/// <summary>
		/// An empty array counts as fulfilled in GDEmoteInstance.areConditionMet.
		/// </summary>
		[SerializeField, ExtendedArrayColour(0xfff8cc)]
		private GDConditionArray m_activationConditions = new GDConditionArray(0);
		[SerializeField, ExtendedArrayColour(0xc42525)]
		private GDActionArray m_emoteActions = new GDActionArray(0);
		[SerializeField]
		private SoundEventId m_soundId = new SoundEventId();
		[SerializeField]
		private float m_maxDistanceIfLocal = 150.0f;
		#endregion Variables

		#region Properties
		public GDConditionArray ActivationConditions { get { return m_activationConditions; } }
		public GDActionArray EmoteActions { get { return m_emoteActions; } }
		public string Reference { get { return m_reference; } }
		public string TitleLoctag { get { return m_titleLocTag; } }
		public string ChatLocTag { get { return m_chatLocTag; } }
		public Sprite MiniMapIcon { get { return m_miniMapSprite; } }

		public EmoteBespokeBehaviour BespokeBehaviour 
		{ 
			get { return m_bespokeBehaviour; }
			set { m_bespokeBehaviour = value; }
		}
		public EmoteBehaviour Behaviour 
		{ 
			get { return m_behaviour; }
			set { m_behaviour = value; }
		}
		public float RelevancyValidation 
		{ 
			get { return m_relevancyValidation; }
			set { m_relevancyValidation = value; }
		}
		public float RelevancyDuration 
		{ 
			get { return m_relevancyDuration; }
			set { m_relevancyDuration = value; }
		}
		public float UninterruptibleDuration 
		{ 
			get { return m_uninterruptibleDuration; }
			set { m_uninterruptibleDuration = value; }
		}
		public float InterruptionTime 
		{ 
			get { return m_interruptionTime; }
			set { m_interruptionTime = value; } 
		}

		public float SharedCooldown 
		{ 
			get { return m_sharedCooldown; }
			set { m_sharedCooldown = value; }
		}
		public float IndividualCooldown 
		{ 
			get { return m_individualCooldown; }
			set { m_individualCooldown = value; }
		}
		public float MaxDistanceIfLocal
		{ 
			get { return m_maxDistanceIfLocal; }
			set { m_maxDistanceIfLocal = value; }
		}
		public SoundEventId SoundEventID { get { return m_soundId; } }
		#endregion
	}
}
