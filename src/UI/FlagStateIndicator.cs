/*
 * Shows a capture-the-flag objective for one team. The base class swaps the state icon from
 * GetCurrentSprite, and this class writes the team's score and slides the flag marker between its
 * starting position and an end marker. SetObjectiveObject chooses the team ID from the object's
 * affiliation and clears the caches. Awake records both x positions, which GetCurrentOffset uses
 * to map the LevelFlowCaptureTheFlag progress tween onto the track. With no objective set, the
 * score shows 0 and the marker returns to its start.
 */
using UnityEngine;
using Engine.UI;
using System;
using Engine;
using Gameplay;
using System.Text;
using UnityEngine.Serialization;

namespace UI
{
    public class FlagStateIndicator : ObjectiveStateIndicator
    {
        //-------------------------------------------------------------------
        #region Inner Types

        public enum EFlagIndicatorState
        {
            /// <summary>
            /// Cast to int and used as indices into m_flagStateSprites, so the order must match the
            /// authored entries.
            /// </summary>
            Respawning = 0,
            InBase,
            InTransit,
            Dropped
        }

        //-------------------------------------------------------------------
        [Serializable]
        public class FlagStateSprites : Engine.EnumeratedProperties<EFlagIndicatorState, Sprite>
        {
            //---------------------------------------------------------------
            protected override UnityEngine.Sprite CreateInstance(int enumIndex)
            {
                return new Sprite();
            }
        }

        #endregion
        #region Variables

        [SerializeField]
        protected UiText m_scoreText = null;

        [Tooltip("The null object that contains the flag icon, will be moved in code based on object state")]
        [SerializeField]
        protected GameObject m_animRoot = null;

        [Tooltip("A null node that marks the end of the animation track")]
        [SerializeField]
        protected GameObject m_endPosition = null;

        [Tooltip("The sprites to display for each flag state")]
        [SerializeField]
        private FlagStateSprites m_flagStateSprites = new FlagStateSprites();

        [SerializeField]
        protected UiImageArray m_colouredComponents = new UiImageArray(3);

        /// <summary>
        /// The -1 values differ from any real first value, so the first frame writes the text and
        /// position. SetObjectiveObject resets them for the same reason.
        /// </summary>
        int m_cacheScore = -1;
        float m_cachedOffset = -1.0f;

        /// <summary>
        /// Any affiliation other than eTeamA selects TeamB, including unaffiliated objects.
        /// </summary>
        protected Gameplay.TeamManager.TeamID m_teamId = Gameplay.TeamManager.TeamID.TeamB;
        /// <summary>
        /// Both positions are anchored positions captured in Awake. They stay zero when the nodes
        /// are missing or are not RectTransforms.
        /// </summary>
        protected Vector2 m_startingPosition = new Vector2();
        protected Vector2 m_cachedEndPosition = new Vector2();

        /// <summary>
        /// Reused for every score rewrite. The builder is cleared before each write.
        /// </summary>
        StringBuilder m_scoreStringBuilder = new StringBuilder(32);

        #endregion
        //---------------------------------------------------------------
        #region Overrides

