/*
 * Runs the elimination game mode on top of the shared level flow: it registers the mode's states,
 * picks a points limit, and keeps two per-entrant arrays built in the same entrant order. One is a
 * host-owned record of points, rank, elimination order and last increment that is serialised to
 * clients; the other is a local record of progress, local rank and elimination order.
 * OnPlayerEliminated queues eliminations, and Update batches them once the cooldown buffer runs
 * out, with the host turning each batch into averaged point changes. At round end the host either
 * draws or awards the winner, then requests the draw or dance state with serialised parameters.
 * Camera logic, post-process focus and a zoom audio parameter follow the current state.
 */
using System;
using System.Collections.Generic;
using Engine;
using Engine.Audio;
using Engine.Graphics;
using GameDesign;
using Player;
using NetworkUtils;
using UI;
using UnityEngine;

namespace Gameplay
{
  public class LevelFlowElimination : LevelFlow
  {
    /// <summary>
    /// Zoom audio value used outside the Playing and Countdown states and restored on destroy, so
    /// the parameter never stays at a playing-camera zoom level.
    /// </summary>
    private const float c_defaultZoomParameterValue = 1f;

    /// <summary>
    /// Game mode notification ids, cast to int when registered; values start at 1 and the next
    /// members follow on from it. Only RoundWin is sent from this class.
    /// </summary>
    public enum EUiNotificationEliminationExtension
    {
      RoundWin = 1,
      RoundDraw,
      OvertimeActivated,
    }

    protected CameraLogic m_celebrationCameraLogic;
    protected PostProcessLogicElimination m_postProcessLogic;
    protected CameraLogicEliminationPlaying m_playingCameraLogic;
    /// <summary>
    /// Read in the constructor and may be null; the dance camera blend then falls back to one
    /// second.
    /// </summary>
    private EliminationCelebrationCameraProperties m_eliminationDanceCameraProperties;


    // this list maintains the rankings as decided by the host.
    // only serialise on the host.
    // read on clients.
    private EntrantRank[] m_hostControlledEntrantData;

    // this list represents the local rankings, the original one on the host then being respected by all clients.
    // all information sent on the network for rankings calculations will be about this list
    private EliminationData[] m_entrantDataLocal;
    /// <summary>
    /// Entrants tied in a draw: filled and shuffled by the host in OnRoundDraw, or rebuilt on
    /// clients by DeserializeDrawData, and read by index for the results reel.
    /// </summary>
    private List<GDEntrantObject> m_drawnEntrants = new List<GDEntrantObject>();
    private List<GDEntrantObject> m_queuedEntrantEliminations; // cached queued local eliminations, synch with host if rankings need changing.

    // Scratch buffers to be used when ranking entrants
    private int[] m_entrantIndicesScratchBuffer;
    /// <summary>
    /// Both scratch buffers are sized to the entrant count in InitialiseRankings and overwritten by
    /// every call to UpdateLocalEntrantRanks and UpdateHostRankings, so their contents mean nothing
    /// between calls.
    /// </summary>
    private float[] m_entrantScoresScratchBuffer;

    /// <summary>
    /// Chosen in Start from the per-entrant-count table; every entrant starts at half of it, and
    /// any host points reaching it end the game.
    /// </summary>
    private int m_pointsLimit;
    private int m_currentRoundNumber;
    /// <summary>
    /// Seconds since the last batch of eliminations was processed; it only advances while
    /// eliminations are queued during Playing and is reset to zero each time a batch is processed.
    /// </summary>
    private float m_eliminationCooldownTimer;
    private GameModeEliminationProperties m_eliminationProperties;
    private UiAudioEventCache m_uiAudioEventCache;

    /// <summary>
    /// True while the cooldown is still below the configured buffer, so eliminations arriving
    /// inside that window are batched and scored together. Needs Initialise to have set the
    /// properties first.
    /// </summary>
    public bool EliminationBufferActive { get { return m_eliminationCooldownTimer < m_eliminationProperties.EliminationBuffer; } }
    public int PointsLimit { get { return m_pointsLimit; } }
    public int CurrentRoundNumber { get { return m_currentRoundNumber; } }
    public GameModeEliminationProperties EliminationProperties { get { return m_eliminationProperties; } }


    /// <summary>
    /// Only the dance camera properties are read here; the mode properties are set later in
    /// Initialise, so nothing that reads them works before that call.
    /// </summary>
    public LevelFlowElimination( LevelFlowSystem system ) : base(system)
    {
      m_eliminationDanceCameraProperties = GameAssetSystem.GetAsset<CameraProperties>( ).EliminationCelebration;
      if ( m_eliminationDanceCameraProperties == null )
      {
        DebugLog.LogError("Unable to access elimination dance camera properties!");
      }
    }

    /// <summary>
    /// Returns the spawn group chosen by whichever of the respawning or draw states is current, and
    /// null in every other state or if the registered state has another type.
    /// </summary>
    public VehicleSpawnGroup GetRecoverySpawnGroup()
    {
      VehicleSpawnGroup result = null;

      if (CurrentState == ELevelFlowState.EliminationRespawning)
      {
        LevelFlowStateEliminationRespawning state = GetState(ELevelFlowState.EliminationRespawning) as LevelFlowStateEliminationRespawning;
        if (state != null)
        {
          result = state.SelectedSpawnGroup;
        }
      }
      else if (CurrentState == ELevelFlowState.EliminationDraw)
      {
        LevelFlowStateEliminationDraw state = GetState(ELevelFlowState.EliminationDraw) as LevelFlowStateEliminationDraw;
        if (state != null)
        {
          result = state.SelectedSpawnGroup;
        }
      }

      return result;
    }

    /// <summary>
    /// Returns the first host entry still holding elimination order -1; when several entries hold
    /// -1, as after a draw, the earliest in the array wins. Null when every entrant has an order.
    /// </summary>
    public GDEntrantObject GetWinningEntrant()
    {
      GDEntrantObject result = null;

      for (int i = 0, count = m_hostControlledEntrantData.Length; i < count; ++i)
      {
        int eliminationOrder = m_hostControlledEntrantData[i].EliminationOrder;
        if (eliminationOrder == -1)
        {
          result = m_hostControlledEntrantData[i].EntrantObject;
          break;
        }
      }

      return result;
    }

