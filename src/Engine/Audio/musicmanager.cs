/*
 * Plays level music by picking a MusicProperties entry per MusicType, linking its event and switch
 * to a music audio object, and advancing tracks on Wwise marker callbacks. StartMusic builds a new
 * MusicState and reuses the running event and switch when play id, switch description and stop id
 * all match. Otherwise it stops and relinks, then calls PlayNextMusic. PlayNextMusic chooses a
 * results-based switch for PostRace and a shuffled switch for other types. Level flow handlers
 * subscribe only after the level game state activates, m_forceStop gates playback, and
 * RequestRestartMusic defers a restart to Update until banks are idle.
 */
using System;
using UnityEngine;
using Engine;
using Gameplay;
using GameDesign;

namespace Engine.Audio
{
	public class MusicState
	{
        /// <summary>
        /// Null until the first StartMusic; RestartMusic does nothing while it is null.
        /// </summary>
        public MusicType? m_type;
        /// <summary>
        /// Left null in the default state; only ComputeMusicState assigns it.
        /// </summary>
        public Shuffler<SoundSwitchId> m_shuffler;
        public SoundEvent m_soundEvent = new SoundEvent();
        public SoundSwitch m_soundSwitch = new SoundSwitch();
        /// <summary>
        /// Checked in StartMusic so no stop event is posted for music that is already stopped.
        /// </summary>
        public bool m_stopped = true; // Hack until we have a dedicated stop
	}

    [DebugLogOptions(13196206, typeof(MusicManager), ShowLog = DebugEntryManager.ShowLogMode.On,
                     ShowTimeStamp = false, ShowHierarchyIndicator = false, ShowPropertyLayout = false)]
	public class MusicManager
	{
		private MusicState m_currentState;
        private MusicPropertiesArray m_musicProperties;
        /// <summary>
        /// Set by RequestRestartMusic and cleared by StopMusic and StartMusic.
        /// </summary>
        private bool m_requestRestartMusic;
        private AudioObject m_audioObject;
        /// <summary>
        /// Set only by StopMusic(true) and cleared only by RestartMusic(true); while set,
        /// PlayNextMusic plays nothing.
        /// </summary>
        private bool m_forceStop;

        /// <summary>
        /// The front-end state event gets its own UI object rather than the music object.
        /// </summary>
        private AudioObject m_FEStateAudioObject;
        private SoundEvent m_FEState = new SoundEvent();

		public MusicManager()
		{
            m_currentState = new MusicState();
            m_requestRestartMusic = false;
		}

        public void OnLevelStateFinishedInitialising()
        {      
           	LevelFlowSystem levelFlowSystem = LevelFlowSystem.Instance();
            
            // The outro handler is only added when the level flow is not a LevelFlowRace.
            LevelFlowRace levelFlowRace = levelFlowSystem.LevelFlow as LevelFlowRace;
            if (levelFlowRace == null)
            {
                levelFlowSystem.OnEnterOutro += new LevelFlowSystem.OnEnterStateDelegate( OnRaceFinish );
            }

            levelFlowSystem.OnEnterIntro += new LevelFlowSystem.OnEnterStateDelegate( OnEventIntro );
        }

        public void OnEventIntro()
        {
            StartMusic(MusicType.Race);
        }

        public void OnRaceFinish()
        {
            if ( LevelLoadingContext.Instance().LobbyType == ELobbyType.Tutorial )
            {
                StartMusic(MusicType.LoadingToRace);
            }
            else
            {
                StartMusic(MusicType.PostRace);
            }
        }

        // flow callbacks are added after reaching GameState level
        public void Initialise()
        {
            m_musicProperties = GameAssetSystem.GetAsset<AudioProperties>().MusicProperties;

            m_audioObject = AudioSystem.Instance().m_audioObjectManager.UseObject(AudioObjectCategory.Music);


            m_FEStateAudioObject = AudioSystem.Instance().m_audioObjectManager.UseObject(AudioObjectCategory.Ui);

            GameStateManager.Instance().GetGameState<GameStateLevel>().OnAfterFinishedActivating +=
                new Engine.GameState.Delegate( OnLevelStateFinishedInitialising );

            m_FEState.Link(m_FEStateAudioObject);

        }

