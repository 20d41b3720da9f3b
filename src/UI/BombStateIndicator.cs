/*
 * Drives a HUD marker for a bomb-delivery objective. Awake caches the horizontal track from the
 * left and right anchor objects, so it must run before _Update. Each _Update then reads the
 * objective object's state and the LevelFlowBombDelivery team progress and scores. From these it
 * slides the bomb marker along the track, swaps and tints the foreground and background sprites,
 * toggles the respawn ring and fill, shows or fades the countdown, and refreshes per-team score
 * texts and progress bars. GetStateSpriteProperties picks one sprite entry per frame, and both the
 * base class icon and the tinting use that entry. Cached values limit text and colour writes to
 * frames where something changed.
 */
using Engine;
using Engine.UI;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Gameplay;
using System;
using GameDesign;

namespace UI
{
    //-----------------------------------------------------------------------
    public class BombStateIndicator : ObjectiveStateIndicator
    {
        //-------------------------------------------------------------------
        #region Inner Types

        public enum EBombIndicatorState
        {
            /// <summary>
            /// Each value is cast to int and used as the index into m_stateSprites, so the order of
            /// these members must match the entries authored in the inspector.
            /// </summary>
            Spawning = 0,
            InBase,
            Dropped,
            MovingLeft,
            MovingRight,
            CountingDown,
            Exploding,
        }

        /// <summary>
        /// Flags tested with a bitwise AND in _Update: Foreground tints the state icon, Background
        /// tints the background icon, Both does both, None leaves both neutral.
        /// </summary>
        [System.Flags]
        public enum ESpriteColourType
        {
            None        = 0,
            Foreground  = (1<<0),
            Background  = (1<<1),
            Both        = (Foreground | Background),
        }
        
        /// <summary>
        /// One authored entry per indicator state, pairing the sprites to show with the rule for
        /// which of them take the team colour.
        /// </summary>
        [Serializable]
        public class StateSpriteProperties
        {
            [SerializeField]
            public Sprite m_foregroundSprite;
            [SerializeField]
            public Sprite m_backgroundSprite;
            [SerializeField]
            public ESpriteColourType m_colourState = ESpriteColourType.None;
        }

        /// <summary>
        /// Holds one StateSpriteProperties per EBombIndicatorState value, indexed by the cast enum
        /// value.
        /// </summary>
        [Serializable]
        public class BombStateSprites : EnumeratedProperties<EBombIndicatorState, StateSpriteProperties>
        {
            //---------------------------------------------------------------
            protected override StateSpriteProperties CreateInstance(int enumIndex)
            {
                // Returns an entry with no sprites and no tinting, whatever index is asked for.
                return new StateSpriteProperties();
            }
        }
        
        /// <summary>
        /// Per-team widgets. UpdateTeamColours tints m_colouredComponents, and _Update writes
        /// m_scoreText and the x scale of m_progressBar.
        /// </summary>
        [Serializable]
        private class TeamProperties
        {
            [SerializeField]
            public GameObject m_progressBar;

            [SerializeField]
            public UiText m_scoreText;

            [SerializeField]
            public UiImageArray m_colouredComponents = new UiImageArray(0);

            //---------------------------------------------------------------
            public void Validate()
            {
            }
        }

        /// <summary>
        /// m_animRoot is the object moved along the track, while m_animLeft and m_animRight only
        /// supply the x positions read in Awake. m_bombText shows the countdown, and
        /// m_backgroudIcon shows the background sprite of the current entry.
        /// </summary>
        [Serializable]
        private class SpriteAnimProperties
        {
            [SerializeField]
            public GameObject m_animRoot;

            [SerializeField]
            public GameObject m_animLeft;

            [SerializeField]
            public GameObject m_animRight;

            [SerializeField]
            public UiText m_bombText;

            [SerializeField]
            public UiImage m_backgroudIcon;

            //---------------------------------------------------------------
            public void Validate()
            {
            }
        }

        #endregion
        #region Variables

        /// <summary>
        /// Unity loads values saved under the name m_friendlyTeamProperties into this field, so
        /// existing scene data keeps working.
        /// </summary>
        [FormerlySerializedAs("m_friendlyTeamProperties")]
        [SerializeField]
        private TeamProperties              m_teamAProperties = new TeamProperties();

        /// <summary>
        /// Same as above, for values saved under m_enemyTeamProperties.
        /// </summary>
        [FormerlySerializedAs("m_enemyTeamProperties")]
        [SerializeField]
        private TeamProperties              m_teamBProperties = new TeamProperties();

        [Tooltip("The sprites to display for each state")]
        [SerializeField]
        private BombStateSprites            m_stateSprites;
        