    /// <summary>
    /// Prefers the entrant not yet eliminated with the highest progress; any progress of zero or
    /// more beats the -1 start. If every entrant has been eliminated, it falls back to the one with
    /// the highest elimination order, the last one out: for orders 0, 2 and 1 that is the second
    /// entry. Ties keep the earlier entry.
    /// </summary>
    public GDEntrantObject GetLocalWinningEntrant()
    {
      GDEntrantObject result = null;
      GDEntrantObject fallbackResult = null;
      float leadingProgress = -1f;
      int elimOrder = -1;
      for (int i = 0, count = m_entrantDataLocal.Length; i < count; ++i)
      {
        GDEntrantObject entrant = m_entrantDataLocal[i].EntrantObject;
        int newElimOrder = m_entrantDataLocal[i].EliminationOrder;

        if (newElimOrder > elimOrder)
        {
          elimOrder = newElimOrder;
          fallbackResult = entrant;
        }
        float progress = m_entrantDataLocal[i].CurrentProgress;
        if (newElimOrder == -1 && progress > leadingProgress)
        {
          leadingProgress = progress;
          result = entrant;
        }
      }

      return (result != null) ? result : fallbackResult;
    }

    public int GetDrawnEntrantsCount() { return m_drawnEntrants.Count; }

    /// <summary>
    /// Out-of-range indexes give null instead of throwing.
    /// </summary>
    public GDEntrantObject GetDrawnEntrant(int index)
    {
      GDEntrantObject returnEntrant = null;
      if (index >= 0 && index < m_drawnEntrants.Count)
      {
        returnEntrant = m_drawnEntrants[index];
      }
      return returnEntrant;
    }

    /// <summary>
    /// True once any entrant's host points have reached the limit; an empty host array gives false.
    /// </summary>
    public bool IsFinalRoundResults()
    {
      bool result = false;

      for (int i = 0, count = m_hostControlledEntrantData.Length; i < count; ++i)
      {
        if (m_hostControlledEntrantData[i].Points >= m_pointsLimit)
        {
          result = true;
          break;
        }
      }

      return result;
    }

    /// <summary>
    /// Outside Playing this reports whether overtime is active now; during Playing it reports the
    /// playing state's record of whether overtime was active when the round started.
    /// </summary>
    public bool WasRoundStartedInOvertime()
    {
      bool result = OvertimeActive;
      if (CurrentState == ELevelFlowState.Playing)
      {
        LevelFlowStateEliminationPlaying state = GetState(ELevelFlowState.Playing) as LevelFlowStateEliminationPlaying;
        result = state.RoundStartedInOvertime;
      }
      return result;
    }

    /// <summary>
    /// The first increment is the amount OnRoundWon gives the round winner; tables exist only for
    /// two to six entrants, so other counts, or an empty table, give 0.
    /// </summary>
    public int GetMaxAvailableRoundPoints()
    {
      int result = 0;
      int vehicleCount = m_hostControlledEntrantData.Length;
      int[] increments = GetPointsIncrements(vehicleCount);

      if (increments != null && increments.Length > 0)
      {
        result = increments[0];
      }

      return result;
    }

