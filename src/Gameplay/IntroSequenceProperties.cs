/*
 * Holds the per-game-mode timing data for a level's intro sequence. Each StartSequenceTimes list
 * takes the total intro duration and turns its entries' offsets into absolute start times. It
 * sorts those times together with the original entry indices, so GetStateAtTime can report which
 * entry is active at a given moment. IntroSequencePropertiesEntry groups eight such lists under
 * one TotalDuration and rebuilds all their sorted tables whenever Unity deserializes it.
 * IntroSequenceProperties stores nine entries and picks one from the current loading context's
 * game mode.
 */
using System;
using UnityEngine;

namespace Gameplay
{
    // Elements used to describe an element, and its start time, in a sequence.
    [Serializable]
    public class StartSequenceTimes<EnumType> : Engine.EnumeratedValues<EnumType, StartSequenceTimeEntry> where EnumType : struct, IConvertible
    {
        /// <summary>
        /// Absolute start times in ascending order, built by SetupTimes; null until it has run, so
        /// GetStateAtTime needs SetupTimes first.
        /// </summary>
        protected float[] m_sortedValues;
        /// <summary>
        /// Parallel to m_sortedValues: at each sorted position, the index into m_properties of the
        /// entry that starts at that time.
        /// </summary>
        protected int[] m_sortedEnum;

        public StartSequenceTimes() { }

        /// <summary>
        /// Turns each entry's Time into an absolute time from the start. An Offset of FromStart counts from
        /// the start. Any other Offset counts back from the end. For example, with duration 10,
        /// Time 2 gives 2 or 8.
        /// </summary>
        public void SetupTimes(float duration)
        {
            // Only m_properties from the base class is read, and both arrays are rebuilt from
            // scratch, so calling again with another duration replaces the old tables.
            var entry = m_properties.Length;

            m_sortedValues = new float[entry];
            m_sortedEnum = new int[entry];

            for (int i = 0; i < entry; i++)
            {
                // Times are not clamped, so an end offset larger than the duration yields a
                // negative start, which simply sorts first.
                m_sortedValues[i] = m_properties[i].Offset == StartSequenceTimeEntry.ETimeOffset.FromStart ? m_properties[i].Time : duration - m_properties[i].Time;
                m_sortedEnum[i] = i;
            }

            // Sorts the times and carries the entry indices along with them. Example: absolute
            // times {5, 2, 9} become values {2, 5, 9} with indices {1, 0, 2}. Array.Sort is not
            // stable, so entries with equal start times end in undefined order.
            Array.Sort(m_sortedValues, m_sortedEnum);
        }

        /// <summary>
        /// Returns the m_properties index of the latest entry whose start is at or before the time,
        /// by scanning for the first later start. With values {2, 5, 9} and indices {1, 0, 2}: time
        /// 6 stops at 9 and returns 0; time 1 stops at 5 and returns 1, so a time before every
        /// start still yields the earliest entry; time 12 leaves the loop and returns 2. At least
        /// one entry is needed.
        /// </summary>
        public int GetStateAtTime(float time)
        {
            var entry = m_sortedValues.Length;

            for (int i = 1; i < entry; ++i)
            {
                if (time < m_sortedValues[i])
                    return (m_sortedEnum[i - 1]);
            }

            return (m_sortedEnum[entry - 1]);
        }

    }

    [Serializable]
    public class StartSequenceIntroCameraTimes : StartSequenceTimes<EStartSequenceIntroCamera>
    {
        public float TransitionDuration = 5;

        public StartSequenceIntroCameraTimes() { }
    }

    [Serializable]
    public class StartSequenceOsdElement : StartSequenceTimes<EStartSequenceOsdElement>
    {
        public StartSequenceOsdElement() { }
    }

    [Serializable]
    public class StartSequenceLightsTimes : StartSequenceTimes<EStartSequenceLights>
    {
        public StartSequenceLightsTimes() { }
    }

    [Serializable]
    public class IntroSequencePropertiesEntry : ISerializationCallbackReceiver
    {
        /// <summary>
        /// Duration handed to every list's SetupTimes; FromStart entries use their Time directly,
        /// other entries count back from this value.
        /// </summary>
        public float TotalDuration = 10;

        public StartSequenceIntroCameraTimes IntroCameraTimes = new StartSequenceIntroCameraTimes();
        public StartSequenceOsdElement GameModeIndicatorTimes = new StartSequenceOsdElement();
        public StartSequenceOsdElement LocalPlayerIndicatorsTimes = new StartSequenceOsdElement();
        public StartSequenceOsdElement NonLocalPlayerIndicatorsTimes = new StartSequenceOsdElement();
        public StartSequenceOsdElement MiniMapTimes = new StartSequenceOsdElement();
        public StartSequenceOsdElement MiniMapModeIconTimes = new StartSequenceOsdElement();
        public StartSequenceOsdElement AbilitiesTimes = new StartSequenceOsdElement();
        public StartSequenceLightsTimes LightTimes = new StartSequenceLightsTimes();