        [SerializeField]
        private SpriteAnimProperties        m_spriteAnim = new SpriteAnimProperties();

        [SerializeField]
        protected UiImage                   m_respawnFill = null;
        
        [SerializeField]
        protected UiImage                   m_respawnRing = null;

        [SerializeField]
        private Color                       m_neutralColour = new Color();

        /// <summary>
        /// Both ends of the track, set in Awake from the anchors' anchoredPosition.x. Each end
        /// stays 0 when its anchor is not a RectTransform.
        /// </summary>
        private float                       m_minSpriteOffset = 0.0f;
        private float                       m_maxSpriteOffset = 0.0f;

        /// <summary>
        /// Starts null, so the tint block runs on the first frame that chooses a non-null entry.
        /// </summary>
        private StateSpriteProperties       m_cachedSpriteProperties = null;
        /// <summary>
        /// -1 marks that no countdown text has been written. It is reset to -1 whenever the
        /// countdown stops.
        /// </summary>
        private int                         m_cachedBombTimeRemaining = -1;
        /// <summary>
        /// -1 differs from a score of 0, so the first frame with a score text writes it.
        /// </summary>
        private int                         m_cachedTeamAScore = -1;
        private int                         m_cachedTeamBScore = -1;

        /// <summary>
        /// Starts at the enum's zero value. The respawn ring is only toggled when the state differs
        /// from this, so until then it keeps the hidden state set in Awake.
        /// </summary>
        private GDContraptionObjectiveObject.EState m_cachedOjectiveState;
        #endregion
        //---------------------------------------------------------------
        #region Overrides

        //-----------------------------------------------------------------------
        public override void UpdateTeamColours( bool isFriendly )
        {
            // Colours are fixed by team ID here: TeamA widgets always get the TeamA colour and
            // TeamB widgets the TeamB colour, whatever isFriendly is.
            Gameplay.TeamManager teamManager = Gameplay.TeamManager.Instance();

            //friendly properties ...
            Color friendlyColor = teamManager.GetTeam(Gameplay.TeamManager.TeamID.TeamA).GetColor();
            // Only RGB comes from the team colour. Each image keeps its own alpha, so authored
            // transparency survives a recolour.
            for (int componentInd = 0, componentCount = this.m_teamAProperties.m_colouredComponents.Length; componentInd < componentCount; ++componentInd)
            {
                float componentAlpha = this.m_teamAProperties.m_colouredComponents[componentInd].color.a;
                friendlyColor.a = componentAlpha;
                this.m_teamAProperties.m_colouredComponents[componentInd].color = friendlyColor;
            }

            //enemy properties...
            Color enemyColor = teamManager.GetTeam(Gameplay.TeamManager.TeamID.TeamB).GetColor();
            for (int componentInd = 0, componentCount = this.m_teamBProperties.m_colouredComponents.Length; componentInd < componentCount; ++componentInd)
            {
                float componentAlpha = this.m_teamBProperties.m_colouredComponents[componentInd].color.a;
                enemyColor.a = componentAlpha;
                this.m_teamBProperties.m_colouredComponents[componentInd].color = enemyColor;
            }
        }

