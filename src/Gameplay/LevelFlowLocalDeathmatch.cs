/*
 * Runs a free-for-all local deathmatch level: it keeps a kill count and a rank for each entrant,
 * builds the deathmatch cameras and post process, and registers the state sequence from Init to
 * Outro. Start must run before any scoring call, because it allocates the entrant records and the
 * two scratch arrays that RefreshRanks reuses. During play, kill counts change through OnGDEvent,
 * which is subscribed in Initialise and removed in OnDestroy, and each change re-ranks all
 * entrants. Kill counts can also be overwritten from a network stream by DeserializeTeamEntries,
 * which then recomputes ranks locally instead of reading them. The outro camera follows whichever
 * entrant holds rank 0.
 */
using System;
using UnityEngine;

using Engine;
using Engine.Graphics;
using Engine.Audio;

using GameDesign;

namespace Gameplay
{
   public class LevelFlowLocalDeathmatch : LevelFlowArena
   {
      /// <summary>
      /// Score record for one entrant. Kills is the only value that goes over the network; Rank is
      /// derived locally by RefreshRanks, with 0 meaning first place.
      /// </summary>
      public class EntrantData
      {
         public GameDesign.GDEntrantObject Entrant;
         public int Kills;
         public int Rank;

         /// <summary>
         /// Starts with zero kills and rank 0, so before the first re-rank every entrant counts as
         /// tied for first.
         /// </summary>
         public EntrantData(GameDesign.GDEntrantObject entrant)
         {
            Entrant = entrant;
            Reset();
         }

         /// <summary>
         /// Writes the entrant reference ahead of the kill count. DeserializeTeamEntries reads that
         /// reference itself, because it needs it to find the matching record before calling
         /// Deserialize.
         /// </summary>
         public void Serialize(NetworkUtils.Writer writer)
         {
            writer.Write(Entrant);
            writer.Write(Kills);
         }

         /// <summary>
         /// Reads only the kill count, because the caller has already consumed the entrant
         /// reference; Rank is left for the caller to recompute.
         /// </summary>
         public void Deserialize(NetworkUtils.Reader reader)
         {
            Kills = reader.ReadInt32();
         }

         /// <summary>
         /// Restart calls this without re-ranking, so afterwards every entrant has rank 0 until the
         /// next kill or deserialisation.
         /// </summary>
         public void Reset()
         {
            Kills = 0;
            Rank = 0;
         }
      }

      // entrant data
      private EntrantData[] m_entrantData;

      // used for quick re-ordering of entrants
      private int[] m_entrantIndicesScratchBuffer;
      /// <summary>
      /// Both scratch arrays are sized to the entrant count in Start and refilled on every
      /// RefreshRanks call, so ranking reuses them instead of creating new arrays.
      /// </summary>
      private int[] m_entrantScoresScratchBuffer;

      // post process logic
      protected Engine.CameraLogic m_celebrationCameraLogic;
      protected PostProcessLogicElimination m_postProcessLogic;

      // main camera
      protected CameraLogicLocalDeathmatch m_playingCameraLogic;

      // camera properties
      EliminationCelebrationCameraProperties m_eliminationDanceCameraProperties;

      // game mode properties
      GameModeLocalDeathmatchProperties m_localDeathmatchProperties;

      public LevelFlowLocalDeathmatch(LevelFlowSystem system)
         : base(system)
      {
         // cache game mode properties
         GameModeProperties properties = GameModeSpecificProperties.GetCurrentGameModeProperties();
         // The 'as' cast leaves this null when the current game mode properties are of another
         // type.
         m_localDeathmatchProperties = properties as GameModeLocalDeathmatchProperties;
      }

      #region Properties

      public EntrantData[] EntrantDataArray
      {
         get { return m_entrantData; }
      }

      public GameModeLocalDeathmatchProperties DeathmatchProperties
      {
         get { return m_localDeathmatchProperties; }
      }

      #endregion // Properties

      #region Scoring

      /// <summary>
      /// Linear search by reference over the entrant records; returns null when no record matches.
      /// Requires Start to have run, since m_entrantData is only allocated there.
      /// </summary>
      public EntrantData GetEntrantData(GameDesign.GDEntrantObject entrant)
      {
         EntrantData entrantData = null;

         int entrantDataCount = m_entrantData.Length;
         for (int i = 0; i < entrantDataCount; ++i)
         {
            if (m_entrantData[i] != null &&
                 m_entrantData[i].Entrant == entrant)
            {
               entrantData = m_entrantData[i];
               break;
            }
         }

         return entrantData;
      }