        public IntroSequencePropertiesEntry() { }

        public void OnBeforeSerialize() { }

        /// <summary>
        /// Unity calls this after loading serialized data, so the sorted tables match the loaded
        /// TotalDuration and entries. An entry built in code and never deserialized keeps null
        /// tables until SetupTimes is called on each list.
        /// </summary>
        public void OnAfterDeserialize()
        {
            IntroCameraTimes.SetupTimes(TotalDuration);
            GameModeIndicatorTimes.SetupTimes(TotalDuration);
            LocalPlayerIndicatorsTimes.SetupTimes(TotalDuration);
            NonLocalPlayerIndicatorsTimes.SetupTimes(TotalDuration);
            MiniMapTimes.SetupTimes(TotalDuration);
            MiniMapModeIconTimes.SetupTimes(TotalDuration);
            AbilitiesTimes.SetupTimes(TotalDuration);
            LightTimes.SetupTimes(TotalDuration);
        }
    }

    /// <summary>
    /// Registered as a game asset loaded at startup; the level flows fetch it through
    /// Engine.GameAssetSystem.GetAsset.
    /// </summary>
    [Engine.GameAsset(0, FriendlyName = "Intro Sequence", LoadAtStartup = true)]
    /// <summary>
    /// Hold data used for the start sequence.
    /// </summary>
    public class IntroSequenceProperties : ScriptableObject
    {
        [SerializeField]
        private IntroSequencePropertiesEntry m_default = new IntroSequencePropertiesEntry();
        [SerializeField]
        private IntroSequencePropertiesEntry m_localRace = new IntroSequencePropertiesEntry();
        [SerializeField]
        private IntroSequencePropertiesEntry m_elimination = new IntroSequencePropertiesEntry();
        [SerializeField]
        private IntroSequencePropertiesEntry m_eliminationRound = new IntroSequencePropertiesEntry();
        [SerializeField]
        private IntroSequencePropertiesEntry m_eliminationRoundOvertime = new IntroSequencePropertiesEntry();
        [SerializeField]
        private IntroSequencePropertiesEntry m_firstTutorialRace = new IntroSequencePropertiesEntry();
        [SerializeField]
        private IntroSequencePropertiesEntry m_secondTutorialRace = new IntroSequencePropertiesEntry();
        [SerializeField]
        private IntroSequencePropertiesEntry m_tutorialBattle = new IntroSequencePropertiesEntry();
        [SerializeField]
        private IntroSequencePropertiesEntry m_localDeathmatch = new IntroSequencePropertiesEntry();

        public IntroSequenceProperties() { }

        public IntroSequencePropertiesEntry Default { get { return m_default; } }
        public IntroSequencePropertiesEntry Elimination { get { return m_elimination; } }
        public IntroSequencePropertiesEntry LocalRace { get { return m_localRace; } }
        public IntroSequencePropertiesEntry EliminationRound { get { return m_eliminationRound; } }
        public IntroSequencePropertiesEntry EliminationRoundOvertime { get { return m_eliminationRoundOvertime; } }
        public IntroSequencePropertiesEntry FirstTutorialRace { get { return m_firstTutorialRace; } }
        public IntroSequencePropertiesEntry SecondTutorialRace { get { return m_secondTutorialRace; } }
        public IntroSequencePropertiesEntry TutorialBattle { get { return m_tutorialBattle; } }
        public IntroSequencePropertiesEntry LocalDeathmatch { get { return m_localDeathmatch; } }

        /// <summary>
        /// Picks the entry for the loading context's game mode; any mode without its own case gets
        /// Default.
        /// </summary>
        public IntroSequencePropertiesEntry GetCurrentIntroSequence()
        {
            IntroSequencePropertiesEntry entry = null;

            switch (LevelLoadingContext.Instance().GameMode)
            {
                case EGameMode.Race:
                    entry = LocalRace;
                    break;
                case EGameMode.Elimination:
                    entry = Elimination;
                    break;
                case EGameMode.TutorialRace:
                    // Tutorial stages before RaceRestart use the first tutorial race intro. Later
                    // stages use the second.
                    if(Tutorials.TutorialModule.Instance().GetCurrentTutorialStageId() < Tutorials.TutorialModule.ETutorialStage.RaceRestart)
                    {
                        entry = FirstTutorialRace;
                    }
                    else
                    {
                        entry = SecondTutorialRace;
                    }
                    break;
                case EGameMode.TutorialBattle:
                    entry = TutorialBattle;
                    break;
                case EGameMode.LocalDeathmatch:
                    // Reads the field directly; it is the same object the LocalDeathmatch property
                    // returns.
                    entry = m_localDeathmatch;
                    break;
                default:
                    entry = Default;
                    break;
            }

            return entry;
        }
    }
}