        //-----------------------------------------------------------------------
        public override void Awake()
        {
            // The base Awake clears and hides the state icon before the track range is cached
            // below.
            base.Awake();

            this.m_spriteAnim.Validate();
            this.m_teamAProperties.Validate();
            this.m_teamBProperties.Validate();

            //cache the sprite ranges
            this.m_minSpriteOffset = 0.0f;
            RectTransform leftTransform = this.m_spriteAnim.m_animLeft.transform as RectTransform;
            if(leftTransform != null)
            {
                this.m_minSpriteOffset = leftTransform.anchoredPosition.x;
            }
            this.m_maxSpriteOffset = 0.0f;
            RectTransform rightTransform = this.m_spriteAnim.m_animRight.transform as RectTransform;
            if(rightTransform != null)
            {
                this.m_maxSpriteOffset = rightTransform.anchoredPosition.x;
            }

            if(this.m_respawnRing != null)
            {
                // The ring starts hidden. _Update only shows it once the objective state changes
                // to eRespawning.
                this.m_respawnRing._SetActive(false);
            }

        }
        //-----------------------------------------------------------------------
        public override void _Update()
        {
            base._Update();

            // With no objective object, nothing below runs and every widget keeps its last values.
            if(this.m_objectiveObject != null)
            {
                GDContraptionObjectiveObject.EState objectState = this.m_objectiveObject.CurrentState;

                // The as-cast gives null in any other level flow. Team A progress then stays 0,
                // team B shows 1, and the progress bars are left untouched further down.
                LevelFlowBombDelivery levelFlow = Gameplay.LevelFlow.Instance() as LevelFlowBombDelivery;

                BombStateIndicator.StateSpriteProperties spriteProperties = this.GetStateSpriteProperties();

                float teamAProgress = 0.0f;
                if(levelFlow != null)
                {
                    teamAProgress = levelFlow.GetTeamProgress(Gameplay.TeamManager.TeamID.TeamA);
                }

                // The two progress values always sum to 1. For example, team A at 0.3 gives team B
                // 0.7.
                float teamBProgress = 1.0f - teamAProgress;

                //sprite anim updates....
                if(this.m_spriteAnim.m_animRoot != null)
                {
                    // Only x is replaced, so the marker keeps its authored vertical position.
                    float spriteOffset = this.GetSpriteOffset(teamAProgress);
                    RectTransform animRootTransform = this.m_spriteAnim.m_animRoot.transform as RectTransform;
                    Vector2 animPos = animRootTransform.anchoredPosition;
                    animPos.x = spriteOffset;
                    animRootTransform.anchoredPosition = animPos;
                }

                //check for sprite states and colours changes...
                if(this.m_cachedSpriteProperties != spriteProperties)
                {
                    this.m_cachedSpriteProperties = spriteProperties;
                    if(this.m_stateIcon != null && spriteProperties != null)
                    {
                        // Foreground tint: the team colour from GetCurrentColor with the icon's
                        // current alpha kept.
                        if((spriteProperties.m_colourState & BombStateIndicator.ESpriteColourType.Foreground) == BombStateIndicator.ESpriteColourType.Foreground)
                        {
                            Color iconCol = this.m_stateIcon.color;
                            float iconAlpha = iconCol.a;
                            iconCol = this.GetCurrentColor();
                            iconCol.a = iconAlpha;
                            this.m_stateIcon.color = iconCol;
                        }
                        else
                        {
                            // This writes the icon's alpha into m_neutralColour itself. Later uses
                            // of the neutral colour, including the background and GetCurrentColor,
                            // carry that alpha.
                            this.m_neutralColour.a = this.m_stateIcon.color.a;
                            this.m_stateIcon.color = this.m_neutralColour;
                        }
                    }

                    if(this.m_spriteAnim.m_backgroudIcon != null)
                    {
                        // A state without a background sprite hides the background icon instead of
                        // showing a stale sprite.
                        if(spriteProperties != null && spriteProperties.m_backgroundSprite != null)
                        {
                            this.m_spriteAnim.m_backgroudIcon._SetActive(true);
                            this.m_spriteAnim.m_backgroudIcon.sprite = spriteProperties.m_backgroundSprite;
                            // Unlike the foreground, the background takes the team colour's own
                            // alpha.
                            if((spriteProperties.m_colourState & BombStateIndicator.ESpriteColourType.Background) == BombStateIndicator.ESpriteColourType.Background)
                            {
                                Color backCol = this.m_spriteAnim.m_backgroudIcon.color;
                                backCol = this.GetCurrentColor();
                                this.m_spriteAnim.m_backgroudIcon.color = backCol;
                            }
                            else
                            {
                                this.m_spriteAnim.m_backgroudIcon.color = this.m_neutralColour;
                            }
                        }
                        else
                        {
                            this.m_spriteAnim.m_backgroudIcon._SetActive(false);
                        }
                    }
                }

                // Update respawn ui
                if(this.m_cachedOjectiveState != objectState)
                {
                    this.m_cachedOjectiveState = objectState;
                    bool respawning = false;
                    if(objectState == GDContraptionObjectiveObject.EState.eRespawning)
                    {
                        respawning = true;
                    }
                    if(this.m_respawnRing != null)
                    {
                        this.m_respawnRing._SetActive(respawning);
                    }
                }

                // Update respawn ui
                if(this.m_respawnFill != null)
                {
                    // The fill is RespawnTween while respawning and the tween is positive,
                    // otherwise 0. For example, a tween of 0.4 fills 40 percent.
                    float respawnRatio = 0.0f;
                    if (objectState == GDContraptionObjectiveObject.EState.eRespawning)
                    {
                        float respawnTween = this.m_objectiveObject.RespawnTween;
                        if (respawnTween > 0.0f)
                        {
                            respawnRatio = respawnTween;
                        }
                    }
                    this.m_respawnFill.fillAmount = respawnRatio;
                }

                //scoring ...
                if (this.m_spriteAnim.m_bombText != null)
                {
                    GDContraptionObjectiveBomb bombObject = this.m_objectiveObject as GDContraptionObjectiveBomb;
                    // The countdown shows only while the bomb's scoring state is not idle.
                    // Otherwise the text is cleared and the cache reset so the next countdown
                    // writes its first value.
                    if(bombObject != null && bombObject.ScoringState != GDContraptionObjectiveBomb.EScoringState.eIdle)
                    {
                        float bombSecondsRemaining = bombObject.GetCurrentTimerValue();
                        if(this.m_cachedBombTimeRemaining != bombSecondsRemaining)
                        {
                            // Truncated to whole seconds. For example, 4.7 seconds shows "4".
                            this.m_cachedBombTimeRemaining = (int)bombSecondsRemaining;
                            this.m_spriteAnim.m_bombText.text = this.m_cachedBombTimeRemaining.ToString();
                        }

                        Color textCol = this.m_spriteAnim.m_bombText.color;
                        // While fading out, alpha falls as the tween rises. For example, a tween
                        // of 0.25 gives alpha 0.75. In every other scoring state the alpha is put
                        // back to 1.
                        if(bombObject.ScoringState == GDContraptionObjectiveBomb.EScoringState.eFadingOut)
                        {
                            textCol.a = 1.0f - bombObject.ScoringStateTween;
                        }
                        else
                        {
                            if(this.m_spriteAnim.m_bombText.color.a < 1.0f)
                            {
                                textCol.a = 1.0f;
                            }
                        }
                        this.m_spriteAnim.m_bombText.color = textCol;
                    }
                    else
                    {
                        this.m_cachedBombTimeRemaining = -1;
                        this.m_spriteAnim.m_bombText.text = string.Empty;
                    }
                }

                if(this.m_teamAProperties.m_scoreText != null)
                {
                    // GetTeamScore returns 0 outside a bomb-delivery level flow, so the text then
                    // reads "0".
                    int teamAScore = this.GetTeamScore(Gameplay.TeamManager.TeamID.TeamA);
                    if(teamAScore != this.m_cachedTeamAScore)
                    {
                        this.m_cachedTeamAScore = teamAScore;
                        this.m_teamAProperties.m_scoreText.text = m_cachedTeamAScore.ToString();
                    }
                }

                if (this.m_teamBProperties.m_scoreText != null)
                {
                    int teamBScore = this.GetTeamScore(Gameplay.TeamManager.TeamID.TeamB);
                    if (this.m_cachedTeamBScore != teamBScore)
                    {
                        this.m_cachedTeamBScore = teamBScore;
                        this.m_teamBProperties.m_scoreText.text = this.m_cachedTeamBScore.ToString();
                    }
                }

                // Bars scale on x only, using the same complementary values as the marker. For
                // example, team A at 0.3 scales team A's bar to 0.3 and team B's to 0.7.
                if(levelFlow != null)
                {
                    if(this.m_teamAProperties.m_progressBar != null)
                    {
                        Vector3 barScale = this.m_teamAProperties.m_progressBar.transform.localScale;
                        barScale.x = teamAProgress;
                        this.m_teamAProperties.m_progressBar.transform.localScale = barScale;
                    }

                    if (this.m_teamBProperties.m_progressBar != null)
                    {
                        Vector3 barScale = this.m_teamBProperties.m_progressBar.transform.localScale;
                        barScale.x = teamBProgress;
                        this.m_teamBProperties.m_progressBar.transform.localScale = barScale;
                    }
                }
            }
        }
        //-----------------------------------------------------------------------
        protected override Sprite GetCurrentSprite()
        {
            // Gives the base class the foreground sprite of the same entry _Update tints. No entry
            // gives null, which hides the icon.
            BombStateIndicator.StateSpriteProperties spriteProperties = this.GetStateSpriteProperties();
            return spriteProperties != null ? spriteProperties.m_foregroundSprite : null;
        }
        //-----------------------------------------------------------------------
        protected override bool IsAbandonedAnimActive()
        {
            // The abandoned animation is suppressed for any objective that is not a bomb, and
            // while a countdown runs. Otherwise the base rule applies.
            GDContraptionObjectiveBomb bombObject = this.m_objectiveObject as GDContraptionObjectiveBomb;
            if(bombObject == null || bombObject.ScoringState != GDContraptionObjectiveBomb.EScoringState.eIdle)
            {
                return false;
            }
            return base.IsAbandonedAnimActive();
        }

