/*
 * Runs a race level by collecting finishers into a ranking list that stays sorted by finish time
 * or distance; that list drives results, rank queries and the end of the race. On the host, the
 * Playing state watches the list and the human players, then moves to Finishing and passes on
 * whether only NPCs remain. Finishing asks every entrant to finish, waits until all are ranked,
 * then moves to Outro with the full rankings as activation data. Clients get the rankings as
 * roster updates while finishers arrive and again when Outro starts, replacing their local copy
 * each time. New finishes are only recorded up to and including Finishing.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Engine;
using Engine.Graphics;
using Engine.Audio;

using GameDesign;

namespace Gameplay
{
   #region LevelFlowState

   public class LevelFlowRace : LevelFlow
   {
      /// <summary>
      /// One finisher's result. Whether FinishTime or FinishDistance decides its place depends on
      /// FinishMode.
      /// </summary>
      public struct FinishEntry
      {
         public GDEntrantObject Entrant;
         public FinishMode FinishMode;
         public float FinishDistance;
         public double FinishTime;

         /// <summary>
         /// The field order here must match Deserialize: entrant, then mode as one byte, distance
         /// as a float and time as a double.
         /// </summary>
         public void Serialize(NetworkUtils.Writer writer)
         {
            writer.Write(Entrant);
            writer.Write((byte)FinishMode);
            writer.Write(FinishDistance);
            writer.Write(FinishTime);
         }

         public void Deserialize(NetworkUtils.Reader reader)
         {
            // The 'as' cast yields null if the object read is not an entrant.
            Entrant = reader.ReadGDObject() as GDEntrantObject;
            FinishMode = (LevelFlowRace.FinishMode)reader.ReadByte();
            FinishDistance = reader.ReadSingle();
            FinishTime = reader.ReadDouble();
         }

         /// <summary>
         /// Sort order for the rankings. Any entry with a time ranks before every entry with only a
         /// distance, since Time is the lower enum value. Among time entries the smaller time wins,
         /// and among distance entries the larger distance wins, which is why the operands are
         /// swapped. Example: a time of 61.2 beats 64.0, and both beat a distance entry of 900.
         /// </summary>
         public static int Compare(FinishEntry lhs, FinishEntry rhs)
         {
            if (lhs.FinishMode == rhs.FinishMode)
            {
               if (lhs.FinishMode == FinishMode.Time)
               {
                  return lhs.FinishTime.CompareTo(rhs.FinishTime);
               }
               else
               {
                  return rhs.FinishDistance.CompareTo(lhs.FinishDistance);
               }
            }

            return lhs.FinishMode.CompareTo(rhs.FinishMode);
         }
      }

      public delegate void RosterUpdateDelegate();

      /// <summary>
      /// Finish order kept as a list whose index is the 0-based rank.
      /// </summary>
      public class RaceRankings : List<FinishEntry>
      {
         public RaceRankings(int count)
            : base(count)
         {
         }

         /// <summary>
         /// Appends the entry and then re-sorts the whole list, so the rankings stay ordered after
         /// every finish. List sorting is not stable, so two equal results may swap places.
         /// </summary>
         public void AddEntry(GDEntrantObject entrant, FinishMode finishMode, double finishTime, float finishDistance)
         {
            FinishEntry finishEntry;
            finishEntry.Entrant = entrant;
            finishEntry.FinishMode = finishMode;
            finishEntry.FinishTime = finishTime;
            finishEntry.FinishDistance = finishDistance;
            Add(finishEntry);

            Sort(FinishEntry.Compare);
         }

         /// <summary>
         /// Returns the list index of the first entry for this entrant. On a miss the rank is -1
         /// and the result is false.
         /// </summary>
         public bool GetRank(GDEntrantObject entrant, out int rank)
         {
            int rankingCount = Count;
            for (int i = 0; i < rankingCount; ++i)
            {
               if (this[i].Entrant == entrant)
               {
                  rank = i;
                  return true;
               }
            }
            rank = -1;
            return false;
         }

         /// <summary>
         /// Writes the packed count ahead of the entries, which go out in their current sorted
         /// order.
         /// </summary>
         public void Serialize(NetworkUtils.Writer writer)
         {
            writer.WritePackedUInt32((uint)Count);
            int count = Count;
            for (int i = 0; i < count; ++i)
            {
               this[i].Serialize(writer);
            }
         }

         /// <summary>
         /// Replaces the whole list with the received entries in the order sent, without
         /// re-sorting. The sender's list is already sorted by AddEntry.
         /// </summary>
         public void Deserialize(NetworkUtils.Reader reader)
         {
            uint count = reader.ReadPackedUInt32();

            Clear();

            for (int i = 0; i < count; ++i)
            {
               FinishEntry entry = new FinishEntry();
               entry.Deserialize(reader);
               Add(entry);
            }
         }
      }

      /// <summary>
      /// The byte values set both the wire format and the sort order in Compare, so reordering
      /// these members changes both.
      /// </summary>
      public enum FinishMode : byte
      {
         Time,
         Distance,
      }

      public enum EUiNotificationRaceExtension
      {
         FinalLap = 1
      };

      #region Member data

      RaceRankings m_rankings;

      public event RosterUpdateDelegate OnRosterUpdate
      {
         add { m_rosterUpdateDelegate += value; }
         remove { m_rosterUpdateDelegate -= value; }
      }
      /// <summary>
      /// Invoked by OnReceiveRosterUpdate after a roster update has replaced the rankings.
      /// </summary>
      public RosterUpdateDelegate m_rosterUpdateDelegate;

      private GameModeRaceProperties m_raceProperties;

      #endregion // Member data

      #region Constructor
      /// <summary>
      /// Rankings reserve room for every entrant known now. Race properties are kept only when the
      /// current game mode properties are race properties; otherwise the field stays null.
      /// </summary>
      public LevelFlowRace(LevelFlowSystem system)
         : base(system)
      {
         EntrantSystem entrantSystem = EntrantSystem.Instance();
         int numEntrants = entrantSystem.GetEntrantCount();

         m_rankings = new RaceRankings(numEntrants);

         // Get the game mode properties for the Race
         GameModeProperties properties = GameModeSpecificProperties.GetCurrentGameModeProperties();
         if (properties is GameModeRaceProperties)
         {
            m_raceProperties = properties as GameModeRaceProperties;
         }
      }
      #endregion // Constructor

      #region Properties
      public RaceRankings Rankings
      {
         get { return m_rankings; }
      }

      public GameModeRaceProperties RaceProperties
      {
         get { return m_raceProperties; }
      }

      #endregion // Properties

      #region PlayerFlow
      /// <summary>
      /// A finished entrant ranks by its place in the finish list, and an unfinished one by its
      /// vehicle's live racing position. An entrant with no vehicle gets the fixed fallback below.
      /// </summary>
      public override int GetEntrantRank(GDEntrantObject entrant)
      {
         int rank = 0;
         if (Rankings.GetRank(entrant, out rank))
         {
            return rank;
         }

         // otherwise compare progress
         if (entrant.Vehicle != null)
         {
            GDProgressComponent progressComponent = entrant.Vehicle.GetGameplayComponent<GDProgressComponent>();
            return progressComponent.RacingPosition;
         }

         return 11; // out of points, ie. last
      }
      #endregion

      #region UI
      /// <summary>
      /// On a miss the output is a default entry: a null entrant, Time mode, and zero distance and
      /// time.
      /// </summary>
      public bool GetEntrantFinishEntry(GDEntrantObject entrant, out FinishEntry finishEntry)
      {
         int rankingCount = Rankings.Count;
         for (int i = 0; i < rankingCount; ++i)
         {
            if (Rankings[i].Entrant == entrant)
            {
               finishEntry = Rankings[i];
               return true;
            }
         }

         finishEntry = new FinishEntry();
         return false;
      }


      /// <summary>
      /// Relies on the order of the state enum. Every state up to VehicleSelection reports the full
      /// wait duration, Playing reports the playing state's countdown, and all later states report
      /// 0.
      /// </summary>
      public float GetRaceResultsTimeRemaining()
      {
         float timeRemaining = 0f;

         if (CurrentState <= ELevelFlowState.VehicleSelection)
         {
            // time not yet activated
            timeRemaining = RaceProperties.WaitForPlayersDuration;
         }
         else if (CurrentState == ELevelFlowState.Playing)
         {
            LevelFlowState playingState = GetState(ELevelFlowState.Playing);
            if (playingState is LevelFlowStateRacePlaying)
            {
               LevelFlowStateRacePlaying racePlaying = playingState as LevelFlowStateRacePlaying;
               timeRemaining = racePlaying.ResultsTimeRemaining;
            }
         }

         return timeRemaining;
      }

      #endregion // UI

      public override PlayerFlow CreatePlayerFlow(GDPlayerFlowComponent component)
      {
         return new PlayerFlowRace(component);
      }

      /// <summary>
      /// Racing is initialised before Race, and OnDestroy destroys them in the reverse order.
      /// </summary>
      public override void Initialise()
      {
         base.Initialise();

         //Init Sub-systems
         GameSubsystemManager ssMgr = GameSubsystemManager.Instance();
         ssMgr.InitGroup(GameSubsystemGroup.Racing);

         ssMgr.InitGroup(GameSubsystemGroup.Race);
      }

      public override void OnDestroy()
      {
         GameSubsystemManager ssMgr = GameSubsystemManager.Instance();
         ssMgr.DestroyGroup(GameSubsystemGroup.Race);

         ssMgr = GameSubsystemManager.Instance();
         ssMgr.DestroyGroup(GameSubsystemGroup.Racing);

         base.OnDestroy();
      }

      /// <summary>
      /// Clears all finish entries, so a restarted race ranks from scratch.
      /// </summary>
      public override void Restart()
      {
         base.Restart();

         //Reset rankings
         m_rankings.Clear();
      }


      #region Level Flow States
      /// <summary>
      /// Race-specific Playing, Finishing and Outro states replace the common ones; Intro uses the
      /// default intro sequence.
      /// </summary>
      protected override void RegisterLevelFlowStates()
      {
         RegisterState(ELevelFlowState.Init, new LevelFlowStateCommonInit(this));
         RegisterState(ELevelFlowState.VehicleSelection, new LevelFlowStateCommonVehicleSelection(this));

         IntroSequencePropertiesEntry introSeqProps = GameAssetSystem.GetAsset<IntroSequenceProperties>().Default;
         RegisterState(ELevelFlowState.Intro, new LevelFlowStateCommonIntro(this, introSeqProps));

         RegisterState(ELevelFlowState.Playing, new LevelFlowStateRacePlaying(this));
         RegisterState(ELevelFlowState.Finishing, new LevelFlowStateRaceFinishing(this));
         RegisterState(ELevelFlowState.Outro, new LevelFlowStateRaceOutro(this));
      }
      #endregion // Level Flow States

      #region Race
      /// <summary>
      /// Linear scan that returns true once this entrant has an entry in the rankings.
      /// </summary>
      public bool HasFinishBeenRegistered(GDEntrantObject entrant)
      {
         int rankingCount = m_rankings.Count;
         for (int i = 0; i < rankingCount; ++i)
         {
            if (m_rankings[i].Entrant == entrant)
            {
               return true;
            }
         }

         return false;
      }

      /// <summary>
      /// Ignored once the flow is past Finishing. The entry is added and sorted first, so the
      /// roster the host sends already includes it; clients and offline games only record it
      /// locally. The single-argument overload runs afterwards, with the rankings already updated.
      /// </summary>
      public void NotifyEntrantFinished(GDEntrantObject entrant, FinishMode finishMode, double finishTime, float finishDistance)
      {
         if (CurrentState <= ELevelFlowState.Finishing)
         {
            m_rankings.AddEntry(entrant, finishMode, finishTime, finishDistance);

            // refresh roster for clients
            LevelFlowSystem flowSystem = LevelFlowSystem.Instance();
            if (flowSystem != null && flowSystem.IsNetworkActive)
            {
               if (flowSystem.IsHost)
               {
                  NotifyRosterUpdate();
               }
            }

            // finish actions
            NotifyEntrantFinished(entrant);
         }
      }

      /// <summary>
      /// Sends the whole current rankings list rather than only the new entry; receivers replace
      /// their list, so each update carries the full order. Skipped after Finishing.
      /// </summary>
      public void NotifyRosterUpdate()
      {
         if (CurrentState <= ELevelFlowState.Finishing)
         {
            LevelFlowSystem system = LevelFlowSystem.Instance();
            NetworkUtils.Writer writer = system.StartNetworkMessage();
            SerializeRankings(writer);
            system.SendLevelFlowRosterUpdate(writer);
         }
      }

      /// <summary>
      /// Replaces the local rankings first, so listeners see the new order when the delegate fires.
      /// </summary>
      public override void OnReceiveRosterUpdate(NetworkUtils.Reader reader)
      {
         DeserializeRankings(reader);

         if (m_rosterUpdateDelegate != null)
         {
            m_rosterUpdateDelegate();
         }
      }

      #endregion // Race

      #region Serialising
      public void SerializeRankings(NetworkUtils.Writer writer)
      {
         m_rankings.Serialize(writer);
      }

      public void DeserializeRankings(NetworkUtils.Reader reader)
      {
         m_rankings.Deserialize(reader);
      }
      #endregion // Serialising
   }



   public class LevelFlowStateRaceFinishing : LevelFlowState
   {
      private LevelFlowRace m_raceFlow;

      public LevelFlowStateRaceFinishing(LevelFlow levelFlow)
         : base(levelFlow)
      {
         m_raceFlow = levelFlow as LevelFlowRace;
      }

      /// <summary>
      /// Writes the flag that OnEnter reads as generateFakeTimes; LevelFlowStateRacePlaying passes
      /// its onlyNPCRemaining result here.
      /// </summary>
      public static void SerializeActivationParameters(NetworkUtils.Writer writer, bool generateFakeTimes)
      {
         writer.Write(generateFakeTimes);
      }

      public override bool IsTransitionControlledByHost()
      {
         return true;
      }

      /// <summary>
      /// With no activation data the flag defaults to true. Every entrant's player flow is then
      /// asked to finish with that same flag, including entrants already ranked.
      /// </summary>
      public override void OnEnter(NetworkUtils.Reader activationParameters)
      {
         base.OnEnter(activationParameters);

         bool generateFakeTimes = true;
         if (activationParameters != null)
         {
            generateFakeTimes = activationParameters.ReadBoolean();
         }

         EntrantSystem entrantSystem = EntrantSystem.Instance();
         int entrantCount = entrantSystem.GetEntrantCount();
         for (int i = 0; i < entrantCount; ++i)
         {
            GDEntrantObject entrant = entrantSystem.GetEntrant(i);
            entrant.PlayerFlow.RequestFinish(generateFakeTimes);
         }
      }

      public override void OnLeave()
      {
         base.OnLeave();
      }

      /// <summary>
      /// Host only, and only once every entrant is ranked. With the lap tool active, a true result
      /// from Increment launches the lap tool context and moves to Outro, while false restarts the
      /// flow in place. Without the lap tool, the flow always moves to Outro. In both Outro paths
      /// the full rankings travel as activation data, which LevelFlowStateRaceOutro.OnEnter reads
      /// back.
      /// </summary>
      public override void OnUpdate()
      {
         if (IsHost && HaveAllVehiclesFinished())
         {
            if (LapToolModule.Instance().Activated)
            {
               // handle lap tool functionality
               {
                  if (LapToolModule.Instance().Increment(true))
                  {
                     LevelLoadingContext.Instance().LaunchLapToolContext(true);

                     NetworkUtils.Writer writer = m_levelFlow.StartStateChangeData();
                     LevelFlowStateRaceOutro.SerializeActivationParameters(writer, m_raceFlow);
                     m_levelFlow.RequestStateChange(ELevelFlowState.Outro, writer);
                  }
                  else
                  {
                     // restart in the same context
                     LevelFlowSystem flowSystem = LevelFlowSystem.Instance();
                     flowSystem.RestartFlow();
                  }
               }
            }
            else
            {
               NetworkUtils.Writer writer = m_levelFlow.StartStateChangeData();
               LevelFlowStateRaceOutro.SerializeActivationParameters(writer, m_raceFlow);
               m_levelFlow.RequestStateChange(ELevelFlowState.Outro, writer);
            }
         }
      }

      /// <summary>
      /// Compares counts only: true when the rankings hold exactly as many entries as there are
      /// entrants.
      /// </summary>
      public bool HaveAllVehiclesFinished()
      {
         int entrantCount = EntrantSystem.Instance().GetEntrantCount();
         int totalRegistered = m_raceFlow.Rankings.Count;
         return totalRegistered == entrantCount;
      }
   }

   public class LevelFlowStateRaceOutro : LevelFlowStateCommonOutro
   {
      private LevelFlowRace m_raceFlow;

      public LevelFlowStateRaceOutro(LevelFlow levelFlow)
         : base(levelFlow)
      {
         m_raceFlow = levelFlow as LevelFlowRace;
      }

      /// <summary>
      /// The activation data is just the serialised rankings list.
      /// </summary>
      public static void SerializeActivationParameters(NetworkUtils.Writer writer, LevelFlowRace raceFlow)
      {
         raceFlow.SerializeRankings(writer);
      }

      public override bool IsTransitionControlledByHost()
      {
         return true;
      }

      /// <summary>
      /// The rankings are read before base.OnEnter, so they are replaced before the common outro
      /// logic runs and base receives the reader positioned after them.
      /// </summary>
      public override void OnEnter(NetworkUtils.Reader activationParameters)
      {
         m_raceFlow.DeserializeRankings(activationParameters);
         base.OnEnter(activationParameters);
      }
   }
   #endregion // LevelFlowState

   public class LevelFlowStateRacePlaying : LevelFlowState
   {
      private LevelFlowRace m_raceFlow;

      /// <summary>
      /// Seconds spent waiting for the remaining players after the first finish. It grows in
      /// IsRaceFinished on the host and in OnUpdate on clients.
      /// </summary>
      private float m_waitForPlayersTimer;

      public LevelFlowStateRacePlaying(LevelFlow levelFlow)
         : base(levelFlow)
      {
         m_raceFlow = levelFlow as LevelFlowRace;
         m_waitForPlayersTimer = 0f;
      }

      #region Properties
      /// <summary>
      /// Not clamped, so it drops below zero once the timer passes WaitForPlayersDuration.
      /// </summary>
      public float ResultsTimeRemaining
      {
         get
         {
            return m_raceFlow.RaceProperties.WaitForPlayersDuration - m_waitForPlayersTimer;
         }
      }
      #endregion // Properties

      public override bool IsTransitionControlledByHost()
      {
         return true;
      }

      /// <summary>
      /// Reset here so the wait starts over on each entry into Playing, including after a restart.
      /// </summary>
      public override void OnEnter(NetworkUtils.Reader activationParameters)
      {
         base.OnEnter(activationParameters);

         m_waitForPlayersTimer = 0f;
      }

      /// <summary>
      /// The host decides when the race ends and passes onlyNPCRemaining on to Finishing. Clients
      /// never end the race here; they only start counting once the first finisher reaches their
      /// rankings through a roster update.
      /// </summary>
      public override void OnUpdate()
      {
         if (IsHost)
         {
            bool onlyNPCRemaining;
            if (IsRaceFinished(out onlyNPCRemaining))
            {
               NetworkUtils.Writer writer = m_levelFlow.StartStateChangeData();
               LevelFlowStateRaceFinishing.SerializeActivationParameters(writer, onlyNPCRemaining);
               m_levelFlow.RequestStateChange(ELevelFlowState.Finishing, writer);
            }
         }
         else
         {
            // client updates a simulated finishing timer in order to display the results ui
            if (m_raceFlow.Rankings.Count > 0)
            {
               m_waitForPlayersTimer += Time.deltaTime;
            }
         }
      }

      /// <summary>
      /// The race is finished when any of these holds. With one or no entrants, everyone must be
      /// ranked. With more, either all but one are ranked or the wait timer has reached
      /// WaitForPlayersDuration. It also ends when no human player is still unfinished. Example
      /// with 4 entrants: 1 ranked starts the timer, and 3 ranked ends the race at once.
      /// </summary>
      public bool IsRaceFinished(out bool onlyNPCRemaining)
      {
         bool allEntrantsFinished = false;

         // check completion of all entrants
         EntrantSystem entrantSystem = EntrantSystem.Instance();
         int entrantCount = entrantSystem.GetEntrantCount();
         int totalRegistered = m_raceFlow.Rankings.Count;

         if (entrantCount <= 1)
         {
            // last entrant finishing will finish the race
            allEntrantsFinished = totalRegistered >= entrantCount;
         }
         else if (totalRegistered > 0)
         {
            if (totalRegistered >= entrantCount - 1)
            {
               allEntrantsFinished = true;
            }
            else
            {
               // wait a certain amount of time for remaining players
               m_waitForPlayersTimer += Time.deltaTime;
               // The timer gains one deltaTime on each call that reaches this branch; OnUpdate
               // makes that call once per frame on the host.
               allEntrantsFinished = m_waitForPlayersTimer >= m_raceFlow.RaceProperties.WaitForPlayersDuration;
            }
         }

         // see if there are any human players remaining
         onlyNPCRemaining = true;
         for (int i = 0; i < entrantCount; ++i)
         {
            GDEntrantObject entrant = entrantSystem.GetEntrant(i);
            if (!entrant.Persona.IsNPC)
            {
               if (entrant.PlayerFlow.CurrentState != EPlayerFlowState.Finished)
               {
                  onlyNPCRemaining = false;
                  break;
               }
            }
         }


         // This overrides the count checks, so a race with no human still running ends even when
         // nobody is ranked yet.
         if (onlyNPCRemaining)
         {
            allEntrantsFinished = true;
         }

         return allEntrantsFinished;
      }
   }
}