      /// <summary>
      /// This mode keeps no team scores, so every team reports 0.
      /// </summary>
      public override int GetTeamScore(TeamManager.TeamID teamID)
      {
         return 0;
      }

      /// <summary>
      /// Returns -1 for an entrant with no record. Otherwise it returns the rank from the last
      /// RefreshRanks, where tied entrants share the same value.
      /// </summary>
      public override int GetEntrantRank(GameDesign.GDEntrantObject entrant)
      {
         int rank = -1;
         EntrantData entrantData = GetEntrantData(entrant);

         if (entrantData != null)
         {
            rank = entrantData.Rank;
         }

         return rank;
      }

      /// <summary>
      /// Points in this mode are the entrant's kill count; an unknown entrant scores 0.
      /// </summary>
      public override int GetEntrantPoints(GameDesign.GDEntrantObject entrant)
      {
         int kills = 0;
         EntrantData entrantData = GetEntrantData(entrant);

         if (entrantData != null)
         {
            kills = entrantData.Kills;
         }

         return kills;
      }

      #endregion // Scoring

      #region LevelFlow

      /// <summary>
      /// Base initialisation runs first, then the Battle and LocalDeathmatch subsystem groups, then
      /// the kill listener. The listener is not attached when no event system instance exists.
      /// </summary>
      public override void Initialise()
      {
         base.Initialise();

         // init desired subsystems
         GameSubsystemManager ssMgr = GameSubsystemManager.Instance();
         ssMgr.InitGroup(GameSubsystemGroup.Battle);
         ssMgr.InitGroup(GameSubsystemGroup.LocalDeathmatch);

         // scoring system
         GameDesign.GDEventSystem gdEvents = GameDesign.GDEventSystem.Instance();
         if (gdEvents != null)
         {
            gdEvents.OnGDEvent += OnGDEvent;
         }
      }

      /// <summary>
      /// Undoes Initialise in reverse order: the kill listener is removed, the LocalDeathmatch
      /// group is destroyed before Battle, and the base class is torn down last.
      /// </summary>
      public override void OnDestroy()
      {
         // scoring system
         GameDesign.GDEventSystem gdEvents = GameDesign.GDEventSystem.Instance();
         if (gdEvents != null)
         {
            gdEvents.OnGDEvent -= OnGDEvent;
         }

         // destroy desired subsystems
         GameSubsystemManager ssMgr = GameSubsystemManager.Instance();
         ssMgr.DestroyGroup(GameSubsystemGroup.LocalDeathmatch);
         ssMgr.DestroyGroup(GameSubsystemGroup.Battle);

         base.OnDestroy();
      }
      #endregion // LevelFlow

      #region Camera Management and Selection

      /// <summary>
      /// Creates the playing and celebration camera logics and the elimination post process.
      /// InitialisePostProcessCameraTemplate runs first because CreatePostProcessLogic is given
      /// m_cameraPostProcessLogicTemplate.
      /// </summary>
      protected override void InitialiseCameras()
      {
         CameraManager cameraMgr = CameraManager.Instance();

         // main camera
         m_playingCameraLogic = cameraMgr.CreateCameraLogic<CameraLogicLocalDeathmatch>();

         // celebration camera
         m_celebrationCameraLogic = cameraMgr.CreateCameraLogic<CameraLogicEliminationCelebration>();

         // post processes
         InitialisePostProcessCameraTemplate();
         m_postProcessLogic = cameraMgr.CreatePostProcessLogic<PostProcessLogicElimination>(m_cameraPostProcessLogicTemplate);

         // transition camera logic
         m_smoothTransition = new SmoothCameraTransition("IntroCamTransition");
      }

      /// <summary>
      /// Destroys in the reverse order of creation and nulls every field, including the transition.
      /// The null-guarded focus updates below then do nothing until cameras are created again.
      /// </summary>
      protected override void DestroyCameras()
      {
         CameraManager cameraMgr = CameraManager.Instance();

         // post process
         cameraMgr.DestroyPostProcessLogic(m_postProcessLogic);

         // celebration camera
         cameraMgr.DestroyCameraLogic(m_celebrationCameraLogic);

         // main camera
         cameraMgr.DestroyCameraLogic(m_playingCameraLogic);

         m_postProcessLogic = null;
         m_playingCameraLogic = null;
         m_celebrationCameraLogic = null;
         m_smoothTransition = null;
      }