        #endregion
        //---------------------------------------------------------------
        #region Utils
        
        //-----------------------------------------------------------------------
        private int GetTeamScore(Gameplay.TeamManager.TeamID teamId)
        {
            int score = 0;
            // Returns 0 when the current level flow is not bomb delivery.
            LevelFlowBombDelivery levelFlow = Gameplay.LevelFlow.Instance() as LevelFlowBombDelivery;
            if(levelFlow != null)
            {
                score = levelFlow.GetTeamScore(teamId);
            }
            return score;
        }
        
        //-----------------------------------------------------------------------
        private float GetSpriteOffset(float teamAProgress)
        {
            // The offset is 0 unless both anchors are assigned. Otherwise it lerps across the
            // track by the fractional part of team A's progress. For example, with a track of -100
            // to 100, progress 0.25 gives -100 + 0.25 * 200 = -50. A progress of exactly 1.0 gives
            // a fraction of 0 and so the left end.
            float offset = 0.0f;
            if (this.m_spriteAnim.m_animLeft != null && this.m_spriteAnim.m_animRight != null)
            {
                // This bit requires some knowlage about the usage of this class
                // Team B and Team A flip with the scoring, it works as we are usually assigned to Team B
                // If teams are assigned  the other way round then we need to use a different progress value
                // And i got lost trying to work out the best way to write that
                float spriteProgress = 0.5f;

                // I know the below looks like they do nothing but the int codts will truncate it
                spriteProgress = teamAProgress - (int)teamAProgress;
                offset = this.m_minSpriteOffset + spriteProgress * (this.m_maxSpriteOffset - this.m_minSpriteOffset);
            }

            return offset;
        }