        //-----------------------------------------------------------------------
        public override void SetObjectiveObject(GameDesign.GDContraptionObjectiveObject objectiveObject)
        {
            base.SetObjectiveObject(objectiveObject);

            this.m_cacheScore = -1;
            this.m_cachedOffset = -1.0f;

            // The team ID is read once, when the object is set, and is not re-read if the
            // affiliation changes later.
            if (this.m_objectiveObject != null)
            {
                switch (objectiveObject.GetCurrentTeamAffiliation())
                {
                    case GameDesign.GDContraptionObjectiveObject.ETeamAffiliation.eTeamA:
                    this.m_teamId = Gameplay.TeamManager.TeamID.TeamA;
                    break;

                    default:
                    this.m_teamId = Gameplay.TeamManager.TeamID.TeamB;
                    break;
                }
            }
        }
        //-----------------------------------------------------------------------
        public override void UpdateTeamColours(bool isFriendly)
        {
            // Unlike the bomb indicator, the colour here follows isFriendly. Each image keeps its
            // own alpha.
            Color teamColour = isFriendly ? TeamManager.Instance().GetFriendlyTeamColor() : TeamManager.Instance().GetEnemyTeamColor();
            for (int componentInd = 0, componentCount = this.m_colouredComponents.Length; componentInd < componentCount; ++componentInd)
            {
                float componentAlpha = this.m_colouredComponents[componentInd].color.a;
                teamColour.a = componentAlpha;
                this.m_colouredComponents[componentInd].color = teamColour;
            }
        }
        //-----------------------------------------------------------------------
        public override void Awake()
        {
            base.Awake();

            if (this.m_animRoot != null)
            {
                RectTransform rootTransform = this.m_animRoot.transform as RectTransform;
                if (rootTransform != null)
                {
                    this.m_startingPosition = rootTransform.anchoredPosition;
                }
            }

            if (this.m_endPosition != null)
            {
                RectTransform rootTransform = this.m_endPosition.transform as RectTransform;
                if (rootTransform != null)
                {
                    this.m_cachedEndPosition = rootTransform.anchoredPosition;
                }
            }
        }
        //-----------------------------------------------------------------------
        public override void _Update()
        {
            base._Update();

            //scoring and progess...
            if (this.m_objectiveObject != null)
            {
                //score - actually this represents the team score ...
                if (this.m_scoreText != null)
                {
                    int currentScore = this.GetCurrentScore();
                    if(currentScore != this.m_cacheScore)
                    {
                        this.m_scoreStringBuilder.Length = 0;
                        // The score text is rebuilt only when the score differs from the cached
                        // value.
                        this.m_scoreStringBuilder.Concat(currentScore);
                        this.m_scoreText.text = this.m_scoreStringBuilder.ToString();
                        this.m_cacheScore = currentScore;
                    }
                }

                //progress...
                if(this.m_animRoot != null)
                {
                    float currentOffset = this.GetCurrentOffset();
                    // Exact float comparison, so the marker is only moved when the computed offset
                    // changes.
                    if(this.m_cachedOffset != currentOffset)
                    {
                        this.m_cachedOffset = currentOffset;
                        // The offset is relative to the starting x, and the y position is kept.
                        float flagPosX = this.m_startingPosition.x + currentOffset;
                        RectTransform rootTransform = this.m_animRoot.transform as RectTransform;
                        Vector2 position = rootTransform.anchoredPosition;
                        position.x = flagPosX;
                        rootTransform.anchoredPosition = position;
                    }
                }

            }
            else
            {
                // With no objective the score is forced to 0 and the marker moved back to its
                // starting x, each only if it is not already there.
                int currentScore = 0;
                if(this.m_scoreText != null && currentScore != this.m_cacheScore)
                {
                    this.m_scoreStringBuilder.Length = 0;
                    this.m_scoreStringBuilder.Concat(currentScore);
                    this.m_scoreText.text = this.m_scoreStringBuilder.ToString();
                    this.m_cacheScore = currentScore;
                }

                if(this.m_animRoot != null)
                {
                    float currentOffset = 0.0f;
                    if(this.m_cachedOffset != currentOffset)
                    {
                        this.m_cachedOffset = currentOffset;
                        float flagPosX = this.m_startingPosition.x + currentOffset;
                        RectTransform rootTransform = this.m_animRoot.transform as RectTransform;
                        Vector2 position = rootTransform.anchoredPosition;
                        position.x = flagPosX;
                        rootTransform.anchoredPosition = position;
                    }
                }
            }
        }
        //-----------------------------------------------------------------------
        protected override Sprite GetCurrentSprite()
        {
            Sprite sprite = null;

            // eUninitialised shares the respawning sprite. Any state not listed returns null, and
            // the base class hides the icon for null.
            switch(this.m_objectiveObject.CurrentState)
            {
                case GameDesign.GDContraptionObjectiveObject.EState.eUninitialised:
                case GameDesign.GDContraptionObjectiveObject.EState.eRespawning:
                sprite = m_flagStateSprites[(int)EFlagIndicatorState.Respawning];
                break;

                case GameDesign.GDContraptionObjectiveObject.EState.eInBase:
                sprite = m_flagStateSprites[(int)EFlagIndicatorState.InBase];
                break;

                case GameDesign.GDContraptionObjectiveObject.EState.eAbandoned:
                sprite = m_flagStateSprites[(int)EFlagIndicatorState.Dropped];
                break;

                case GameDesign.GDContraptionObjectiveObject.EState.eInTransit:
                sprite = m_flagStateSprites[(int)EFlagIndicatorState.InTransit];
                break;
            }

            return sprite;
        }

        //-----------------------------------------------------------------------
        protected float GetCurrentOffset()
        {
            // Offset is range * (1 - progress). For example, with start 0, end 200 and progress
            // 0.25, the offset is 150. Progress 1 puts the flag at the start and progress 0 at the
            // end marker. Outside capture-the-flag the offset is 0.
            float offset = 0.0f;
            LevelFlowCaptureTheFlag levelFlow = Gameplay.LevelFlow.Instance() as LevelFlowCaptureTheFlag;
            if(levelFlow != null)
            {
                float progress = levelFlow.GetTeamProgressTween(this.m_teamId);
                float progressRange = this.m_cachedEndPosition.x - this.m_startingPosition.x;
                offset = progressRange * (1.0f - progress);
            }

            return offset;
        }

        //-----------------------------------------------------------------------
        protected int GetCurrentScore()
        {
            // Uses the base LevelFlow, so it works for any level flow type. It returns 0 when none
            // exists.
            LevelFlow levelFlow = LevelFlow.Instance();
            if(levelFlow != null)
            {
                return levelFlow.GetTeamScore(this.m_teamId);
            }
            return 0;
        }

        #endregion
    }
}