      /// <summary>
      /// Init switches GameCamera0 to the playing camera at once, with no transition and zero
      /// blend, and attaches the post process if there is one. Intro keeps whatever camera Init
      /// set. Finishing and Outro blend to the celebration camera through m_smoothTransition,
      /// taking the blend length from the elimination camera properties, or 1 second when those are
      /// null. Other states use the base behaviour.
      /// </summary>
      protected override void UpdateCameraForStateChange(ELevelFlowState previousState, ELevelFlowState newState)
      {
         switch (newState)
         {
            case ELevelFlowState.Init:
               {
                  CameraManager cameraMgr = CameraManager.Instance();
                  cameraMgr.SetCameraLogic(Engine.CameraID.GameCamera0,
                     m_playingCameraLogic,
                     null, 0f,
                     true);

                  PostProcessLogic postProcessLogic = SelectLocalLeadPostProcessLogic();
                  if (postProcessLogic != null)
                  {
                     cameraMgr.SetPostProcessLogic(Engine.CameraID.GameCamera0,
                                                    postProcessLogic);
                  }
                  break;
               }
            case ELevelFlowState.Intro:
               {
                  // no-op
                  break;
               }
            case ELevelFlowState.Finishing:
            case ELevelFlowState.Outro:
               {
                  float blendDuration = m_eliminationDanceCameraProperties != null ? m_eliminationDanceCameraProperties.AnimationBlendDuration : 1.0f;
                  CameraManager cameraMgr = CameraManager.Instance();
                  cameraMgr.SetCameraLogic(Engine.CameraID.GameCamera0,
                     m_celebrationCameraLogic,
                     m_smoothTransition, blendDuration,
                     true);
                  break;
               }
            default:
               {
                  base.UpdateCameraForStateChange(previousState, newState);
                  break;
               }
         }
      }

      /// <summary>
      /// The playing camera also serves as the main camera reported to the base class.
      /// </summary>
      protected override CameraLogic SelectMainPlayingCamera()
      {
         return m_playingCameraLogic;
      }

      protected override PostProcessLogic SelectLocalLeadPostProcessLogic()
      {
         return m_postProcessLogic;
      }

      /// <summary>
      /// Re-points the post process target each time it runs in a listed state: to the playing
      /// camera focus during Playing, the local lead vehicle during Intro, and the winner's vehicle
      /// during Finishing and Outro.
      /// </summary>
      protected override void UpdateCameraForState(ELevelFlowState state)
      {
         switch (state)
         {
            case ELevelFlowState.Playing:
               {
                  UpdateCameraFocusPlaying();
                  break;
               }
            case ELevelFlowState.Intro:
               {
                  UpdateCameraFocusIntro();
                  break;
               }
            case ELevelFlowState.Finishing:
            case ELevelFlowState.Outro:
               {
                  UpdateCameraFocusOutro();
                  break;
               }
            default:
               {
                  base.UpdateCameraForState(state);
                  break;
               }
         }
      }

      private void UpdateCameraFocusPlaying()
      {
         // the postprocess has a mentality all of its own
         if (m_postProcessLogic != null && m_playingCameraLogic != null)
         {
            // Follows whatever transform the playing camera is currently focused on.
            m_postProcessLogic.SetTargetTransform(m_playingCameraLogic.FocusTransform);
         }
      }

      private void UpdateCameraFocusIntro()
      {
         // the postprocess has a mentality all of its own
         if (m_postProcessLogic != null)
         {
            // While the local lead entrant or its vehicle is missing nothing is set, so the target
            // keeps its previous value.
            GDEntrantObject localLeadEntrant = EntrantSystem.Instance().LocalLeadEntrant;
            if (localLeadEntrant != null && localLeadEntrant.Vehicle != null)
            {
               m_postProcessLogic.SetTargetTransform(localLeadEntrant.Vehicle.transform);
            }
         }
      }

      private void UpdateCameraFocusOutro()
      {
         // the postprocess has a mentality all of its own
         if (m_postProcessLogic != null)
         {
            // The winner is the first entrant in array order with rank 0, so among tied leaders
            // the lowest index is followed.
            GDEntrantObject winner = GetWinningEntrant();
            if (winner != null && winner.Vehicle != null)
            {
               m_postProcessLogic.SetTargetTransform(winner.Vehicle.transform);
            }
         }
      }

      #endregion // Camera Management and Selection

      #region Level Flow States

