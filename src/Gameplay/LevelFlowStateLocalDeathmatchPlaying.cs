/*
 * Playing state of the local deathmatch, in which the host checks every frame whether the battle
 * is over and, if so, requests Finishing. The battle ends when the top score reaches the points
 * limit, or when time runs out with a single leader. A tie at time-out turns on overtime, which
 * ends at the first unique leader or when the time check reports expiry. Both limits come from the
 * level loading context when the state is built, and scores come from the level flow's
 * GetEntrantPoints.
 */
using UnityEngine;

using Engine;
using Engine.Audio;

using GameDesign;

namespace Gameplay
{
   public class LevelFlowStateLocalDeathmatchPlaying : LevelFlowState
   {
      protected LevelFlowLocalDeathmatch m_localDeathmatchFlow;
      private GameModeLocalDeathmatchProperties m_properties;
      protected SoundParameter m_timeRemainingParameter;
      protected LevelEndConditionTime m_timeEndCondition;
      protected int m_killLimit;

      public LevelFlowStateLocalDeathmatchPlaying(LevelFlow levelFlow)
         : base(levelFlow)
      {
         m_localDeathmatchFlow = levelFlow as LevelFlowLocalDeathmatch;
         m_properties = GameModeSpecificProperties.GetCurrentGameModeProperties() as GameModeLocalDeathmatchProperties;

         LevelLoadingContext context = LevelLoadingContext.Instance();
         m_timeEndCondition = new LevelEndConditionTime(context.TimeLimit);
         m_killLimit = context.PointsLimit;
      }

      /// <summary>
      /// The sound parameter is cached only when a UI audio cache exists and a parameter name is
      /// configured.
      /// </summary>
      public override void OnEnter(NetworkUtils.Reader activationParameters)
      {
         base.OnEnter(activationParameters);

         // cache global sounds
         UI.UiAudioEventCache audioEventCache = GameAssetSystem.GetAsset<UI.UiAudioEventCache>();
         if (audioEventCache != null && m_properties.TimeRemainingParameter.Length > 0)
         {
            m_timeRemainingParameter = audioEventCache.GetSoundParameter(m_properties.TimeRemainingParameter);
         }
      }

      /// <summary>
      /// Timer-stopped actions run only when the state is left with overtime active, and they get
      /// an empty context.
      /// </summary>
      public override void OnLeave()
      {
         base.OnLeave();

         if (m_levelFlow.OvertimeActive)
         {
            if (m_properties != null && m_properties.TimerStoppedActions != null)
            {
               GDContext context = new GDContext();
               m_properties.TimerStoppedActions.Execute(ref context);
            }
         }
      }

      /// <summary>
      /// The Finishing request carries no activation data.
      /// </summary>
      public override void OnUpdate()
      {
         if (IsHost && IsBattleFinished())
         {
            m_levelFlow.RequestStateChange(ELevelFlowState.Finishing);
         }
      }

      /// <summary>
      /// The points limit is checked first and ends the battle in every phase. Example with a limit
      /// of 10: time runs out at 4 to 4, so overtime starts and false is returned; later 5 to 4 is
      /// unique and ends the battle. A limit of 0 or less ends the battle at once, since
      /// highestScore never drops below 0.
      /// </summary>
      public bool IsBattleFinished()
      {
         bool isFinished = false;
         int highestScore = 0;
         bool haveUniqueHighScore = IsHighScoreUnique(out highestScore);
         bool haveTimeExpired = IsTimeExpired();

         if (highestScore >= m_killLimit)
         {
            isFinished = true;
         }
         else if (m_levelFlow.OvertimeActive)
         {
            // overtime ends when the highscore is unique or the timer expires
            isFinished = haveUniqueHighScore || haveTimeExpired;
         }
         else if (haveTimeExpired)
         {
            // when timer expires, if one player has highest score battle is finished
            // otherwise activate overtime
            if (haveUniqueHighScore)
            {
               isFinished = true;
            }
            else
            {
               m_levelFlow.ActivateOvertime();
            }
         }

         return isFinished;
      }

      private bool IsTimeExpired()
      {
         bool expired = false;

         if (m_timeEndCondition != null)
         {
            expired = m_timeEndCondition.CheckRaceEndCondition();
         }

         return expired;
      }

      /// <summary>
      /// Tracks the running maximum and whether only one entrant holds it: a new higher score sets
      /// the result to unique, and a later equal score clears it. Example: 3, 5, 5 gives 5 and
      /// false, while 5, 3 gives 5 and true. When every score is 0, the first 0 already matches the
      /// start value, so the result is 0 and false.
      /// </summary>
      private bool IsHighScoreUnique(out int highestScore)
      {
         highestScore = 0;
         bool isUnique = false;

         EntrantSystem entrantSys = EntrantSystem.Instance();
         int entrantCount = entrantSys.GetEntrantCount();
         for (int i = 0; i < entrantCount; ++i)
         {
            GDEntrantObject entrant = entrantSys.GetEntrant(i);
            int entrantPoints = m_levelFlow.GetEntrantPoints(entrant);
            if (entrantPoints == highestScore)
            {
               // there is another player with the same highest score
               isUnique = false;
            }
            else if (entrantPoints > highestScore)
            {
               highestScore = entrantPoints;
               isUnique = true;
            }
         }

         return isUnique;
      }
   }
}
