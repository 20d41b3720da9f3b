namespace GameDesign
{
    /// <summary>
    /// Event registry, stores current events that need to be propagated.
    /// </summary>
    public class GDEventSystem : GameSubsystem
    {
        /// <summary>
        /// The event is passed by ref, so a handler can change the data that handlers after it will
        /// see.
        /// </summary>
        public delegate void OnGDEventDelegate(ref GDEventData eventData);

        private static GDEventSystem s_instance;
        private OnGDEventDelegate m_onEventDelegate;

        /// <summary>
        /// Event delegate.
        /// </summary>
        public event OnGDEventDelegate OnGDEvent
        {
            add { m_onEventDelegate += value; }
            remove { m_onEventDelegate -= value; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public GDEventSystem()
        {
            // The newest instance replaces any earlier one as the static instance.
            s_instance = this;
        }

        /// <summary>
        /// Get the single active instance of this class.
        /// </summary>
        public static GDEventSystem Instance()
        {
            return s_instance;
        }

        /// <summary>
        /// Called when the object is destroying.
        /// </summary>
        public override void OnDestroy()
        {
            if (s_instance == this)
            {
                s_instance = null;
            }
        }

        /// <summary>
        /// Register a damage event.
        /// </summary>
        public void RegisterDealDamageEvent(float amount, ref GDContext context)
        {
            // The context is copied into the event, so later changes to the caller's context do
            // not affect it.
            var eventData = new GDEventData(GDEventType.DealDamage, ref context);
            eventData.FloatValue = amount;
            AddEvent(ref eventData);
        }

        /// <summary>
        /// Register a healed event.
        /// </summary>
        public void RegisterHealEvent(float amount, ref GDContext context)
        {
            var eventData = new GDEventData(GDEventType.Heal, ref context);
            eventData.FloatValue = amount;
            AddEvent(ref eventData);
        }

        /// <summary>
        /// Register a takendamage event.
        /// </summary>
        public void RegisterTakeDamageEvent(float amount, ref GDContext context)
        {
            var eventData = new GDEventData(GDEventType.TakeDamage, ref context);
            eventData.FloatValue = amount;
            AddEvent(ref eventData);
        }

        /// <summary>
        /// Register a receivehealing event.
        /// </summary>
        public void RegisterReceiveHealingEvent(float amount, ref GDContext context)
        {
            var eventData = new GDEventData(GDEventType.ReceiveHealing, ref context);
            eventData.FloatValue = amount;
            AddEvent(ref eventData);
        }

        /// <summary>
        /// Register a kill event.
        /// </summary>
        public void RegisterKillEvent(ref GDContext context)
        {
            // A kill event carries no value; its EnumValue, IntValue and FloatValue stay zero.
            var eventData = new GDEventData(GDEventType.Kill, ref context);
            AddEvent(ref eventData);
        }

        /// <summary>
        /// Register an action feedback event.
        /// </summary>
        public void RegisterActionFeedbackEvent(ref GDContext context, int enumValue)
        {
            var eventData = new GDEventData(GDEventType.ActionFeedback, ref context);
            // The value is stored as a plain int, so the meaning comes from the enum the caller
            // used.
            eventData.EnumValue = enumValue;
            AddEvent(ref eventData);
        }

        /// <summary>
        /// Register an event for notifications that have nothing to with the intensity of the player's actions
        /// but maybe useful for the player for information.
        /// </summary>
        public void RegisterGameModeObjectNotification(
            ref GDContext context, 
            int stateValue, 
            int optionalData = 0)
        {
            var eventData = new GDEventData(GDEventType.GameModeObjectMessage, ref context);
            eventData.EnumValue = stateValue;
            eventData.IntValue = optionalData;
            AddEvent(ref eventData);
        }

        /// <summary>
        /// Register an event directly from the game mode to convey warnings or information about the game.
        /// </summary>
        public void RegisterGameModeNotification(
            int enumValue = 0,
            int optionalData = 0,
            GDEntrantObject entrant = null)
        {
            // With no entrant, the event carries a default context.
            var context = entrant != null ? entrant.Context : new GDContext();
            var eventData = new GDEventData(GDEventType.GameModeMessage, ref context);
            eventData.EnumValue = enumValue;
            eventData.IntValue = optionalData;
            AddEvent(ref eventData);
        }

        /// <summary>
        /// Sends a level flow message; with no entrant, it uses a default context.
        /// </summary>
        public void RegisterLevelFlowNotification(
            int enumValue = 0,
            int intValue = 0,
            GDEntrantObject entrant = null)
        {
            var context = entrant != null ? entrant.Context : new GDContext();
            var eventData = new GDEventData(GDEventType.LevelFlowMessage, ref context);
            eventData.EnumValue = enumValue;
            eventData.IntValue = intValue;
            AddEvent(ref eventData);
        }

        /// <summary>
        /// Register a notification for players relating to player flow.
        /// </summary>
        public void RegisterPlayerFlowNotification(ref GDContext context, int enumValue = 0, int intValue = 0)
        {
            var eventData = new GDEventData(GDEventType.PlayerFlowMessage, ref context);
            eventData.EnumValue = enumValue;
            eventData.IntValue = intValue;
            AddEvent(ref eventData);
        }

        /// <summary>
        /// Register a notification for objects that are active and should receive
        /// special updates by unity to process.
        /// </summary>
        public void RegisterActiveObjectsNotification(ref GDContext context, int enumValue = 0, int intValue = 0)
        {
            var eventData = new GDEventData(GDEventType.ActiveObjectMessage, ref context);
            eventData.EnumValue = enumValue;
            eventData.IntValue = intValue;
            AddEvent(ref eventData);
        }

        /// <summary>
        /// Register an emote event.
        /// </summary>
        public void RegisterEmoteNotification(ref GDContext context, int intValue = 0)
        {
            var eventData = new GDEventData(GDEventType.Emote, ref context);
            eventData.IntValue = intValue;
            AddEvent(ref eventData);
        }

        /// <summary>
        /// Register a deserter notification for personaId.
        /// </summary>
        public void RegisterDeserterNotification(int personaId)
        {
            // A deserter event has no context; the player is identified only by IntValue.
            GDContext context = new GDContext();
            var eventData = new GDEventData(GDEventType.Deserter, ref context);
            eventData.IntValue = personaId;
            AddEvent(ref eventData);
        }

        /// <summary>
        /// Dispatch happens right away on the calling thread; nothing is queued or stored, despite
        /// the method name.
        /// </summary>
        private void AddEvent(ref GDEventData eventData)
        {
            // With no subscribers, the event is dropped.
            if (m_onEventDelegate != null)
            {
                m_onEventDelegate(ref eventData);
            }
        }
    }
}