      /// <summary>
      /// Uses the common Init, VehicleSelection, Intro, Finishing and Outro states, with the
      /// LocalDeathmatch intro sequence. Only Playing is specific to this mode, and that state
      /// holds the end-of-battle checks.
      /// </summary>
      protected override void RegisterLevelFlowStates()
      {
         RegisterState(ELevelFlowState.Init, new LevelFlowStateCommonInit(this));
         RegisterState(ELevelFlowState.VehicleSelection, new LevelFlowStateCommonVehicleSelection(this));

         IntroSequencePropertiesEntry introSeqProps = GameAssetSystem.GetAsset<IntroSequenceProperties>().LocalDeathmatch;
         RegisterState(ELevelFlowState.Intro, new LevelFlowStateCommonIntro(this, introSeqProps));

         RegisterState(ELevelFlowState.Playing, new LevelFlowStateLocalDeathmatchPlaying(this));
         RegisterState(ELevelFlowState.Finishing, new LevelFlowStateCommonFinishing(this));
         RegisterState(ELevelFlowState.Outro, new LevelFlowStateCommonOutro(this));
      }

      #endregion // Level Flow States


      public override PlayerFlow CreatePlayerFlow(GDPlayerFlowComponent component)
      {
         return new PlayerFlowLocalDeathmatch(component);
      }

      /// <summary>
      /// After base.Start, builds one record for each entrant index the entrant system reports at
      /// this moment. The scratch arrays get the same length, which RefreshRanks relies on when it
      /// indexes all three together.
      /// </summary>
      public override void Start()
      {
         base.Start();

         // create entrant data
         EntrantSystem entrantSystem = EntrantSystem.Instance();
         int entrantCount = entrantSystem.GetEntrantCount();
         m_entrantData = new EntrantData[entrantCount];
         m_entrantIndicesScratchBuffer = new int[entrantCount];
         m_entrantScoresScratchBuffer = new int[entrantCount];

         for (int i = 0; i < entrantCount; ++i)
         {
            m_entrantData[i] = new EntrantData(entrantSystem.GetEntrant(i));
         }
      }

      /// <summary>
      /// Zeros kills and ranks in place, keeping the same record objects and entrant order.
      /// </summary>
      public override void Restart()
      {
         base.Restart();

         int highestIndex = m_entrantData.Length;
         for (int i = 0; i < highestIndex; ++i)
         {
            m_entrantData[i].Reset();
         }
      }

      #region Serialising

      /// <summary>
      /// Writes the record count and then each record's entrant and kills; ranks are not sent.
      /// </summary>
      public void SerializeTeamEntries(NetworkUtils.Writer writer)
      {
         int entryCount = m_entrantData.Length;
         writer.Write(entryCount);
         for (int i = 0; i < entryCount; ++i)
         {
            m_entrantData[i].Serialize(writer);
         }
      }

      public void DeserializeTeamEntries(NetworkUtils.Reader reader)
      {
         // Reads at most as many entries as there are local records. Entries are matched by
         // entrant, not by position, so the sender's order does not matter.
         int entryCount = Math.Min(reader.ReadInt32(), m_entrantData.Length);
         for (int i = 0; i < entryCount; ++i)
         {
            GameDesign.GDEntrantObject entrant = reader.ReadGDObject() as GameDesign.GDEntrantObject;
            EntrantData entryData = entrant != null ? GetEntrantData(entrant) : null;
            if (entryData != null)
            {
               entryData.Deserialize(reader);
            }
            else
            {
               // For a null or unknown entrant the kill count is still read and thrown away, which
               // keeps the reader aligned with the next entry.
               reader.ReadInt32();
            }
         }

         // Ranks are not in the stream, so they are rebuilt from the new kill counts.
         RefreshRanks();
      }

      #endregion // Serialising

      #region Event Callback