        public void Update()
        {
            if (m_requestRestartMusic && !AudioSystem.Instance().m_bankManager.isBusy())
            {
                // Passing false leaves m_forceStop unchanged, and the forced StartMusic call
                // clears m_requestRestartMusic.
                RestartMusic(false);
            }
        }

        public void PlayNextMusic()
        {
            // A forced stop silences marker callbacks and StartMusic alike; the state is only
            // marked stopped.
            if (m_forceStop)
            {
                m_currentState.m_stopped = true;
                return;
            }
            m_currentState.m_stopped = false;
            bool play = true;
            if (m_currentState.m_type == MusicType.PostRace)
            {
                // Mid with FEMainStateEvent is the default, and it is the only outcome in Local
                // lobbies.
                FESwitchIndices switchChoosen = FESwitchIndices.Mid;

                var description = GameAssetSystem.GetAsset<AudioProperties>().FEMainStateEvent;
                if (LevelLoadingContext.Instance().LobbyType != ELobbyType.Local)
                {
                    GDEntrantObject entrant = EntrantSystem.Instance().LocalLeadEntrant;
                    LevelLoadingContext loadingContext = LevelLoadingContext.Instance();
                    LevelFlow levelFlow = LevelFlow.Instance();
                    int numEntrants = EntrantSystem.Instance().GetEntrantCount();

                    if (loadingContext.TeamsEnabled)
                    {
                        TeamManager.TeamID playerTeam = entrant.Team.ID;
                        // The opponent is whichever of TeamA or TeamB the player is not on, and a
                        // tied score keeps Mid.
                        TeamManager.TeamID opponentTeam = playerTeam == TeamManager.TeamID.TeamA ? TeamManager.TeamID.TeamB : TeamManager.TeamID.TeamA;
                        if (levelFlow.GetTeamScore(playerTeam) > levelFlow.GetTeamScore(opponentTeam))
                        {
                            switchChoosen = FESwitchIndices.High;
                            description = GameAssetSystem.GetAsset<AudioProperties>().FERockinStateEvent;
                        }
                        else if (levelFlow.GetTeamScore(playerTeam) < levelFlow.GetTeamScore(opponentTeam))
                        {
                            switchChoosen = FESwitchIndices.Low;
                            description = GameAssetSystem.GetAsset<AudioProperties>().FEChilledStateEvent;
                        }
                    }
                    else
                    {
                        int rank = levelFlow.GetEntrantRank(entrant);
                        // Example with 6 entrants: thresholds are ceil(1.5)=2 and ceil(3)=3, so
                        // rank below 2 gives High, rank 2 gives Mid, and rank 3 or more gives Low.
                        int firstQuartileThreshold = (int)Mathf.Ceil((float)numEntrants / 4.0f);
                        int medianThreshold = (int)Mathf.Ceil((float)numEntrants / 2.0f);
                        if (rank < firstQuartileThreshold)
                        {
                            switchChoosen = FESwitchIndices.High;
                            description = GameAssetSystem.GetAsset<AudioProperties>().FERockinStateEvent;
                        }
                        else if (rank >= medianThreshold)
                        {
                            switchChoosen = FESwitchIndices.Low;
                            description = GameAssetSystem.GetAsset<AudioProperties>().FEChilledStateEvent;
                        }
                    }
                }
                m_FEState.Description = new SoundEventDescription(description,
                                                                  null,
                                                                  CategoryType.Core,
                                                                  CategoryLevel.Vital);
                // Indexes the unshuffled array by FESwitchIndices, so SoundSwitchIds must hold at
                // least four entries in Main, High, Mid, Low order.
                m_currentState.m_soundSwitch.Set(m_currentState.m_shuffler.Array[(int)switchChoosen]);
                m_FEState.Play();
            }
            else if (m_currentState.m_shuffler.Count>0)
            {
                // Next advances the shuffle even when the picked switch ends up unused.
                SoundSwitchId soundSwitchId = m_currentState.m_shuffler.Next;
                // For non-Race types, once the switch holds a valid value it is kept and the event
                // is not replayed, so only Race music changes track on every marker.
                if (!(m_currentState.m_type == MusicType.Race) && m_currentState.m_soundSwitch.Value.IsValid())
                    play = false;
                if (play)
                    m_currentState.m_soundSwitch.Set(soundSwitchId);
            }
            // PostRace leaves play true, so its event is posted whenever its play id is valid.
            if (m_currentState.m_soundEvent.PlayEventId.IsValid() && play)
            {
                m_currentState.m_soundEvent.Play();
            }
        }