        //-----------------------------------------------------------------------
        private Color GetCurrentColor()
        {
            // m_objectiveObject must be non-null; _Update only calls this after checking. Any
            // affiliation other than eTeamA or eTeamB gives the neutral colour.
            Color col = this.m_neutralColour;

            switch(this.m_objectiveObject.GetCurrentTeamAffiliation())
            {
                case GDContraptionObjectiveObject.ETeamAffiliation.eTeamA:
                col = Gameplay.TeamManager.Instance().GetTeam(Gameplay.TeamManager.TeamID.TeamA).GetColor();
                break;
                
                case GDContraptionObjectiveObject.ETeamAffiliation.eTeamB:
                col = Gameplay.TeamManager.Instance().GetTeam(Gameplay.TeamManager.TeamID.TeamB).GetColor();
                break;
            }

            return col;
        }

        //-----------------------------------------------------------------------
        private StateSpriteProperties GetStateSpriteProperties()
        {
            // Priority order: a running countdown, then a carried bomb, then abandoned, in base,
            // respawning, and anything else as Exploding. m_objectiveObject must be non-null here.
            StateSpriteProperties spriteProperties = null;

            // Update the icon state
            GDContraptionObjectiveObject.EState objectState = this.m_objectiveObject.CurrentState;

            // Ticking bomb has the highest priority
            GDContraptionObjectiveBomb bombObject = (this.m_objectiveObject as GDContraptionObjectiveBomb);
            if (bombObject != null && bombObject.ScoringState != GDContraptionObjectiveBomb.EScoringState.eIdle)
            {
                spriteProperties = this.m_stateSprites[(int)BombStateIndicator.EBombIndicatorState.CountingDown];
            }
            else if (this.m_objectiveObject.Courrier != null)
            {
                // A TeamA courier shows MovingRight and any other team's courier MovingLeft, so
                // the arrow follows which team holds the bomb.
                if (this.m_objectiveObject.Courrier.Team.ID == Gameplay.TeamManager.TeamID.TeamA)
                {
                    spriteProperties = this.m_stateSprites[(int)BombStateIndicator.EBombIndicatorState.MovingRight];
                }
                else
                {
                    spriteProperties = this.m_stateSprites[(int)BombStateIndicator.EBombIndicatorState.MovingLeft];
                }
            }
            else if (objectState == GDContraptionObjectiveObject.EState.eAbandoned)
            {
                spriteProperties = this.m_stateSprites[(int)BombStateIndicator.EBombIndicatorState.Dropped];
            }
            else if (objectState == GDContraptionObjectiveObject.EState.eInBase)
            {
                spriteProperties = this.m_stateSprites[(int)BombStateIndicator.EBombIndicatorState.InBase];
            }
            else if (objectState == GDContraptionObjectiveObject.EState.eRespawning)
            {
                spriteProperties = this.m_stateSprites[(int)BombStateIndicator.EBombIndicatorState.Spawning];
            }
            else
            {
                // Every state not matched above, such as eUninitialised, falls through to the
                // Exploding entry.
                spriteProperties = this.m_stateSprites[(int)BombStateIndicator.EBombIndicatorState.Exploding];
            }
            
            return spriteProperties;
        }

        #endregion
    }
}