      /// <summary>
      /// Scores only vehicle kills during Playing. The second branch covers two cases: a destroyed
      /// vehicle whose owner is the one credited, or a kill with no owner whose current aggressor
      /// is the vehicle itself. In either case the vehicle's owner loses one point, and the count
      /// never goes below zero.
      /// </summary>
      private void OnGDEvent(ref GDEventData eventData)
      {
         if (CurrentState == ELevelFlowState.Playing &&
            eventData.Type == GDEventType.Kill &&
            eventData.Context.CurrentObject is GDVehicleObject)
         {
            // A kill with an owner credits that owner with one point, unless the owner wrecked
            // its own vehicle.
            GDEntrantObject aggressor = eventData.Context.Owner;
            if (aggressor != null && aggressor != eventData.Context.CurrentObject.Context.Owner)
            {
               EntrantData entrantData = GetEntrantData(aggressor);
               ++entrantData.Kills;

               // Scoring actions are looked up by the aggressor's lobby index. An entrant without
               // a persona gets no actions, but the point still counts.
               GameModeLocalDeathmatchProperties.PerPlayerActions playerActions = null;
               Player.Persona persona = aggressor.Persona;
               if (persona != null)
               {
                  Player.DAOLobby lobbyData = persona.GetDAO<Player.DAOLobby>();
                  int lobbyPlayerIndex = lobbyData.LobbyIndex;
                  playerActions = m_localDeathmatchProperties.GetPlayerActions(lobbyPlayerIndex);
               }

               if (playerActions != null && playerActions.OnPointScoredActions != null)
               {
                  GameDesign.GDContext context = aggressor.Context;
                  playerActions.OnPointScoredActions.Execute(ref context);
               }

               // Every score change re-ranks all entrants at once, so GetEntrantRank and
               // GetWinningEntrant reflect the kill immediately.
               RefreshRanks();
            }
            else if (eventData.Context.CurrentObject != null &&
                     (aggressor != null || eventData.Context.CurrentAggressor == eventData.Context.CurrentObject))
            {
               aggressor = eventData.Context.CurrentObject.Context.Owner;
               EntrantData entrantData = GetEntrantData(aggressor);
               entrantData = GetEntrantData(aggressor);
               // A point is only taken when there is one to take, so kills never go negative and
               // no point-lost actions fire at zero.
               if (entrantData.Kills > 0)
               {
                  --entrantData.Kills;

                  GameModeLocalDeathmatchProperties.PerPlayerActions playerActions = null;
                  Player.Persona persona = aggressor.Persona;
                  if (persona != null)
                  {
                     Player.DAOLobby lobbyData = persona.GetDAO<Player.DAOLobby>();
                     int lobbyPlayerIndex = lobbyData.LobbyIndex;
                     playerActions = m_localDeathmatchProperties.GetPlayerActions(lobbyPlayerIndex);
                  }

                  if (playerActions != null && playerActions.OnPointLostActions != null)
                  {
                     GameDesign.GDContext context = aggressor.Context;
                     playerActions.OnPointLostActions.Execute(ref context);
                  }

                  RefreshRanks();
               }
            }
         }
      }

      #endregion // Event Callback

      #region Calculations
      
      /// <summary>
      /// Ranks entrants by kills, highest first, with tied entrants sharing the better rank.
      /// Example with kills [2, 5, 5, 1]: the sort gives scores [1, 2, 5, 5] with indices [3, 0, 1,
      /// 2] (tie order may vary). The reverse pass gives those entrants ranks 3, 2, 1, 0, and the
      /// tie pass copies rank 0 to the other 5. That leaves ranks 2, 0, 0, 3 for entrants 0 to 3,
      /// and rank 1 is skipped.
      /// </summary>
      private void RefreshRanks()
      {
         // reset rankings
         int entrantCount = m_entrantData.Length;
         for (int i = 0; i < entrantCount; ++i)
         {
            m_entrantIndicesScratchBuffer[i] = i;
            m_entrantScoresScratchBuffer[i] = m_entrantData[i].Kills;
         }

         // sorted by lowest kills
         Array.Sort(m_entrantScoresScratchBuffer, m_entrantIndicesScratchBuffer);

         // update rankings in reverse
         for (int i = 0; i < entrantCount; ++i)
         {
            int dataIndex = m_entrantIndicesScratchBuffer[i];
            // The last sorted slot holds the most kills and gets rank 0; the first slot gets
            // entrantCount - 1.
            int rank = entrantCount - i - 1;
            m_entrantData[dataIndex].Rank = rank;
         }

         // adjust the ranks for ties
         for (int i = entrantCount - 2; i >= 0; --i)
         {
            // Walking from the top of the sorted order downward lets a shared rank pass along a
            // run of equal scores, so three tied leaders all end up at 0.
            EntrantData currentEntry = m_entrantData[m_entrantIndicesScratchBuffer[i]];
            EntrantData nextEntry = m_entrantData[m_entrantIndicesScratchBuffer[i + 1]];
            if (currentEntry.Kills == nextEntry.Kills)
            {
               currentEntry.Rank = nextEntry.Rank;
            }
         }
      }

      /// <summary>
      /// Returns the first entrant in array order with rank 0, or null if none has it. After Start
      /// or Restart all ranks are 0, so until a kill is scored this is the first entrant.
      /// </summary>
      public GameDesign.GDEntrantObject GetWinningEntrant()
      {
         GameDesign.GDEntrantObject winner = null;

         int entrantDataCount = m_entrantData.Length;
         for (int i = 0; i < entrantDataCount; ++i)
         {
            if (m_entrantData[i].Rank == 0)
            {
               winner = m_entrantData[i].Entrant;
               break;
            }
         }

         return winner;
      }

      #endregion // Calculations
   }
}
