/*
 * Queues, prioritises and plays emote instances, and runs audio-configured actions in response to
 * gameplay events. OnGDEvent looks up action arrays in AudioProperties by event type and enum
 * value and executes them. Each Update sorts m_emotesQueue with EmoteComparer and walks it in
 * priority order. CanPlayEmote works out which audio behaviour an entry may still use given the
 * entries ahead of it, and InterruptBy stops clashing playing emotes before anything new plays.
 * Initialise must run before any event arrives, because it loads the audio properties, links the
 * sound events and subscribes to the event system.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Engine;
using Engine.Audio;
using Gameplay;
using Player;

namespace GameDesign {

    /// <summary>
    /// One step of a scripted emote test. It holds the emote to queue, the vehicle index whose
    /// emote component should voice it (-1 for none), and the test-timer time at which UpdateTest
    /// queues it.
    /// </summary>
    [Serializable]
    public class EmoteTest
    {
        [SerializeField]
        public GDEmote m_emote;
        [SerializeField]
        public int m_vehicleIndex;
        [SerializeField]
        public float m_time;
        /// <summary>
        /// UpdateTest builds this whenever the test sequence restarts. It is not serialised, so it
        /// stays null until then.
        /// </summary>
        private GDEmoteInstance m_emoteInstance;

        public GDEmoteInstance EmoteInstance { get { return m_emoteInstance; } set { m_emoteInstance = value; } }
    }

    [Serializable]
    public class EmoteTestArray : Engine.ExtendedArray<EmoteTest> { public EmoteTestArray() : base(0) { } public EmoteTestArray(int size) : base(size) { } }

    public class EmoteSystem : GameSubsystem
    {
        public Engine.Audio.AudioProperties AudioProperties { get { return m_audioProperties; } }

        /// <summary>
        /// Sorts the queue so higher priority comes first. Each bool or flag comparison puts false
        /// before true, and the final result is negated. So entries that are playing sort ahead,
        /// then ones already played, then ones using Audio2D, then ones allowed to interrupt. Ties
        /// go to the entry whose RequestTime plus RelevancyValidation is earliest, because the
        /// double negation keeps that comparison ascending: 5+3=8 sorts before 10+2=12. Any
        /// remaining tie goes to entries with the Announcer flag.
        /// </summary>
        private class EmoteComparer : IComparer<GDEmoteInstance>
        {
            public EmoteComparer() { }

            public int Compare(GDEmoteInstance lhs, GDEmoteInstance rhs)
            {
                int score = lhs.IsPlaying().CompareTo(rhs.IsPlaying());
                score = score == 0 ? lhs.HasBeenPlayed().CompareTo(rhs.HasBeenPlayed()) : score;
                score = score == 0 ? (lhs.CurrentBehaviour & EmoteBehaviour.Audio2D).CompareTo((rhs.CurrentBehaviour & EmoteBehaviour.Audio2D)) : score;
                score = score == 0 ? (lhs.CurrentBehaviour & EmoteBehaviour.CanInterrupt).CompareTo(rhs.CurrentBehaviour & EmoteBehaviour.CanInterrupt) : score;
                score = score == 0 ? -((lhs.RequestTime +  lhs.Entry.RelevancyValidation).CompareTo(rhs.RequestTime  + rhs.Entry.RelevancyValidation)) : score;
                score = score == 0 ? (lhs.CurrentBehaviour & EmoteBehaviour.Announcer).CompareTo((rhs.CurrentBehaviour & EmoteBehaviour.Announcer)) : score;
                
                return -score;
            }
        }

        /// <summary>
        /// Shared by every Update sort; the comparer holds no state.
        /// </summary>
        static EmoteComparer s_emoteComparer = new EmoteComparer();

        /// <summary>
        /// The most recently constructed system becomes the singleton returned by Instance, until
        /// OnDestroy clears it.
        /// </summary>
        public EmoteSystem() : base()
        {
            s_instance = this;
        }

        public static EmoteSystem Instance() { return s_instance; }
        /// <summary>
        /// Unsubscribes from events and stops the viewport sound. The null check covers an event
        /// system that is already gone at teardown.
        /// </summary>
        public override void OnDestroy()
        {
            GDEventSystem eventSystem = GDEventSystem.Instance();
            if (eventSystem != null)
            {
                eventSystem.OnGDEvent -= OnGDEvent;
            }
            ViewportStop();
            s_instance = null;
        }

        /// <summary>
        /// Each handled event type indexes an action array in the audio properties by the event's
        /// enum value. Its actions then run in order with the event context.
        /// </summary>
        private void OnGDEvent(ref GDEventData eventData)
        {
            switch (eventData.Type)
            {
                case GDEventType.ActiveObjectMessage:
                    {
                        GDActionArray actions = m_audioProperties.OnActiveObjecNotification[eventData.EnumValue];

                        int count = actions.Length;
                        for (int i = 0; i < count; ++i)
                        {
                            GDAction action = actions[i];
                            if (action is GDActionEmote)
                            {
                                GDActionEmote emoteAction = action as GDActionEmote;
                                // An emote action whose ConditionalInt is not -1 only runs when it
                                // equals the event's IntValue. For example, ConditionalInt 2 skips
                                // an event carrying IntValue 1.
                                if (emoteAction.ConditionalInt != -1 && emoteAction.ConditionalInt != eventData.IntValue)
                                {
                                    continue;
                                }
                            }
                            action.Execute(ref eventData.Context);
                        }
                    }
                    break;

                case GDEventType.LevelFlowMessage:
                    {
                        bool suppressActions = false;

                        LevelFlowNotification levelflowNotif = (LevelFlowNotification)eventData.EnumValue;
                        // An EntrantFinished event for anyone other than the local lead entrant
                        // plays nothing.
                        if (levelflowNotif == LevelFlowNotification.EntrantFinished)
                        {
                            GDEntrantObject localSubject = EntrantSystem.Instance().LocalLeadEntrant;
                            if (eventData.Context.Owner != localSubject)
                            {
                                suppressActions = true;
                            }
                        }

                        if (!suppressActions)
                        {
                            GDActionArray actions = m_audioProperties.OnLevelFlowNotification[eventData.EnumValue];

                            int count = actions.Length;
                            for (int i = 0; i < count; ++i)
                            {
                                GDAction action = actions[i];
                                if (action is GDActionEmote)
                                {
                                    GDActionEmote emoteAction = action as GDActionEmote;
                                    if (emoteAction.ConditionalInt != -1 && emoteAction.ConditionalInt != eventData.IntValue)
                                    {
                                        continue;
                                    }
                                }
                                action.Execute(ref eventData.Context);
                            }
                        }
                    }
                    break;

                case GDEventType.TakeDamage:
                    {
                        // Damage actions have no enum index and no ConditionalInt filter, so all
                        // of them run for every TakeDamage event.
                        GDActionArray actions = m_audioProperties.OnTakeDamage;

                        int count = actions.Length;
                        for (int i = 0; i < count; ++i)
                        {
                            GDAction action = actions[i];
                            action.Execute(ref eventData.Context);
                        }
                    }
                    break;

                case GDEventType.PlayerFlowMessage:
                    {
                        bool suppressActions = false;
                        
                        PlayerFlowNotification playerFlowNotif = (PlayerFlowNotification)eventData.EnumValue;
                        switch(playerFlowNotif)                        
                        { 
                            case PlayerFlowNotification.DeathFinished:
                                {
                                    // A death that finishes while the current level-flow state
                                    // time is 8 or less plays nothing.
                                    if (LevelFlowSystem.Instance().GetCurrentStateTime() <= 8d)
                                    {
                                        suppressActions = true;
                                    }

                                    // Outside local Elimination games, a death only plays if the
                                    // local lead entrant is the owner or owns the current target,
                                    // or if IntValue equals the DeathFinished value. This check
                                    // can only add suppression on top of the time check.
                                    if (LevelLoadingContext.Instance().LobbyType != ELobbyType.Local
                                        || LevelLoadingContext.Instance().GameMode != EGameMode.Elimination)
                                    {
                                        GDEntrantObject localSubject = EntrantSystem.Instance().LocalLeadEntrant;
                                        if (eventData.IntValue != (int)PlayerFlowNotification.DeathFinished
                                            && eventData.Context.Owner != localSubject && eventData.Context.CurrentTarget.Context.Owner != localSubject)
                                        {
                                            suppressActions = true;
                                        }
                                    }
                                    break;
                                }
                        }

                        if (!suppressActions)
                        {
                            GDActionArray actions = m_audioProperties.OnPlayerFlowNotification[eventData.EnumValue];

                            int count = actions.Length;
                            for (int i = 0; i < count; ++i)
                            {
                                GDAction action = actions[i];
                                if (action is GDActionEmote)
                                {
                                    GDActionEmote emoteAction = action as GDActionEmote;
                                    if (emoteAction.ConditionalInt != -1 && emoteAction.ConditionalInt != eventData.IntValue)
                                    {
                                        continue;
                                    }
                                }
                                action.Execute(ref eventData.Context);
                            }
                        }
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Linear search. An instance not in the queue yields the queue length, so any result equal
        /// to Count means absent.
        /// </summary>
        public int GetEmoteInstanceQueueIndex(GDEmoteInstance emoteInstance)
        {
            int queueSize = m_emotesQueue.Count;
            for (int i = 0; i < queueSize; ++i)
            {
                if(emoteInstance == m_emotesQueue[i])
                {
                    return i;
                }
            }

            return queueSize;
        }

        /// <summary>
        /// Returns null for any index at or beyond the end of the queue.
        /// </summary>
        public GDEmoteInstance GetEmoteInstanceInQueueByIndex(int index)
        {
            if(index < m_emotesQueue.Count)
            {
                return m_emotesQueue[index];
            }
            return null;
        }

        /// <summary>
        /// Adds an instance to the play queue and validates it against the context. Returns false
        /// for null, for duplicates and for the rejected 2D cases below.
        /// </summary>
        public bool QueueEmote(GDEmoteInstance emoteInstance, ref GDContext context)
        {
            if(emoteInstance == null)
            {
                return false;
            }

            // An emote that is 2D only and comes from a component is dropped unless the level is
            // in its Playing state. When the emoter is a vehicle and a local lead entrant exists,
            // the two must also share a team.
            if ((emoteInstance.Entry.Behaviour & EmoteBehaviour.Audio2D) != 0 
                && (emoteInstance.Entry.Behaviour & EmoteBehaviour.Audio3D) == 0
                && emoteInstance.EmoteComponent != null)
            {
                if (LevelFlow.Instance().CurrentState != ELevelFlowState.Playing)
                {
                    return false;
                }

                GDEntrantObject leadEntrant = EntrantSystem.Instance().LocalLeadEntrant;
                if (leadEntrant != null)
                {
                    Team leadTeam = leadEntrant.Team;
                    GDVehicleObject vehicle = emoteInstance.EmoteComponent.Object as GDVehicleObject;
                    if (vehicle != null)
                    {
                        Team emoterTeam = vehicle.Team;
                        if (leadTeam != emoterTeam)
                        {
                            return false;
                        }
                    }
                }
            }

            // Each instance appears in the queue at most once. Queuing one that is already there
            // is refused and skips ValidateEmote.
            if (m_emotesQueue.Contains(emoteInstance))
            {
                return false;
            }

            m_emotesQueue.Add(emoteInstance);
            emoteInstance.ValidateEmote(ref context);
            return true;
        }

        /// <summary>
        /// Gets or creates the shared instance for the entry, then queues it. A second Trigger
        /// while that instance is still queued returns false.
        /// </summary>
        public bool Trigger(GDEmote emoteEntry, ref GDContext context)
        {
            GDEmoteInstance emoteInstance = AddEmote(emoteEntry);
            if(emoteInstance == null)
            {
                return false;
            }

            if (QueueEmote(emoteInstance, ref context))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Keeps one instance per emote entry. It is found by linear search, created without an
        /// emote component on first use, and reused by later calls.
        /// </summary>
        public GDEmoteInstance AddEmote(GDEmote emoteEntry)
        {
            GDEmoteInstance emoteInstance = null;
            for(int i = 0; i < m_emoteInstances.Count; ++i)
            {
                emoteInstance = m_emoteInstances[i];
                if(emoteInstance.Entry == emoteEntry)
                {
                    return emoteInstance;
                }
            }

            emoteInstance = new GDEmoteInstance(emoteEntry, null);
            m_emoteInstances.Add(emoteInstance);
            return emoteInstance;
        }

        /// <summary>
        /// Removes the instance from both the queue and the instance list; an instance in neither
        /// is ignored.
        /// </summary>
        public void RemoveEmote(GDEmoteInstance emoteInstance)
        { 
            if(m_emotesQueue.Remove(emoteInstance))
            {

            }

            if(m_emoteInstances.Remove(emoteInstance))
            { 
                
            }
        }

        /// <summary>
        /// Makes at most one queue change, play or interrupt per frame. Every branch that removes,
        /// plays or interrupts breaks out of the loop, so a removal never shifts entries under the
        /// cached queueSize. Entries after the break are not updated this frame.
        /// </summary>
        public override void Update()
        {
            m_emotesQueue.Sort(s_emoteComparer);

            int queueSize = m_emotesQueue.Count;
            for (int i = 0; i < queueSize; ++i)
            {
                GDEmoteInstance emoteInstance = m_emotesQueue[i];

                // Each visited entry advances its own state before the checks below read it.
                emoteInstance.UpdateFromQueue();

                // Played entries stay in the queue, sorted ahead of unplayed ones, until both
                // kinds of cooldown end. Keeping them there lets CanPlayEmote block repeats of the
                // same entry.
                if (emoteInstance.HasBeenPlayed())
                {
                    // if all the cooldowns for this instance are complete, remove the entry
                    if (!emoteInstance.IsCoolingDown(true) && !emoteInstance.IsCoolingDown(false))
                    {
                        m_emotesQueue.Remove(emoteInstance);
                        break;
                    }
                    continue;
                }

                // An idle entry that fails the IsRelevant(true) test is dropped.
                if(!emoteInstance.IsPlaying() && !emoteInstance.IsRelevant(true))
                {
                    m_emotesQueue.Remove(emoteInstance);
                    break;
                }

                EmoteBehaviour expectedBehaviour = 0;
                // CanPlayEmote only compares against entries below index i, which are the ones
                // sorted ahead of this entry.
                if (!emoteInstance.IsPlaying() && emoteInstance.IsRelevant(false) && CanPlayEmote(emoteInstance, i, out expectedBehaviour))
                {
                    // If any clashing emote had to be interrupted, this entry does not play now
                    // and stays queued for a later Update.
                    if (!InterruptBy(emoteInstance, expectedBehaviour))
                    {
                        emoteInstance.Play(expectedBehaviour);
                    }

                    break;
                }
                // if the CanPlayEmote validation fails, and the emote being tested is the currently playing for that emote component
                // then there is no current relevant emote for that emoteComponent, and the currently playing emote should be interupted
                if (emoteInstance.EmoteComponent != null && !emoteInstance.EmoteComponent.CanEmote())
                {
                    
                    // A playing entry whose component can no longer emote is interrupted once; an
                    // idle entry in that state is removed.
                    if (emoteInstance.IsPlaying())
                    {
                        if (!emoteInstance.IsBeingInterrupted())
                        {
                            emoteInstance.Interrupt();
                            break;
                        }
                    }
                    else
                    {
                        m_emotesQueue.Remove(emoteInstance);
                        break;
                    }
                }
            }
        }

        public override GDUpdateType GetRequiredUpdates()
        {
            return GDUpdateType.Update;
        }

        /// <summary>
        /// Scans other queued emotes that are playing and flagged CanBeInterrupted, and interrupts
        /// any that clash with the candidate. A clash means both use Audio2D or both are voiced by
        /// the same component. Returns true if any clash exists, even when that emote was already
        /// being interrupted, so the caller waits.
        /// </summary>
        public bool InterruptBy(GDEmoteInstance emoteInstance, EmoteBehaviour expectedBehaviour)
        {
            int count = m_emotesQueue.Count;
            bool bInterrupted = false;
            for (int i = 0; i < count; ++i)
            {
                GDEmoteInstance playingEmote = m_emotesQueue[i];

                if(playingEmote == emoteInstance)
                {
                    continue;
                }

                EmoteBehaviour playingEmoteBehaviour = playingEmote.CurrentBehaviour;

                if (playingEmote.IsPlaying() && (playingEmoteBehaviour & EmoteBehaviour.CanBeInterrupted) != 0)
                {
                    if ((playingEmoteBehaviour & EmoteBehaviour.Audio2D) != 0 && (expectedBehaviour & EmoteBehaviour.Audio2D) != 0)
                    {
                        if (!playingEmote.IsBeingInterrupted())
                        {
                            playingEmote.Interrupt();
                        }
                        bInterrupted = true;
                    }

                    if (emoteInstance.EmoteComponent == playingEmote.EmoteComponent)
                    {
                        if (!playingEmote.IsBeingInterrupted())
                        {
                            playingEmote.Interrupt();
                        }
                        bInterrupted = true;
                    }
                }
            }

            return bInterrupted;
        }

        /// <summary>
        /// Works out which of the entry's Audio2D and Audio3D behaviours survive the
        /// higher-priority entries before index. The remaining behaviour is returned in
        /// expectedBehaviour, and the result says whether the entry can play with it.
        /// </summary>
        public bool CanPlayEmote(GDEmoteInstance emoteInstance, int index, out EmoteBehaviour expectedBehaviour)
        {
            expectedBehaviour = emoteInstance.Entry.Behaviour;

            for (int i = 0; i < index; ++i)
            {
                GDEmoteInstance otherEmote = m_emotesQueue[i];

                EmoteBehaviour otherEmoteBehaviour = otherEmote.CurrentBehaviour;

                if (!otherEmote.HasBeenPlayed())
                {
                    // An unplayed entry ahead blocks this one unless it can be interrupted and
                    // this entry has CanInterrupt. A blocking entry takes the 2D slot if it uses
                    // Audio2D, and takes all audio if it shares this entry's component.
                    if (!otherEmote.CanBeInterrupted() || (expectedBehaviour & EmoteBehaviour.CanInterrupt) == 0)
                    {
                        if ((otherEmoteBehaviour & EmoteBehaviour.Audio2D) != 0)
                        {
                            expectedBehaviour &= ~EmoteBehaviour.Audio2D;
                        }

                        if (emoteInstance.EmoteComponent == otherEmote.EmoteComponent)
                        {
                            expectedBehaviour &= ~(EmoteBehaviour.Audio2D | EmoteBehaviour.Audio3D);
                        }
                    }

                }

                // A copy of the same emote entry that is still cooling down blocks all audio. The
                // IsCoolingDown(true) kind blocks everywhere; the IsCoolingDown(false) kind blocks
                // only on the same component.
                if (emoteInstance.Entry == otherEmote.Entry)
                {
                    if (otherEmote.IsCoolingDown(true))
                    {
                        expectedBehaviour &= ~(EmoteBehaviour.Audio2D | EmoteBehaviour.Audio3D);
                        continue;
                    }

                    if (otherEmote.EmoteComponent == emoteInstance.EmoteComponent && otherEmote.IsCoolingDown(false))
                    { 
                        expectedBehaviour &= ~(EmoteBehaviour.Audio2D | EmoteBehaviour.Audio3D);
                        continue;
                    }
                }
            }

            // 2D takes precedence: when it survives, 3D is cleared so the entry plays as 2D only.
            if ((expectedBehaviour & EmoteBehaviour.Audio2D) != 0)
            {
                expectedBehaviour &= ~EmoteBehaviour.Audio3D;
                return true;
            }

            else if ((expectedBehaviour & EmoteBehaviour.Audio3D) != 0)
            {
                // 3D needs both an emoter and a local lead entrant with a vehicle; without either,
                // the result is false.
                GDObject emoter = emoteInstance.EmoteComponent != null ? emoteInstance.EmoteComponent.Object : null;

                GDEntrantObject leadEntrant = EntrantSystem.Instance().LocalLeadEntrant;
                if (leadEntrant != null)
                {
                    GDObject vehicle = leadEntrant.Vehicle;
                    if (emoter != null && vehicle != null)
                    {
                        // Distance is measured on the horizontal plane. With the lead vehicle at
                        // (3, 10, 4) and the emoter at (0, 0, 0), the vector is (3, 0, 4) with
                        // length 5, so the emote plays if MaxDistanceIfLocal is at least 5.
                        Vector3 vec = (vehicle.transform.position - emoter.transform.position);
                        vec.y = 0.0f;
                        if (Vector3.Magnitude(vec) <= emoteInstance.Entry.MaxDistanceIfLocal)
                        {
                            return true;
                        }
                    }            
                }
            }

            return false;
        }

        /// <summary>
        /// There is only one viewport sound event, so each call replaces the previous description
        /// and callbacks before playing. The optional callback is attached for this play only.
        /// </summary>
        public void ViewportPlay(Engine.Audio.SoundEventDescription soundEventDescription, Engine.Audio.SoundEvent.CustomCallbackDelegate customCallback = null)
        {
            m_viewportEvent.ResetCustomCallbacks();
            m_viewportEvent.Description = soundEventDescription;
            if (customCallback != null)
            {
                m_viewportEvent.CustomCallback += customCallback;
            }
            m_viewportEvent.Play();
        }

        public void ViewportInterrupt()
        {
            m_interruptionEvent.Play();
        }

        public void ViewportStop()
        {
            m_viewportEvent.Stop(true);
        }

        public void DenyEmotePlay()
        { 
            m_rejectedEvent.Play();
        }

        /// <summary>
        /// Must run before any events or viewport calls. It loads AudioProperties and gives the
        /// interruption and rejection events their descriptions. It links the interruption and
        /// viewport events to a viewport audio object and the rejection event to a UI one, then
        /// subscribes to game events.
        /// </summary>
        public override void Initialise()
        {
            base.Initialise();

            m_audioProperties = Engine.GameAssetSystem.GetAsset<Engine.Audio.AudioProperties>();

            m_interruptionEvent.Description = m_audioProperties.EmoteInterruptionDescription;
            m_rejectedEvent.Description = m_audioProperties.RejectedEmoteDescription;

            AudioObject viewportObj = Engine.Audio.AudioSystem.Instance().m_audioObjectManager.UseObject(AudioObjectCategory.Viewport, null);
            AudioObject uiObj = Engine.Audio.AudioSystem.Instance().m_audioObjectManager.UseObject(AudioObjectCategory.Ui, null);

            m_interruptionEvent.Link(viewportObj);
            m_viewportEvent.Link(viewportObj);
            m_rejectedEvent.Link(uiObj);

            GDEventSystem eventSystem = GDEventSystem.Instance();
            eventSystem.OnGDEvent += OnGDEvent;
        }

        /// <summary>
        /// Debug driver for AudioProperties.EmoteTestSequence. Pressing the right stick sets the
        /// timer to 0, which rebuilds one fresh instance per step. After that, each call advances
        /// the timer by the frame time and queues every step whose m_time falls in the window
        /// (previous time, new time].
        /// </summary>
        public void UpdateTest()
        {
            Persona persona = PersonaManager.Instance().LocalLeadPersona;
            if (persona != null)
            {
                if (persona.InputCollector.GameplayGamePad.GetButtonPressed(Engine.CommonGamePad.CommonButtons.BUTTON_RIGHT_STICK))
                {
                    m_timer = 0;
                }
            }
            if (m_timer == 0.0)
            {
                m_sequence = Engine.GameAssetSystem.GetAsset<Engine.Audio.AudioProperties>().EmoteTestSequence;
                for (int i = 0; i < m_sequence.Length; ++i)
                {
                    EmoteTest emoteTest = m_sequence[i];

                    // An index of -1 gives an instance with no emote component, which is queued
                    // with an empty context.
                    int vehicleIndex = emoteTest.m_vehicleIndex;
                    GDEmotesComponent emoteComponent = null;
                    if (vehicleIndex != -1)
                    {
                        GDVehicleObject vehicleObj = Gameplay.VehicleSystem.Instance().GetVehicle(vehicleIndex);
                        emoteComponent = vehicleObj.GetGameplayComponent<GDEmotesComponent>();
                    }

                    GDEmoteInstance emoteInstance = new GDEmoteInstance(emoteTest.m_emote, emoteComponent);
                    emoteTest.EmoteInstance = emoteInstance;
                }
            }
            if (m_timer >= 0.0)
            {
                double time = m_timer;
                m_timer += UnityEngine.Time.deltaTime;
                for (int i = 0; i < m_sequence.Length; ++i)
                {
                    EmoteTest emoteTest = m_sequence[i];
                    // For example, moving from 0.98 to 1.01 queues a step at 1.0. A step at
                    // exactly 0 never falls inside a window, because the first window excludes its
                    // start of 0.
                    if (emoteTest.m_time > time && emoteTest.m_time <= m_timer)
                    {
                        GDContext context = new GDContext();
                        if (emoteTest.EmoteInstance.EmoteComponent != null)
                        {
                            context = emoteTest.EmoteInstance.EmoteComponent.Object.Context;
                        }

                        QueueEmote(emoteTest.EmoteInstance, ref context);
                    }
                }
            }
        }

        /// <summary>
        /// Pending, playing and cooling-down instances, re-sorted into priority order on every
        /// Update.
        /// </summary>
        private List<GDEmoteInstance> m_emotesQueue = new List<GDEmoteInstance>();
        
        /// <summary>
        /// Instances created through AddEmote, one per emote entry.
        /// </summary>
        private List<GDEmoteInstance> m_emoteInstances = new List<GDEmoteInstance>();

        private AudioProperties m_audioProperties = null;

        private SoundEvent m_interruptionEvent = new SoundEvent();
        private SoundEvent m_viewportEvent = new SoundEvent();
        private SoundEvent m_rejectedEvent = new SoundEvent();
        /// <summary>
        /// Test timer; a negative value means the test sequence is idle until the right stick is
        /// pressed.
        /// </summary>
        private double m_timer = -1.0;

        private static EmoteSystem s_instance;

        /// <summary>
        /// Test steps loaded by UpdateTest; null until the first run.
        /// </summary>
        private EmoteTestArray m_sequence = null;
    }

}