        private MusicState ComputeMusicState(MusicType musicType) // Heavy cpu operation
        {
            MusicProperties properties = m_musicProperties[(int)musicType];
            MusicState musicState = new MusicState();
            musicState.m_type = musicType;
            musicState.m_stopped = false;
            musicState.m_soundEvent = new SoundEvent(properties.SoundEventDescription);
            musicState.m_soundSwitch = new SoundSwitch(properties.SoundSwitchGroupId);
            musicState.m_shuffler = new Shuffler<SoundSwitchId>(properties.SoundSwitchIds);
            // Adds marker notifications so MusicCustomCallback can move to the next track.
            musicState.m_soundEvent.Flags |= (uint)AkCallbackType.AK_Marker;
            musicState.m_soundEvent.CustomCallback += new SoundEvent.CustomCallbackDelegate(MusicCustomCallback);
			return musicState;
        }

        // Called on AK thread on AK_Marker
        public void MusicCustomCallback(SoundEvent soudEvent, AkCallbackType type)
        {
            // Other types are ignored, including the AK_EndOfEvent that SoundEvent sends when a
            // post fails.
            if (type == AkCallbackType.AK_Marker)
            {
                PlayNextMusic();
            }
        }

        public void StopMusic(bool enforce)
        {
            if (enforce) m_forceStop = true;
            m_requestRestartMusic = false;
            // Music without a stop id is not stopped here but is still marked stopped.
            if (m_currentState.m_soundEvent.StopEventId.IsValid())
                m_currentState.m_soundEvent.Stop();
            m_currentState.m_stopped = true;
        }

        public void RestartMusic(bool enforce)
        {
            if (enforce) m_forceStop = false;
            if (m_currentState.m_type != null)
                StartMusic((MusicType) m_currentState.m_type, true);
        }
        
        public void RequestRestartMusic()
        {
            m_requestRestartMusic = true;
        }

        // Rembark on music
        public void StartMusic(MusicType musicType, bool force = false)
        {
            // Requesting the type that is already set does nothing unless force is passed.
            if (musicType == m_currentState.m_type && !force) return;
            m_requestRestartMusic = false;
        	MusicState newMusicState = ComputeMusicState(musicType);
            // When everything matches, the running event and switch are kept and only the type and
            // shuffler are replaced, so playback continues without a stop and restart.
            if (   newMusicState.m_soundEvent.PlayEventId.Equals(m_currentState.m_soundEvent.PlayEventId)
                && newMusicState.m_soundSwitch.Description.Equals(m_currentState.m_soundSwitch.Description)
                && newMusicState.m_soundEvent.StopEventId.Equals(m_currentState.m_soundEvent.StopEventId))
           {
            	SoundEvent soundEvent = m_currentState.m_soundEvent;
                SoundSwitch soundSwitch = m_currentState.m_soundSwitch;
                m_currentState = newMusicState;
                m_currentState.m_soundEvent = soundEvent;
                m_currentState.m_soundSwitch = soundSwitch;
            }
            else
            {
                // No stop is posted for music already marked stopped.
                if (m_currentState.m_soundEvent.StopEventId.IsValid() && !m_currentState.m_stopped)
                {
                    m_currentState.m_soundEvent.Stop();
                }
                // Old event and switch are detached before the new ones take the same music
                // object.
                m_currentState.m_soundEvent.Unlink();
                m_currentState.m_soundSwitch.Unlink();
                m_currentState = newMusicState;			// Register new music
                m_currentState.m_soundEvent.Link(m_audioObject);
                m_currentState.m_soundSwitch.Link(m_audioObject);
            }
            PlayNextMusic();
        }

        public MusicState GetCurrentState()
        {
            return m_currentState;
        }

        /// <summary>
        /// Positions in the MusicProperties switch array used for post-race switch selection.
        /// </summary>
        private enum FESwitchIndices : int
        {
            Main = 0,
            High = 1,
            Mid = 2,
            Low = 3,
        }
	}
}
