/*
 * Tracks which audio flow state the level is in and plays that flow's sound event on one shared UI
 * audio object. Initialise loads every event description from AudioProperties and links the fixed
 * events to that object. It defers subscribing to level flow callbacks until the level game state
 * finishes activating; those callbacks and Pause then drive StartFlow and StopFlow. Started flows
 * are kept in m_stateStack, ordered by ascending PriorityStackLevel. The current state changes
 * only when a new flow's priority is at least that of the top entry, and isAllowed filters out
 * some transitions first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Engine;
using Gameplay;

namespace Engine.Audio
{
    [DebugLogOptions(13196206, typeof(FlowManager), ShowLog = DebugEntryManager.ShowLogMode.On,
                     ShowTimeStamp = false, ShowHierarchyIndicator = false, ShowPropertyLayout = false)]
    public class FlowManager
    {
        /// <summary>
        /// Indexed by (int)FlowType; each entry supplies the flow's sound description and its
        /// PriorityStackLevel.
        /// </summary>
        private FlowPropertiesArray m_flowProperties;
        private AudioObject m_audioObject;
        /// <summary>
        /// Only this state's type is compared in isAllowed and StopFlow; the stack alone does not
        /// decide what is playing.
        /// </summary>
        private FlowState m_currentState = new FlowState();
        private SoundEvent m_mixingEvent = new SoundEvent();
        private SoundEvent m_pauseEvent = new SoundEvent();
        private SoundEvent m_pauseOnlineEvent = new SoundEvent();
        private SoundEvent m_pauseByNotificationEvent = new SoundEvent();
        private SoundEvent m_restartEvent = new SoundEvent();
        private SoundEvent m_toRace = new SoundEvent();
        /// <summary>
        /// Sorted by ascending priority level, so the last element is the highest-priority flow and
        /// gates whether a new flow may take over.
        /// </summary>
        private List<FlowType> m_stateStack = new List<FlowType>();
        
        public FlowManager()
        {
        }
        
        /// <summary>
        /// Reached through OnAfterFinishedActivating so LevelFlowSystem is only touched once the
        /// level exists; every call adds another set of handlers.
        /// </summary>
        public void OnLevelStateFinishedInitialising()
        {
            Gameplay.LevelFlowSystem.Instance().OnEnterOutro += new Gameplay.LevelFlowSystem.OnEnterStateDelegate( OnEventResults );
            Gameplay.LevelFlowSystem.Instance().OnEnterIntro += new Gameplay.LevelFlowSystem.OnEnterStateDelegate( OnEventIntro );
            Gameplay.LevelFlowSystem.Instance().OnEnterPlaying += new Gameplay.LevelFlowSystem.OnEnterStateDelegate( OnEventInProgress );
            Gameplay.LevelFlowSystem.Instance().OnEnterVehicleSelection += new Gameplay.LevelFlowSystem.OnEnterStateDelegate(OnEnterVehicleSelection);
            Gameplay.LevelFlowSystem.Instance().OnRestartFlow += new Gameplay.LevelFlowSystem.OnRestartFlowDelegate(OnRestartFlow);
        }

        public void ActivateMixing(SoundEventDescription soundEventDescription)
        {
            // A description with the same play id as the current mix is treated as already active,
            // so the mix is not restarted.
            if (soundEventDescription.PlayEventId == m_mixingEvent.PlayEventId) return;
            
            // Stop runs before the description is replaced, so the old mix's stop id is the one
            // posted.
            m_mixingEvent.Stop();
            m_mixingEvent.Description = soundEventDescription;
            m_mixingEvent.Play();
        }
        
        public void Pause(bool activate, bool online, bool triggeredByNotification)
        {
            // Notification wins over online: with both flags true, m_pauseByNotificationEvent is
            // chosen.
            SoundEvent soundEvent = triggeredByNotification ? m_pauseByNotificationEvent : (online ? m_pauseOnlineEvent : m_pauseEvent);
            if (activate)
            {
                soundEvent.Play();
                if (triggeredByNotification) StartFlow( FlowType.EventPausedMuffled );
                else StartFlow( FlowType.EventPaused );
            }
            else
            {
                soundEvent.Stop();
                if (triggeredByNotification) StopFlow( FlowType.EventPausedMuffled );
                else StopFlow( FlowType.EventPaused );
            }
        }
        
        public void ToRace()
        {
            m_toRace.Play();
        }
        
        public void OnEventIntro()
        {
            // Tutorial lobbies get their own intro flow; every other lobby type shares EventIntro.
            if ( LevelLoadingContext.Instance().LobbyType != ELobbyType.Tutorial )
                StartFlow( FlowType.EventIntro );
            else
                StartFlow( FlowType.EventIntroTutorial );
        }
        
        public void OnEventInProgress()
        {
            StartFlow( FlowType.EventInProgress );
        }
        
        public void OnEventResults()
        {
            StartFlow( FlowType.EventResults );
        }

        public void OnEnterVehicleSelection()
        {
            StartFlow(FlowType.EventIntro); // Use same setting as race intro
        }

        public void OnRestartFlow()
        {
            m_restartEvent.Play();
        }
        
        public void Update()
        {
        }
        
        public void Initialise()
        {
            AudioProperties audioProperties = AudioSystem.Instance().AudioProperties;
            m_flowProperties = audioProperties.FlowProperties;
            m_pauseEvent.Description = audioProperties.PauseEventDescription;
            m_pauseOnlineEvent.Description = audioProperties.PauseOnlineEventDescription;
            m_pauseByNotificationEvent.Description = audioProperties.PauseByNotificationEventDescription;
            m_toRace.Description = audioProperties.ToRaceEventDescription;
            m_restartEvent.Description = audioProperties.RestartEventDescription;

            // This single UI object is shared by the fixed events here and by every flow event
            // that StartFlow later links.
            m_audioObject = AudioSystem.Instance().m_audioObjectManager.UseObject(AudioObjectCategory.Ui);

            m_mixingEvent.Link(m_audioObject);
            m_pauseEvent.Link(m_audioObject);
            m_pauseOnlineEvent.Link(m_audioObject);
            m_pauseByNotificationEvent.Link(m_audioObject);
            m_toRace.Link(m_audioObject);
            m_restartEvent.Link(m_audioObject);

            // drastic way to bind flow callbacks only after reaching level state
            GameStateManager.Instance().GetGameState<GameStateLevel>().OnAfterFinishedActivating +=
                new Engine.GameState.Delegate( OnLevelStateFinishedInitialising );
        }

        private FlowState ComputeFlowState(FlowType flowType)
        {
            // Builds a fresh, unlinked SoundEvent each time, so a flow never reuses an earlier
            // flow's event instance.
            FlowProperties flowProperties = m_flowProperties[(int)flowType];
            return new FlowState()
            {
                m_type = flowType,
                m_soundEvent = new SoundEvent(flowProperties.SoundEventDescription)
            };
        }
        
        public void StartFlow(FlowType flowType)
        {
            // The check is made against the current state, not the stack top; a refused flow is
            // not pushed onto the stack either.
            if (!isAllowed(m_currentState.m_type, flowType)) return;
            
            int numFlows = m_stateStack.Count;
            int priorityLevel = m_flowProperties[(int)flowType].PriorityStackLevel;
            // An empty stack counts as level 0, so any flow with a non-negative priority starts.
            int currentPriorityLevel = numFlows>0 ? m_flowProperties[(int)m_stateStack[numFlows-1]].PriorityStackLevel : 0;
            // Equal priority takes over. With the top at level 2, a level-1 flow does not start
            // but is still recorded below, so StopFlow can resume it later.
            bool willStart = currentPriorityLevel <= priorityLevel;
            if (willStart)
            {
                FlowState flowState = ComputeFlowState(flowType);
                // A flow without a play id still becomes the current state, silently.
                if (flowState.m_soundEvent.PlayEventId.IsValid())
                {
                    flowState.m_soundEvent.Link(m_audioObject);
                    flowState.m_soundEvent.Play();
                }
                // Unlink stops the outgoing event if it is a running loop and detaches it from the
                // shared audio object.
                m_currentState.m_soundEvent.Unlink();
                m_currentState = flowState;
            }
            // A flow type already on the stack is not added a second time.
            int flowLevel = GetStackLevel(flowType);
            if (flowLevel == -1)
            {
                bool inserted = false;
                // Example: with stack levels [0,2,5], a level-2 flow replaces the existing level-2
                // entry, while a level-3 flow is inserted before 5, giving [0,2,3,5].
                for (int i=0; i<numFlows; i++)
                {
                    int criteria = m_flowProperties[(int)m_stateStack[i]].PriorityStackLevel;
                    if (criteria == priorityLevel)
                    {
                        m_stateStack[i] = flowType;
                        inserted = true;
                        break;
                    }
                    else if (criteria > priorityLevel)
                    {
                        m_stateStack.Insert(i, flowType);
                        inserted = true;
                        break;
                    }
                }
                if (!inserted) m_stateStack.Add(flowType);
            }
        }
        
        /// <summary>
        /// Returns the first index holding flowType, or -1 when absent.
        /// </summary>
        public int GetStackLevel(FlowType flowType)
        {
            int numFlows = m_stateStack.Count;
            for (int i=0; i<numFlows; i++)
                if (m_stateStack[i] == flowType)
                    return i;
            return -1;
        }
        
        public void StopFlow(FlowType flowType)
        {
            int level = GetStackLevel(flowType);
            // Only indices above 0 are removed, so the bottom entry of the stack stays in place.
            if (level > 0) m_stateStack.RemoveAt(level);
            // When the stopped flow was the current one, whatever is now on top of the stack is
            // started through the normal priority and isAllowed checks.
            if (m_currentState.m_type == flowType)
                StartFlow(m_stateStack[m_stateStack.Count-1]);
        }

        public bool isAllowed(FlowType from, FlowType to)
        {
            // Switching to None is always allowed, even from None.
            if (to == FlowType.None)
                return true;
            if (from == to)
                return false;
            switch (from)
            {
                // Once results are shown, in-race flows cannot come back; any other target is
                // allowed.
                case FlowType.EventResults:
                    switch (to)
                    {
                        case FlowType.EventInProgress:
                        case FlowType.EventPlayerOut:
                        case FlowType.EventInterRound:
                        case FlowType.EventPlayerOutActive:
                            return false;
                    }
                    break;
            }
            return true;
        }

        public FlowType GetCurrentState()
        {
            return m_currentState.m_type;
        }
    }
}