    /// <summary>
    /// Same test as IsFinalRoundResults: any host entry at or above the points limit.
    /// </summary>
    public bool IsGameFinished()
    {
      for (int i = 0, count = m_hostControlledEntrantData.Length; i < count; ++i)
      {
        if (m_hostControlledEntrantData[i].Points >= m_pointsLimit)
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Runs the designer actions for AI or player eliminations, records a local elimination order,
    /// and queues the entrant for the next batch in Update. Points are not changed here.
    /// </summary>
    public virtual void OnPlayerEliminated( GDEntrantObject entrant )
    {
      if (entrant != null)
      {
        GDContext context = entrant.Context;
        if (entrant.Persona.IsNPC)
        {
          m_eliminationProperties.EventActions.AiEliminatedActions.Execute(ref context);
        }
        else
        {
          m_eliminationProperties.EventActions.PlayerEliminatedActions.Execute(ref context);
        }
      }

      // Despite its name this holds the entrant's array index; the order itself is the count of
      // other entrants already holding an order, so with two already out the new one gets 2.
      int localEliminationOrder = -1;
      int alreadyEliminatedThisRound = 0;
      for (int i = 0, count = m_entrantDataLocal.Length; i < count; ++i)
      {
        if (m_entrantDataLocal[i].EntrantObject == entrant)
        {
          localEliminationOrder = i;
        }
        else if (m_entrantDataLocal[i].EliminationOrder != -1)
        {
          alreadyEliminatedThisRound++;
        }
      }
      m_entrantDataLocal[localEliminationOrder].EliminationOrder = alreadyEliminatedThisRound;

      // Held until the cooldown runs out, so close eliminations share one averaged increment, or
      // become a draw if the round ends first.
      m_queuedEntrantEliminations.Add(entrant);

      GDEventSystem.Instance().RegisterLevelFlowNotification(
        (int)LevelFlowNotification.EntrantEliminated, 
        0, 
        entrant);

      // The player-out audio flow only starts when the eliminated entrant is the local lead and
      // there is at most one local persona.
      if (entrant == EntrantSystem.Instance().LocalLeadEntrant &&
         PersonaManager.Instance().LocalPersonaCount <= 1)
      {
        AudioSystem.Instance().m_flowManager.StartFlow(FlowType.EventPlayerOutActive);
      }
    }

    /// <summary>
    /// Only the host decides the round result; clients follow the state change and data it sends. A
    /// null survivor with two or more queued eliminations is a draw, and every other case,
    /// including a null survivor with one or none queued, takes the win path.
    /// </summary>
    public void OnRoundEnded(GDEntrantObject remainingEntrant)
    {
      if (IsHost)
      {
        if (remainingEntrant == null && m_queuedEntrantEliminations.Count > 1)
        {
          // draw
          OnRoundDraw();
        }
        else
        {
          OnRoundWon(remainingEntrant);
        }
      }
    }

    public void SendRoundWinMessages(GDEntrantObject winningEntrant)
    {
      GDEventSystem.Instance().RegisterGameModeNotification(
        (int)EUiNotificationEliminationExtension.RoundWin,
        0,
        winningEntrant);
    }

    /// <summary>
    /// Drops eliminations still waiting for the cooldown so none of them are scored later.
    /// </summary>
    public void OnRoundRestart()
    {
      m_queuedEntrantEliminations.Clear();
    }

    /// <summary>
    /// Only entrants with a live vehicle are reset, which rebinds their progress component and
    /// clears their elimination order to -1; entrants without one keep their previous values.
    /// </summary>
    public void OnRoundStart()
    {
      AudioSystem.Instance().m_flowManager.StartFlow(FlowType.EventInProgress);

      for (int i = 0, count = m_entrantDataLocal.Length; i < count; ++i)
      {
        if (m_entrantDataLocal[i].EntrantObject.Vehicle != null && !m_entrantDataLocal[i].EntrantObject.Vehicle.IsDestroyed)
        {
          m_entrantDataLocal[i].Reset();
        }
      }
    }

    /// <summary>
    /// The round number only advances after a result, so a draw leaves it unchanged for the next
    /// round.
    /// </summary>
    public void OnRoundLeave(bool endedInDraw)
    {
      AudioSystem.Instance().m_flowManager.StartFlow(FlowType.EventInterRound);

      if (!endedInDraw)
      {
        m_currentRoundNumber++;
      }
    }

    /// <summary>
    /// Common states cover init, vehicle selection and intro, the intro using the elimination entry
    /// of the intro properties; the rest are elimination-specific.
    /// </summary>
    protected override void RegisterLevelFlowStates()
    { 
      IntroSequenceProperties introProperties = GameAssetSystem.GetAsset<IntroSequenceProperties>();
      IntroSequencePropertiesEntry props = introProperties.Elimination;
      RegisterState(ELevelFlowState.Init, new LevelFlowStateCommonInit(this));
      RegisterState(ELevelFlowState.VehicleSelection, new LevelFlowStateCommonVehicleSelection(this));
      RegisterState(ELevelFlowState.Intro, new LevelFlowStateCommonIntro(this, props));
      RegisterState(ELevelFlowState.Playing, new LevelFlowStateEliminationPlaying(this));
      RegisterState(ELevelFlowState.EliminationDance, new LevelFlowStateEliminationDance(this));
      RegisterState(ELevelFlowState.EliminationRespawning, new LevelFlowStateEliminationRespawning(this));
      RegisterState(ELevelFlowState.EliminationCountdown, new LevelFlowStateEliminationCountdown(this));
      RegisterState(ELevelFlowState.EliminationDraw, new LevelFlowStateEliminationDraw(this));
      RegisterState(ELevelFlowState.Finishing, new LevelFlowStateEliminationFinishing(this));
      RegisterState(ELevelFlowState.Outro, new LevelFlowStateEliminationOutro(this));
    }

    /// <summary>
    /// The subsystem groups are set up after the base and torn down in reverse order in OnDestroy.
    /// The cast gives null if the current mode properties are not elimination properties.
    /// </summary>
    public override void Initialise()
    {
      base.Initialise();

      GameSubsystemManager.Instance().InitGroup(GameSubsystemGroup.Battle);
      GameSubsystemManager.Instance().InitGroup(GameSubsystemGroup.Elimination);
      
      m_eliminationProperties = GameModeSpecificProperties.GetCurrentGameModeProperties() as GameModeEliminationProperties;
      m_uiAudioEventCache = GameAssetSystem.GetAsset<UiAudioEventCache>();
    }

    public override void OnDestroy()
    {
      // reset the zoom value
      UpdateCameraZoomAudioParameter(c_defaultZoomParameterValue);

      // Groups are destroyed in reverse of their creation in Initialise, before the base class
      // tears down.
      GameSubsystemManager.Instance().DestroyGroup(GameSubsystemGroup.Elimination);
      GameSubsystemManager.Instance().DestroyGroup(GameSubsystemGroup.Battle);

      base.OnDestroy();
    }

    /// <summary>
    /// Picks the points limit from the table indexed by entrant count minus two, so four entrants
    /// read index 2. Counts with no entry, such as eight entrants against a five-entry table, use
    /// the last entry. The rankings are built after the limit is set because every entrant starts
    /// at half of it.
    /// </summary>
    public override void Start()
    {
      base.Start();

      int entrantCount = EntrantSystem.Instance().GetEntrantCount();
      int arrayIndex = entrantCount - 2; // two-player at index 0, go up from there.
      int listSize = m_eliminationProperties.TargetPointsPerEntrantCount.Count;
      if (arrayIndex >= 0 && arrayIndex < listSize)
      {
        m_pointsLimit = m_eliminationProperties.TargetPointsPerEntrantCount[arrayIndex];
      }
      else
      {
        // for large player counts etc where a specific entry is not provided just use the maximum
        m_pointsLimit = m_eliminationProperties.TargetPointsPerEntrantCount[listSize - 1];
      }

      LevelLoadingContext.Instance().PointsLimit = m_pointsLimit;
      LevelLoadingContext.Instance().TimeLimit = m_eliminationProperties.TimeLimit;

      m_currentRoundNumber = 0;
      InitialiseRankings();
    }

    /// <summary>
    /// Resets the round count, queue and cooldown and rebuilds the rankings, keeping the points
    /// limit chosen in Start.
    /// </summary>
    public override void Restart()
    {
      base.Restart();

      m_queuedEntrantEliminations.Clear();
      m_eliminationCooldownTimer = 0;

      m_currentRoundNumber = 0;

      InitialiseRankings();
    }

    public override void RequestFinish()
    {
      if (IsHost)
      {
        // The host forces a final order: local orders become i - 1, so entry 0 keeps -1 as the
        // winner, and host points become limit - i, so entry 0 reaches the limit. With three
        // entrants and limit 10 that gives points 10, 9 and 8 and ranks 0, 1 and 2 after
        // UpdateHostRankings, which also copies these orders into the host records.
        for (int i = 0, count = m_entrantDataLocal.Length; i < count; ++i)
        {
          m_entrantDataLocal[i].EliminationOrder = i - 1; // not required to add 1; winner will stay at -1
        }

        // Winner first, then subsequent entries all below.
        for (int i = 0, count = m_hostControlledEntrantData.Length; i < count; ++i)
        {
          m_hostControlledEntrantData[i].Points = m_pointsLimit - i;
        }

        UpdateHostRankings();
      }
      
      base.RequestFinish();
    }

    /// <summary>
    /// Host rank, 0 being first. An entrant not in the array gets the array length, one past the
    /// last real rank.
    /// </summary>
    public override int GetEntrantRank(GDEntrantObject entrant)
    {
      int lastRank = m_hostControlledEntrantData.Length;
      for (int i = 0, count = m_hostControlledEntrantData.Length; i < count; ++i)
      {
        if (m_hostControlledEntrantData[i].EntrantObject == entrant)
        {
          lastRank = m_hostControlledEntrantData[i].Rank;
          break;
        }
      }

      return lastRank;
    }

    /// <summary>
    /// Host points, 0 for an entrant not in the array.
    /// </summary>
    public override int GetEntrantPoints(GDEntrantObject entrant)
    {
      int points = 0;
      for (int i = 0, count = m_hostControlledEntrantData.Length; i < count; ++i)
      {
        if (m_hostControlledEntrantData[i].EntrantObject == entrant)
        {
          points = m_hostControlledEntrantData[i].Points;
        }
      }

      return points;
    }
    
    /// <summary>
    /// Host elimination order for the round: -1 while not eliminated, and 0 for an entrant not in
    /// the array.
    /// </summary>
    public int GetEndOfRoundEntrantEliminationOrder(GDEntrantObject entrant)
    {
      int order = 0;
      for (int i = 0, count = m_hostControlledEntrantData.Length; i < count; ++i)
      {
        if (m_hostControlledEntrantData[i].EntrantObject == entrant)
        {
          order = m_hostControlledEntrantData[i].EliminationOrder;
        }
      }

      return order;
    }

    /// <summary>
    /// Points actually gained or lost at the last change, after the limit and zero clamps; 0 for an
    /// unknown entrant.
    /// </summary>
    public int GetEntrantLastIncrement(GDEntrantObject entrant)
    {
      int increment = 0;
      for (int i = 0, count = m_hostControlledEntrantData.Length; i < count; ++i)
      {
        if (m_hostControlledEntrantData[i].EntrantObject == entrant)
        {
          increment = m_hostControlledEntrantData[i].LastIncrement;
        }
      }

      return increment;
    }

    /// <summary>
    /// Local ranks come from UpdateLocalEntrantRanks, 0 being the leader.
    /// </summary>
    public int GetLocalEntrantRank(GDEntrantObject entrant)
    {
      int entrantCount = m_entrantDataLocal.Length;
      int lastRank = entrantCount - 1; // they're last until proven otherwise!
      for (int i = 0; i < entrantCount; ++i)
      {
        if (m_entrantDataLocal[i].EntrantObject == entrant)
        {
          lastRank = m_entrantDataLocal[i].LocalRank;
          break;
        }
      }

      return lastRank;
    }

    /// <summary>
    /// Local order, -1 while the entrant is still in the round; an unknown entrant gets 0, the same
    /// value as the first one out.
    /// </summary>
    public int GetLocalEliminationOrder(GDEntrantObject entrant)
    {
      int localEliminationOrder = 0;
      for (int i = 0, count = m_entrantDataLocal.Length; i < count; ++i)
      {
        if (m_entrantDataLocal[i].EntrantObject == entrant)
        {
          localEliminationOrder = m_entrantDataLocal[i].EliminationOrder;
          break;
        }
      }

      return localEliminationOrder;
    }
    
    public override PlayerFlow CreatePlayerFlow(GDPlayerFlowComponent component)
    {
      return new PlayerFlowElimination(component);
    }

    /// <summary>
    /// Only sets the flag; overtime scoring is handled in ProcessEliminatedEntrants, which checks
    /// whether the round started in overtime.
    /// </summary>
    protected  override void ActivateOvertimeInternal()
    {
      m_overtimeActivated = true;
    }

    /// <summary>
    /// Local ranks are refreshed every Playing frame. Queued eliminations are processed once the
    /// cooldown reaches the buffer; the timer is reset before processing, then advances by this
    /// frame's time, and only advances while something was queued at the start of the frame.
    /// </summary>
    public override void Update()
    {
      base.Update();

      if (CurrentState == ELevelFlowState.Playing)
      {
        UpdateLocalEntrantRanks();

        if (m_queuedEntrantEliminations != null && m_queuedEntrantEliminations.Count > 0)
        {
          if (!EliminationBufferActive)
          {
            m_eliminationCooldownTimer = 0f;
            ProcessEliminatedEntrants();
          }

          m_eliminationCooldownTimer += Time.deltaTime;
        }
      }
    }

    /// <summary>
    /// The post-process template has to be initialised before the post-process logic is created
    /// from it. DestroyCameras releases the same four camera objects.
    /// </summary>
    protected override void InitialiseCameras()
    {
      CameraManager cameraManager = CameraManager.Instance();
      m_introCameraLogic = cameraManager.CreateCameraLogic<CameraLogicOrbitalIntro>();
      m_playingCameraLogic = cameraManager.CreateCameraLogic<CameraLogicEliminationPlaying>();
      m_celebrationCameraLogic = cameraManager.CreateCameraLogic<CameraLogicEliminationCelebration>();

      InitialisePostProcessCameraTemplate();
      m_postProcessLogic = cameraManager.CreatePostProcessLogic<PostProcessLogicElimination>(m_cameraPostProcessLogicTemplate);

      m_smoothTransition = new SmoothCameraTransition("IntroCamTransition");
    }

    protected override void DestroyCameras()
    {
      CameraManager cameraManager = CameraManager.Instance();
      cameraManager.DestroyPostProcessLogic(m_postProcessLogic);
      cameraManager.DestroyCameraLogic(m_celebrationCameraLogic);
      cameraManager.DestroyCameraLogic(m_playingCameraLogic);
      cameraManager.DestroyCameraLogic(m_introCameraLogic);
      
      // Fields are nulled so the focus methods, which check for null, stop using destroyed logic.
      m_postProcessLogic = null;
      m_introCameraLogic = null;
      m_playingCameraLogic = null;
      m_celebrationCameraLogic = null;
      m_smoothTransition = null;
    }

    /// <summary>
    /// Dance blends to the celebration camera with the smooth transition, using one second when no
    /// dance properties were found. Respawning, countdown, finishing and outro switch straight to
    /// the playing camera with no transition. Other states keep what the base class set.
    /// </summary>
    protected override void UpdateCameraForStateChange(ELevelFlowState previousState, ELevelFlowState newState)
    {
      base.UpdateCameraForStateChange(previousState, newState);

      switch (newState)
      {
      case ELevelFlowState.EliminationDance:
        {
          float blendDuration = m_eliminationDanceCameraProperties != null ? m_eliminationDanceCameraProperties.AnimationBlendDuration : 1f;
          CameraManager cameraManager = CameraManager.Instance();
          cameraManager.SetCameraLogic(CameraID.GameCamera0, m_celebrationCameraLogic, m_smoothTransition, blendDuration, true);
          break;
        }
      case ELevelFlowState.EliminationRespawning:
      case ELevelFlowState.EliminationCountdown:
      case ELevelFlowState.Finishing:
      case ELevelFlowState.Outro:
        {
          CameraManager cameraManager = CameraManager.Instance();
          cameraManager.SetCameraLogic(CameraID.GameCamera0, m_playingCameraLogic, null, 0f, true);
          break;
        }
      default:
        break;
      }
    }

    /// <summary>
    /// Overwrites the ref argument with a default transform first and returns the same value, so
    /// callers get a default in any state or case not matched below. Dance, finishing and outro
    /// focus on the host winner's vehicle.
    /// </summary>
    public GenericTransform GetCurrentCameraFocusTransform(ref GenericTransform focusTransform)
    {
      focusTransform = new GenericTransform();

      switch (CurrentState)
      {
      case ELevelFlowState.Playing:
      case ELevelFlowState.EliminationRespawning:
      case ELevelFlowState.EliminationCountdown:
        if (m_playingCameraLogic != null)
        {
          focusTransform = m_playingCameraLogic.FocusTransform;
        }
        break;

      case ELevelFlowState.Intro:
        CameraLogicOrbitalIntro introLogic = m_introCameraLogic as CameraLogicOrbitalIntro;
        if (introLogic != null)
        {
          focusTransform = introLogic.FocusTransform;
        }
        break;

      case ELevelFlowState.EliminationDance:
      case ELevelFlowState.Finishing:
      case ELevelFlowState.Outro:
      {
        GDEntrantObject winningEntrant = GetWinningEntrant();
        if (winningEntrant != null && winningEntrant.Vehicle != null)
        {
          focusTransform = winningEntrant.Vehicle.Transform;
        }
        break;
      }

      default:
        break;
      }

      return focusTransform;
    }

    protected override CameraLogic SelectMainPlayingCamera()
    {
      return m_playingCameraLogic;
    }

    protected override PostProcessLogic SelectLocalLeadPostProcessLogic()
    {
      return m_postProcessLogic;
    }

    /// <summary>
    /// Runs for the current state after the base update; each branch sets the post-process target
    /// and the zoom audio parameter, and other states leave both as they are.
    /// </summary>
    protected override void UpdateCameraForState(ELevelFlowState state)
    {
      base.UpdateCameraForState(state);

      switch (state)
      {
      case ELevelFlowState.Playing:
      case ELevelFlowState.EliminationCountdown:
        UpdateCameraFocusPlaying();
        break;
      case ELevelFlowState.Intro:
        UpdateCameraFocusIntro();
        break;
      case ELevelFlowState.EliminationDance:
      case ELevelFlowState.Finishing:
      case ELevelFlowState.Outro:
        UpdateCameraFocusDance();
        break;
      default:
        break;
      }
    }

    /// <summary>
    /// Zoom comes from the playing camera's tween, or 1 when there is no playing camera; the
    /// post-process target follows the camera focus.
    /// </summary>
    private void UpdateCameraFocusPlaying()
    {
      float currentZoomLevel = c_defaultZoomParameterValue;

      if (m_playingCameraLogic != null)
      {
        currentZoomLevel = m_playingCameraLogic.CameraZoomTween;

        if (m_postProcessLogic != null)
        {
          m_postProcessLogic.SetTargetTransform(m_playingCameraLogic.FocusTransform);
        }
      }

      UpdateCameraZoomAudioParameter(currentZoomLevel);
    }

    private void UpdateCameraFocusIntro()
    {
      if (m_postProcessLogic != null)
      {
        CameraLogicOrbitalIntro introCameraLogic = m_introCameraLogic as CameraLogicOrbitalIntro;
        if (introCameraLogic != null)
        {
          m_postProcessLogic.SetTargetTransform(introCameraLogic.FocusTransform);
        }
      }

      UpdateCameraZoomAudioParameter(c_defaultZoomParameterValue);
    }

    private void UpdateCameraFocusDance()
    {
      if (m_postProcessLogic != null)
      {
        GDEntrantObject winningEntrant = GetWinningEntrant();
        if (winningEntrant != null && winningEntrant.Vehicle != null)
        {
          m_postProcessLogic.SetTargetTransform(winningEntrant.Vehicle.transform);
        }
      }

      UpdateCameraZoomAudioParameter(c_defaultZoomParameterValue);
    }

    /// <summary>
    /// An id of -1 turns the zoom parameter off; a missing cache or an unknown parameter also
    /// leaves it unchanged.
    /// </summary>
    private void UpdateCameraZoomAudioParameter(float currentZoomLevel)
    {
      if ( m_eliminationProperties != null && m_eliminationProperties.EventActions.ZoomUiAudioParameter != -1)
      {
        SoundParameter parameter = null;
        if (m_uiAudioEventCache != null)
        {
          parameter = m_uiAudioEventCache.GetSoundParameter(m_eliminationProperties.EventActions.ZoomUiAudioParameter);
        }
        if (parameter != null)
        {
          parameter.Set(currentZoomLevel);
        }
      }
    }

    /// <summary>
    /// Each record is the entrant reference followed by Rank, EliminationOrder, Points and
    /// LastIncrement, in the order EntrantRank.Deserialize reads them back.
    /// </summary>
    public void SerializeEntrantRankings( Writer writer )
    {
      for (int i = 0, count = m_hostControlledEntrantData.Length; i < count; ++i)
      {
        writer.Write(m_hostControlledEntrantData[i].EntrantObject);
        m_hostControlledEntrantData[i].Serialize(writer);
      }
    }

    /// <summary>
    /// Reads one record per local host entry and matches it by entrant, so the array order may
    /// differ between machines but the entrant count must be the same. A record with no matching
    /// entrant only logs an error.
    /// </summary>
    public void DeserializeEntrantRankings(Reader reader)
    {
      for (int i = 0, count = m_hostControlledEntrantData.Length; i < count; ++i)
      {
        GDEntrantObject entrant = reader.ReadGDObject() as GDEntrantObject;
        int j = 0;
        for (; j < count; ++j)
        {
          if (m_hostControlledEntrantData[j].EntrantObject == entrant)
          {
            m_hostControlledEntrantData[j].Deserialize(reader);
            break;
          }
        }
        if (j >= count)
        {
          DebugLog.LogError("Unable to find elimination data for entrant");
        }
      }
    }

    /// <summary>
    /// Count first, then each entrant reference in the shuffled order, so clients rebuild the same
    /// reel order.
    /// </summary>
    public void SerializeDrawData(Writer writer)
    {
      int drawCount = m_drawnEntrants.Count;
      writer.Write(drawCount);
      for (int i = 0; i < drawCount; ++i)
      {
        writer.Write(m_drawnEntrants[i]);
      }
    }

    /// <summary>
    /// Clears first so a draw never mixes with the previous one; a reference that does not read
    /// back as an entrant is added as null.
    /// </summary>
    public void DeserializeDrawData(Reader reader)
    {
      m_drawnEntrants.Clear();
      int entrantCount = reader.ReadInt32();
      for (int i = 0; i < entrantCount; ++i)
      {
        GDEntrantObject entrant = reader.ReadGDObject() as GDEntrantObject;
        m_drawnEntrants.Add(entrant);
      }
    }
    
    /// <summary>
    /// Host only. Every entrant still queued is treated as drawn: its host elimination order goes
    /// back to -1 and it joins the shuffled draw list. The queue is cleared without scoring, so
    /// these eliminations get no increment, and the draw state is requested with its serialised
    /// parameters.
    /// </summary>
    private void OnRoundDraw()
    {
      m_drawnEntrants.Clear();

      int entrantCount = m_hostControlledEntrantData.Length;
      for (int i = 0, count = m_queuedEntrantEliminations.Count; i < count; ++i)
      {
        GDEntrantObject entrant = m_queuedEntrantEliminations[i];

        // add this entrant to the "drawn out" list, allows results screen to spin them on the reel
        m_drawnEntrants.Add(entrant);

        // hilight the draw losers on the rankings panel
        for (int j = 0; j < entrantCount; ++j)
        {
          if (entrant == m_hostControlledEntrantData[j].EntrantObject)
          {
            m_hostControlledEntrantData[j].EliminationOrder = -1;
            break;
          }
        }
      }
      // only shuffle the state transition doesn't serialise the order of the list a second time.
      GenericUtils.Shuffle(m_drawnEntrants);

      m_queuedEntrantEliminations.Clear();

      Writer writer = StartStateChangeData();
      LevelFlowStateEliminationDraw.SerializeActivationParameters(writer, this);
      RequestStateChange(ELevelFlowState.EliminationDraw, writer);
    }

    /// <summary>
    /// Host only. Pending eliminations are scored first so their points are in place before the
    /// winner's. The winner gets the first increment, capped at the limit, and LastIncrement keeps
    /// the real gain: limit 20, points 18 and increment 4 give 20 points and a LastIncrement of 2.
    /// The dance state is then requested with serialised parameters.
    /// </summary>
    private void OnRoundWon(GDEntrantObject remainingEntrant)
    {
      // Should only ever be one, but in case we somehow lose.. well actually...
      if (m_queuedEntrantEliminations.Count > 0)
      {
        m_eliminationCooldownTimer = 0f;
        ProcessEliminatedEntrants();
      }

      // Calculate the points... Give to the entrant in correct order...
      int remainingEntrantIndex = -1;
      int points = 0;
      int vehicleCount = m_hostControlledEntrantData.Length;
      for (int i = 0; i < vehicleCount; ++i)
      {
        if (m_hostControlledEntrantData[i].EntrantObject == remainingEntrant)
        {
          remainingEntrantIndex = i;
          break;
        }
      }
      if (remainingEntrantIndex != -1)
      {
        int[] increment = GetPointsIncrements(vehicleCount);
        // No table for this entrant count means the winner gains nothing.
        int points_to_give = (increment != null) ? increment[0] : 0;
        points = Math.Min(m_hostControlledEntrantData[remainingEntrantIndex].Points + points_to_give, m_pointsLimit);
        m_hostControlledEntrantData[remainingEntrantIndex].LastIncrement = points - m_hostControlledEntrantData[remainingEntrantIndex].Points;
        m_hostControlledEntrantData[remainingEntrantIndex].Points = points;

        m_hostControlledEntrantData[remainingEntrantIndex].EliminationOrder = (vehicleCount - 1); // last place, will be first to be eliminated next round!
        UpdateHostRankings();
      }
      else
      {
        DebugLog.LogError("Unable to find entrant index for winner, error in points calculation!");
      }

      Writer writer = StartStateChangeData();
      LevelFlowStateEliminationDance.SerializeActivationParameters(writer, this);
      RequestStateChange(ELevelFlowState.EliminationDance, writer);
    }
    
    /// <summary>
    /// Both arrays are filled from the entrant system in the same index order, and
    /// UpdateHostRankings and ProcessEliminatedEntrants rely on index i naming the same entrant in
    /// each.
    /// </summary>
    private void InitialiseRankings()
    {
      EntrantSystem system = EntrantSystem.Instance();
      int entrantCount = system.GetEntrantCount();

      // Host specific, containing the "truth" for this elimination
      m_hostControlledEntrantData = new EntrantRank[entrantCount];
      for (int i = 0; i < entrantCount; ++i)
      {
        GDEntrantObject entrant = system.GetEntrant(i);
        m_hostControlledEntrantData[i] = new EntrantRank(entrant);
        // Integer half of the limit, so a limit of 15 starts everyone on 7.
        m_hostControlledEntrantData[i].Points = m_pointsLimit / 2;
        m_hostControlledEntrantData[i].EliminationOrder = -1;
      }

      // Local data, containing presented elimination ordering, and allowing for buffering queued eliminations 
      m_entrantDataLocal = new EliminationData[entrantCount];
      for (int i = 0; i < entrantCount; ++i)
      {
        m_entrantDataLocal[i] = new EliminationData(system.GetEntrant(i));
      }

      m_entrantIndicesScratchBuffer = new int[entrantCount];
      m_entrantScoresScratchBuffer = new float[entrantCount];

      m_queuedEntrantEliminations = new List<GameDesign.GDEntrantObject>(entrantCount);
    }

    /// <summary>
    /// Index 0 is the winner's amount; higher indexes serve earlier eliminations, as worked out in
    /// ProcessEliminatedEntrants. Counts outside two to six give null, which callers treat as zero
    /// points.
    /// </summary>
    protected int[] GetPointsIncrements(int vehicleCount)
    {
      int[] increments = null;
      switch (vehicleCount)
      {
      case 2:
        increments = m_eliminationProperties.TwoPlayerPointsIncrements;
        break;
      case 3:
        increments = m_eliminationProperties.ThreePlayerPointsIncrements;
        break;
      case 4:
        increments = m_eliminationProperties.FourPlayerPointsIncrements;
        break;
      case 5:
        increments = m_eliminationProperties.FivePlayerPointsIncrements;
        break;
      case 6:
        increments = m_eliminationProperties.SixPlayerPointsIncrements;
        break;
      default:
        break;
      }

      return increments;
    }

    /// <summary>
    /// Counts every entrant whose player flow is in the Eliminated state and collects the local
    /// index of each one that is also queued. Queued entrants not yet in that state are dropped
    /// when the queue is cleared.
    /// </summary>
    private void ProcessEliminatedEntrants()
    {
      int entrantCount = m_entrantDataLocal.Length;
      int queuedEliminationCount = m_queuedEntrantEliminations.Count;
      int[] queuedEliminations = new int[queuedEliminationCount];
      int totalEliminated = 0;
      int newEliminations = 0;
      for (int i = 0; i < entrantCount; ++i)
      {
        GDEntrantObject entrant = m_entrantDataLocal[i].EntrantObject;
        GDPlayerFlowComponent flow_comp = entrant.PlayerFlow;

        if (flow_comp.CurrentState == EPlayerFlowState.Eliminated)
        {
          // this one's on the list!
          totalEliminated++;
          for (int j = 0; j < queuedEliminationCount; ++j)
          {
            GDEntrantObject queued_entrant = m_queuedEntrantEliminations[j];
            if (queued_entrant == entrant)
            {
              // The match is removed from the queue and the count decremented so later searches
              // skip it; a duplicate entry is left behind and then dropped by the Clear below.
              queuedEliminations[newEliminations++] = i;
              m_queuedEntrantEliminations.RemoveAt(j);
              queuedEliminationCount--;
              break;
            }
          }
        }
      }
      queuedEliminationCount = newEliminations;
      m_queuedEntrantEliminations.Clear();

      // Work out a healthy increment for these losers. Average points elimination, but ensure never higher than point limit
      // if entrants are only eliminated one by one it's a nice linear progression.  Multiple, and it gets a bit exponential
      if (IsHost && queuedEliminationCount > 0)
      {
        int increment = 0;

        int[] increments = GetPointsIncrements(entrantCount);
        int totalIncrements = 0;
        int incrementCount = (increments != null) ? increments.Length : 0;
        int maxQueuedIndex = totalEliminated - queuedEliminationCount;
        // The batch fills elimination slots from totalEliminated minus the batch size up to
        // totalEliminated - 1, and slot i reads index entrantCount - i - 1, clamped to the table.
        // With four entrants and two eliminated together at the start, slots 0 and 1 read indexes
        // 3 and 2; if those held -3 and -1, the total is -4 and each loser gets -2.
        for (int i = maxQueuedIndex; i < totalEliminated; ++i)
        {
          // * based on how many entrants are left, but just check it is smaller
          int incrementIndex = Math.Min(incrementCount - 1, (entrantCount - i) - 1);
          totalIncrements += (increments != null) ? increments[incrementIndex] : 0;

        }
        // The average is rounded toward zero, so -2.5 becomes -2 and 2.5 becomes 2.
        float averageIncrement = (float)totalIncrements / (float)queuedEliminationCount;
        if (averageIncrement < 0.0f)
        {
          increment = (int)Mathf.Ceil(averageIncrement);
        }
        else
        {
          increment = (int)Mathf.Floor(averageIncrement);
        }

        LevelFlowStateEliminationPlaying state = GetState(ELevelFlowState.Playing) as LevelFlowStateEliminationPlaying;
        // In a round that started in overtime, a negative increment is raised to zero.
        if (state != null && state.RoundStartedInOvertime && increment < 0)
        {
          increment = 0; // eliminations only give positive points, when overtime your first one never gets negative points.
        }

        for (int i = 0; i < queuedEliminationCount; ++i)
        {
          // The local index is used directly on the host array, which holds because both arrays
          // share entrant order.
          int hostRankingIndex = queuedEliminations[i];
          // Points are capped at the limit and floored at zero, and LastIncrement keeps the change
          // after both clamps. Every loser in the batch shares elimination order totalEliminated -
          // 1.
          int points = Math.Min(m_hostControlledEntrantData[hostRankingIndex].Points + increment, m_pointsLimit);
          points = Math.Max(0, points); // never go negative...
          m_hostControlledEntrantData[hostRankingIndex].LastIncrement = points - m_hostControlledEntrantData[hostRankingIndex].Points;
          m_hostControlledEntrantData[hostRankingIndex].Points = points;
          m_hostControlledEntrantData[hostRankingIndex].EliminationOrder = totalEliminated - 1;
          // A loser reaching the limit is held one below it and LastIncrement drops by one to
          // match: limit 20, points 19 and increment 3 give 19 points and a LastIncrement of 0.
          if (m_hostControlledEntrantData[hostRankingIndex].Points >= m_pointsLimit)
          {
            // Always ensure second place doesn't reach match limit - 1st player has won.
            m_hostControlledEntrantData[hostRankingIndex].Points = m_pointsLimit - 1;
            m_hostControlledEntrantData[hostRankingIndex].LastIncrement--;
          }
        }
      }

      UpdateLocalEntrantRanks();
    }

    /// <summary>
    /// A live vehicle scores its progress and any other entrant scores its elimination order.
    /// Array.Sort sorts both buffers ascending by score, and the highest score ends with rank 0:
    /// scores 0.4, 2 and 0.9 give ranks 2, 0 and 1. Array.Sort is not stable, so ties can rank
    /// either way.
    /// </summary>
    public void UpdateLocalEntrantRanks()
    {
      int entrantCount = m_entrantDataLocal.Length;
      for (int i = 0; i < entrantCount; ++i)
      {
        m_entrantIndicesScratchBuffer[i] = i;
        m_entrantScoresScratchBuffer[i] = m_entrantDataLocal[i].EliminationOrder;
        if (m_entrantDataLocal[i].EntrantObject.Vehicle != null && !m_entrantDataLocal[i].EntrantObject.Vehicle.IsDestroyed)
        {
          m_entrantScoresScratchBuffer[i] = m_entrantDataLocal[i].CurrentProgress;
        }
      }

      Array.Sort(m_entrantScoresScratchBuffer, m_entrantIndicesScratchBuffer);

      for (int i = 0; i < entrantCount; ++i)
      {
        m_entrantDataLocal[m_entrantIndicesScratchBuffer[i]].LocalRank = entrantCount - (i + 1);
      }
    }

    /// <summary>
    /// Ranks the host entries by points, highest getting 0, and copies each local elimination order
    /// onto the host entry at the same index before sorting. Equal points can rank either way
    /// because the sort is not stable.
    /// </summary>
    private void UpdateHostRankings()
    {
      int entrantCount = m_hostControlledEntrantData.Length;
      for (int i = 0; i < entrantCount; ++i)
      {
        m_entrantIndicesScratchBuffer[i] = i;
        m_entrantScoresScratchBuffer[i] = m_hostControlledEntrantData[i].Points;
        m_hostControlledEntrantData[i].EliminationOrder = m_entrantDataLocal[i].EliminationOrder;
      }

      Array.Sort(m_entrantScoresScratchBuffer, m_entrantIndicesScratchBuffer);
      
      for (int i = 0; i < entrantCount; ++i)
        m_hostControlledEntrantData[m_entrantIndicesScratchBuffer[i]].Rank = entrantCount - (i + 1);
    }

    /// <summary>
    /// Host record for one entrant, sent to clients through Serialize and Deserialize, which must
    /// keep the same field order. EliminationOrder -1 means not eliminated this round.
    /// </summary>
    private class EntrantRank
    {
      public int Points;
      public int Rank;
      public int EliminationOrder = -1;
      public int LastIncrement;

      private GDEntrantObject m_entrantObject;

      public EntrantRank(GDEntrantObject entrant)
      {
        m_entrantObject = entrant;
      }

      public GDEntrantObject EntrantObject { get { return m_entrantObject; } }

      public void Serialize(Writer writer)
      {
        writer.Write(Rank);
        writer.Write(EliminationOrder);
        writer.Write(Points);
        writer.Write(LastIncrement);
      }
      public void Deserialize(Reader reader)
      {
        Rank = reader.ReadInt32();
        EliminationOrder = reader.ReadInt32();
        Points = reader.ReadInt32();
        LastIncrement = reader.ReadInt32();
      }
    }

    /// <summary>
    /// Local record for one entrant; its progress source is bound only by Reset, and
    /// EliminationOrder -1 means still in the round.
    /// </summary>
    private class EliminationData
    {
      private int m_localRank = -1;
      private int m_eliminationOrder = -1;
      private GDEntrantObject m_entrant;
      private GDProgressComponent m_progressComponent;

      public EliminationData(GDEntrantObject entrant)
      {
        m_entrant = entrant;
      }

      public GDEntrantObject EntrantObject { get { return m_entrant; } }

      /// <summary>
      /// Reads 0 when no progress component is bound, which feeds into UpdateLocalEntrantRanks and
      /// GetLocalWinningEntrant.
      /// </summary>
      public float CurrentProgress { get { return (m_progressComponent != null) ? m_progressComponent.Progress : 0f; } }
      public int LocalRank
      {
        get { return m_localRank; }
        set { m_localRank = value; }
      }
      public int EliminationOrder
      {
        get { return m_eliminationOrder; }
        set { m_eliminationOrder = value; }
      }
      /// <summary>
      /// Takes the progress component from the current vehicle. CurrentProgress gives 0 until a
      /// Reset is done while a vehicle was present.
      /// </summary>
      public void Reset()
      {
        if (m_entrant.Vehicle != null)
        {
          m_progressComponent = m_entrant.Vehicle.GetGameplayComponent<GDProgressComponent>();
        }
        else
        {
          m_progressComponent = null;
        }
        m_eliminationOrder = -1;
      }
      /// <summary>
      /// After this, CurrentProgress reads 0 until the next Reset.
      /// </summary>
      public void Shutdown()
      {
        m_progressComponent = null;
      }
    }
  }

}
