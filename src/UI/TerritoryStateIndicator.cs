/*
 * Drives the HUD widget for territory objectives. It tracks registered GDContraptionTerritory
 * objects and treats the first non-idle one as the active territory. Each _Update mirrors that
 * territory's state, scoring team, scorer count and activation countdown, plus both teams' clamped
 * scores. Team A and team B each have a TeamProperties block with their widgets and a small bar
 * animation state advanced by UpdateProgressBar. UpdateTeamColours sets the colours from the local
 * team and resets the cached target score and scoring state; until it runs, the target score used
 * as the clamp maximum is -1. Cached values limit text and colour writes to frames where something
 * changed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using Engine;
using Engine.UI;
using Gameplay;
using GameDesign;
using UI;

namespace UI
{
    // Used to show the current state of the territory in the user interface
    public class TerritoryStateIndicator : ObjectiveStateIndicator
    {
        /// <summary>
        /// One sprite per ETerritoryIndicatorState value, indexed by the enum's integer value in
        /// GetCurrentSprite.
        /// </summary>
        [Serializable]
        public class TerritoryStateSprites : EnumeratedProperties<ETerritoryIndicatorState, Sprite>
        {
            protected override Sprite CreateInstance(int enumIndex)
            {
                return new Sprite();
            }
        }
        
        /// <summary>
        /// Widgets and bar animation state for one team. m_state and m_stateTimer are runtime
        /// values advanced each update by UpdateProgressBar.
        /// </summary>
        [Serializable]
        private class TeamProperties
        {
            public enum EState
            {
                Inactive,
                Activating,
                Active,
                Deactivating
            }
            
            public void Validate()
            {
            }
            
            [SerializeField]
            public UiText m_scoreText;
            
            [SerializeField]
            public RectTransform m_barScalar;
            
            [SerializeField]
            public UiImage m_activeBar;
            
            [SerializeField]
            public UiImage m_scoringBar;
            
            /// <summary>
            /// Seconds for the bar to fill or drain completely; UpdateProgressBar divides the state
            /// timer by it.
            /// </summary>
            [SerializeField]
            public float m_activationAnimDuration = 0.3f;
            
            /// <summary>
            /// Six pips by default. UpdateScoringPips lights at most this many, so scorers beyond
            /// the array length are not shown.
            /// </summary>
            [SerializeField]
            public UiImageArray m_playerPips = new UiImageArray(6);
            
            [SerializeField]
            public UiImageArray m_colouredComponents = new UiImageArray(6);
            
            public EState m_state;
            public float m_stateTimer;
        }
        
#pragma warning disable 0649
        
        [SerializeField]
        private RectTransform m_rootTransform;
        
        [SerializeField]
        private TerritoryStateSprites m_stateSprites = new TerritoryStateSprites();
        
        [SerializeField]
        // Really a "TeamAProperties" but for the sake of serialization we're stuck with the old member
        // name.
        [FormerlySerializedAs("m_friendlyTeamProperties")]
        private TeamProperties m_teamAProperties = new TeamProperties();
        
        [SerializeField]
        [FormerlySerializedAs("m_enemyTeamProperties")]
        private TeamProperties m_teamBProperties = new TeamProperties();
        
        [SerializeField]
        protected UiImage m_mainPlayerPip;
        
        [SerializeField]
        protected Sprite m_neutralPipSprite;
        
        [SerializeField]
        protected Sprite m_scoringPipSprite;
        
        [SerializeField]
        private UiText m_activatingTimeText;
        
        [SerializeField]
        protected float m_scoringBarScale = 1.2f;
        
        [SerializeField]
        private Color m_neutralColor;
        
#pragma warning restore 0649
        
        /// <summary>
        /// Holds the last non-idle territory found. It is not cleared when every territory goes
        /// idle or is removed, so it keeps the previous one.
        /// </summary>
        protected GDContraptionTerritory m_activeTerritory;
        
        protected List<GDContraptionTerritory> m_territories = new List<GDContraptionTerritory>();
        
        private int m_cachedTargetScore = -1;
        private int m_cachedTeamAScore = -1;
        private int m_cachedTeamBScore = -1;
        private int m_cachedActivatingTimeRemaining = -1;
        /// <summary>
        /// Starts as eTeamA, so the first _Update seeing any other scoring state repaints the icon
        /// and main pip, even if UpdateTeamColours has not run.
        /// </summary>
        private GDContraptionTerritory.EScoringState m_cachedScoringState = GDContraptionTerritory.EScoringState.eTeamA;
        private bool m_cachedTerritoryActive = false;
        
        private TeamManager.TeamID m_localTeamId;
        
        
        public override void _SetActive(bool active)
        {
            // Hides by scaling the root to zero, leaving the GameObject's active state untouched.
            // The base behaviour is used only when no root is assigned.
            if (m_rootTransform != null)
            {
                m_rootTransform.localScale = (active ? Vector3.one : Vector3.zero);
            }
            else
            {
                base._SetActive(active);
            }
        }
        
        public override void UpdateTeamColours(bool isFriendly)
        {
            // NB. setting the colours per-object here in the UI, not on immutable objects in GDs
            TeamManager teamManager = TeamManager.Instance();
            m_localTeamId = teamManager.GetLocalTeamId();
            
            // Team A gets the friendly colour only when the local player is on team A, and the
            // enemy colour otherwise. Each component keeps its own alpha, so a component at alpha
            // 0.5 gets the team colour at 0.5.
            Color teamAColour = (m_localTeamId == TeamManager.TeamID.TeamA) ? teamManager.GetFriendlyTeamColor() : teamManager.GetEnemyTeamColor();
            
            int teamAComponents = m_teamAProperties.m_colouredComponents.Length;
            for (int i = 0; i < teamAComponents; ++i)
            {
                float alpha = m_teamAProperties.m_colouredComponents[ i ].color.a;
                teamAColour.a = alpha;
                m_teamAProperties.m_colouredComponents[ i ].color = teamAColour;
            }
            
            Color teamBColour = (m_localTeamId == TeamManager.TeamID.TeamB) ? teamManager.GetFriendlyTeamColor() : teamManager.GetEnemyTeamColor();
            
            int teamBComponents = m_teamBProperties.m_colouredComponents.Length;
            for (int i = 0; i < teamBComponents; ++i)
            {
                float alpha = m_teamBProperties.m_colouredComponents[ i ].color.a;
                teamBColour.a = alpha;
                m_teamBProperties.m_colouredComponents[ i ].color = teamBColour;
            }
            
            // Resets to the neutral look without consulting the active territory: the main pip is
            // hidden and both teams' pips are cleared. The next _Update repaints if scoring is not
            // neutral.
            m_cachedTargetScore = LevelLoadingContext.Instance().PointsLimit;
            m_cachedScoringState = GDContraptionTerritory.EScoringState.eNeutral;
            
            Color color = m_neutralColor;
            m_stateIcon.color = color;
            m_mainPlayerPip.transform.localScale = Vector3.zero;
            m_mainPlayerPip.color = color;
            
            bool teamScoring = false;
            bool territoryActive = false;
            UpdateScoringPips(m_teamAProperties, territoryActive, teamScoring);
            UpdateScoringPips(m_teamBProperties, territoryActive, teamScoring);
        }
        
        // Territory state updates
        public override void _Update()
        {
            if (m_territories != null)
            {
                // The first non-idle territory in registration order wins; later ones are not
                // checked.
                for (int i = 0, count = m_territories.Count; i < count; ++i)
                {
                    if (m_territories[ i ].CurrentState != GDContraptionTerritory.EState.eIdle)
                    {
                        m_activeTerritory = m_territories[ i ];
                        break;
                    }
                }
            }
            
            base._Update();
            
            bool teamAScoring = false;
            bool teamBScoring = false;
            bool territoryActive = false;
            bool territoryActivating = false;
            GDContraptionTerritory.EScoringState scoringState = GDContraptionTerritory.EScoringState.eNeutral;
            
            if (m_activeTerritory != null)
            {
                scoringState = m_activeTerritory.ScoringState;
                GDContraptionTerritory.EState territoryState = m_activeTerritory.CurrentState;
                territoryActive = (territoryState == GDContraptionTerritory.EState.eActive);
                territoryActivating = (territoryState == GDContraptionTerritory.EState.eActivating);
            }
            
            // Pips are reset only on the transition to inactive. While the territory is active,
            // they are refreshed every frame below.
            if (m_cachedTerritoryActive != territoryActive)
            {
                m_cachedTerritoryActive = territoryActive;
                if (territoryActive == false)
                {
                    bool teamScoring = false;
                    UpdateScoringPips(m_teamAProperties, territoryActive, teamScoring);
                    UpdateScoringPips(m_teamBProperties, territoryActive, teamScoring);
                }
            }
            
            if (scoringState != m_cachedScoringState)
            {
                m_cachedScoringState = scoringState;
                
                Vector3 pipScale = Vector3.zero;
                Color color = m_neutralColor;
                
                // Non-neutral scoring shows the main pip in the friendly or enemy colour,
                // depending on whether the scoring team is the local team.
                if (scoringState != GDContraptionTerritory.EScoringState.eNeutral)
                {
                    pipScale = Vector3.one;
                    bool friendlyScoring = IsFriendlyTeamScoring(scoringState);
                    
                    if (friendlyScoring)
                    {
                        color = TeamManager.Instance().GetFriendlyTeamColor();
                    }
                    else
                    {
                        color = TeamManager.Instance().GetEnemyTeamColor();
                    }
                }
                
                m_stateIcon.color = color;
                
                m_mainPlayerPip.transform.localScale = pipScale;
                m_mainPlayerPip.color = color;
            }
            
            if (territoryActive)
            {
                teamAScoring = m_cachedScoringState == GDContraptionTerritory.EScoringState.eTeamA;
                UpdateScoringPips( m_teamAProperties, territoryActive, teamAScoring );
                
                teamBScoring = m_cachedScoringState == GDContraptionTerritory.EScoringState.eTeamB;
                UpdateScoringPips( m_teamBProperties, territoryActive, teamBScoring );
            }
            
            // The countdown shows whole seconds remaining plus one: 2.4 s truncates to 2 and shows
            // "3", and the final second reads "1". Outside activation, the text is cleared every
            // frame.
            if (territoryActivating)
            {
                int activatingTimeRemaining = (int)(m_activeTerritory.ActivatingTimeRemaining);
                if (activatingTimeRemaining != m_cachedActivatingTimeRemaining)
                {
                    m_cachedActivatingTimeRemaining = activatingTimeRemaining;
                    m_activatingTimeText.text = (activatingTimeRemaining + 1).ToString();
                }
            }
            else
            {
                m_activatingTimeText.text = string.Empty;
            }
            
            int teamAScore = 0;
            int teamBScore = 0;
            
            var flow = LevelFlow.Instance();
            
            if (flow != null)
            {
                // Scores are clamped to the range 0 to the target. With PointsLimit 100 and a team
                // score of 130, 100 is shown.
                teamAScore = GenericUtils.Clamp(flow.GetTeamScore( TeamManager.TeamID.TeamA ), 0, m_cachedTargetScore);
                teamBScore = GenericUtils.Clamp(flow.GetTeamScore( TeamManager.TeamID.TeamB ), 0, m_cachedTargetScore);
            }
            
            if (m_cachedTeamAScore != teamAScore)
            {
                m_cachedTeamAScore = teamAScore;
                
                if (m_teamAProperties.m_scoreText != null)
                {
                    m_teamAProperties.m_scoreText.text = teamAScore.ToString();
                }
            }
            
            if (m_cachedTeamBScore != teamBScore)
            {
                m_cachedTeamBScore = teamBScore;
                
                if (m_teamBProperties.m_scoreText != null)
                {
                    m_teamBProperties.m_scoreText.text = teamBScore.ToString();
                }
            }
            
            // Each team's own scoring flag and the other team's flag are passed in that order, so
            // a bar only grows while the opposing team isn't scoring.
            UpdateProgressBar(m_teamAProperties, territoryActive, teamAScoring, teamBScoring);
            UpdateProgressBar(m_teamBProperties, territoryActive, teamBScoring, teamAScoring);
        }
        
        // Use state to decide which sprite to use for state icon
        protected override Sprite GetCurrentSprite()
        {
            // Defaults to the Inactive sprite. Only an eActive territory switches to Active
            // (neutral scoring), TeamAOwned or TeamBOwned; any scoring state that is neither
            // neutral nor team A maps to team B.
            Sprite sprite = m_stateSprites[ (int)(ETerritoryIndicatorState.Inactive) ];
            
            if (m_activeTerritory != null && m_activeTerritory.CurrentState == GDContraptionTerritory.EState.eActive)
            {
                GDContraptionTerritory.EScoringState scoringState = m_activeTerritory.ScoringState;
                
                if (scoringState == GDContraptionTerritory.EScoringState.eNeutral)
                {
                    sprite = m_stateSprites[ (int)(ETerritoryIndicatorState.Active) ];
                }
                else if (scoringState == GDContraptionTerritory.EScoringState.eTeamA)
                {
                    sprite = m_stateSprites[ (int)(ETerritoryIndicatorState.TeamAOwned) ];
                }
                else
                {
                    sprite = m_stateSprites[ (int)(ETerritoryIndicatorState.TeamBOwned) ];
                }
            }
            
            return sprite;
        }
        
        protected override bool GetActive()
        {
            // The indicator counts as active only while the current level flow is a
            // LevelFlowTerritory.
            LevelFlowTerritory territoryFlow = LevelFlow.Instance() as LevelFlowTerritory;
            return (territoryFlow != null);
        }
        
        public void AddTerritoryObject(GDContraptionTerritory territory)
        {
            // Duplicates are not checked, so a territory added twice needs two removals.
            m_territories.Add(territory);
        }
        
        public void RemoveTerritoryObject(GDContraptionTerritory territory)
        {
            // Removes only the first matching entry; a territory that was never registered is
            // ignored.
            int i = 0;
            int count = m_territories.Count;
            
            for (; i < count; ++i)
            {
                if (m_territories[ i ] == territory)
                {
                    break;
                }
            }
            
            if (i < count)
            {
                m_territories.RemoveAt(i);
            }
        }
        
        private bool IsFriendlyTeamScoring( GDContraptionTerritory.EScoringState scoringState )
        {
            // Uses m_localTeamId as cached by UpdateTeamColours; before that call it holds the
            // enum's default value.
            return ((scoringState == GDContraptionTerritory.EScoringState.eTeamA &&
                     m_localTeamId == TeamManager.TeamID.TeamA)
                 || (scoringState == GDContraptionTerritory.EScoringState.eTeamB &&
                     m_localTeamId == TeamManager.TeamID.TeamB));
        }
        
        private void UpdateProgressBar( TeamProperties teamProperties, bool active, bool teamScoring, bool enemyScoring )
        {
            float progress = 0.0f;
            
            // Inactive holds the bar empty and Active holds it full. Those two states only start a
            // transition, so the bar begins moving from the next call.
            switch (teamProperties.m_state)
            {
                case TeamProperties.EState.Inactive:
                    if( active && !enemyScoring )
                    {
                        teamProperties.m_state = TeamProperties.EState.Activating;
                        teamProperties.m_stateTimer = 0.0f;
                    }
                    break;
                
                case TeamProperties.EState.Active:
                    if( !active || enemyScoring )
                    {
                        teamProperties.m_state = TeamProperties.EState.Deactivating;
                        teamProperties.m_stateTimer = 0.0f;
                    }
                    
                    progress = 1;
                    break;
                
                case TeamProperties.EState.Activating:
                {
                    teamProperties.m_stateTimer += Time.deltaTime;
                    // t is the elapsed fraction of the animation, clamped to 0..1. Reversing
                    // mid-way sets the timer to (1 - t) * duration so the bar keeps its width.
                    // With duration 0.3 and timer 0.09 (t 0.3), a reversal sets the timer to 0.21;
                    // Deactivating then yields 1 - 0.7 = 0.3.
                    float t = GenericUtils.Clamp( teamProperties.m_stateTimer / teamProperties.m_activationAnimDuration, 0, 1 );
                    
                    if( t >= 1.0f )
                    {
                        teamProperties.m_state = TeamProperties.EState.Active;
                    }
                    else if( !active || enemyScoring )
                    {
                        teamProperties.m_stateTimer = (1-t) * teamProperties.m_activationAnimDuration;
                        teamProperties.m_state = TeamProperties.EState.Deactivating;
                    }
                    
                    progress = t;
                    break;
                }
                
                case TeamProperties.EState.Deactivating:
                {
                    teamProperties.m_stateTimer += Time.deltaTime;
                    float t = GenericUtils.Clamp( teamProperties.m_stateTimer / teamProperties.m_activationAnimDuration, 0, 1 );
                    
                    if( t >= 1.0f )
                    {
                        teamProperties.m_state = TeamProperties.EState.Inactive;
                    }
                    else if( active && !enemyScoring )
                    {
                        teamProperties.m_stateTimer = (1-t) * teamProperties.m_activationAnimDuration;
                        teamProperties.m_state = TeamProperties.EState.Activating;
                    }
                    
                    progress = (1-t);
                    break;
                }
            }
            
            // Only the x scale changes, so the bar grows and shrinks horizontally.
            Vector3 barScale = teamProperties.m_barScalar.localScale;
            barScale.x = progress;
            teamProperties.m_barScalar.localScale = barScale;
            
            // Display scoring bar if appropriate
            if( teamScoring )
            {
                teamProperties.m_activeBar.transform.localScale   = Vector3.zero;
                teamProperties.m_scoringBar.transform.localScale = Vector3.one;
            }
            else
            {
                teamProperties.m_activeBar.transform.localScale   = Vector3.one;
                teamProperties.m_scoringBar.transform.localScale = Vector3.zero;
            }
        }
        
        private void UpdateScoringPips( TeamProperties teamProperties, bool territoryActive, bool scoringTeam )
        {
            // ScorerCount is read only when the territory is active and this team scores. Callers
            // pass territoryActive true only when m_activeTerritory is set.
            int pipsToTurnOn = 0;
            
            if (territoryActive && scoringTeam)
            {
                pipsToTurnOn = m_activeTerritory.ScorerCount;
            }
            
            // Example: with six pips and a scoring team of 2 scorers, pips 0 and 1 get the scoring
            // sprite and 2 to 5 the neutral one. When the territory is inactive, every pip is
            // scaled to zero.
            Vector3 scale = territoryActive ? Vector3.one : Vector3.zero;
            int count = teamProperties.m_playerPips.Length;
            
            for( int i = 0; i < count; ++i )
            {
                teamProperties.m_playerPips[i].transform.localScale = scale;
                
                if( i < pipsToTurnOn )
                {
                    teamProperties.m_playerPips[i].sprite = m_scoringPipSprite;
                }
                else
                {
                    teamProperties.m_playerPips[i].sprite = m_neutralPipSprite;
                }
            }
        }
        
        /// <summary>
        /// These values index m_stateSprites, so reordering them changes which serialized sprite
        /// each state uses.
        /// </summary>
        public enum ETerritoryIndicatorState
        {
            Inactive,
            Active,
            TeamAOwned,
            TeamBOwned
        }
    }
}
