/*
 * Runs a bomb objective for a bomb-delivery game mode. While a courier carries the bomb inside a
 * drop zone and outside its own friendly zone, a countdown runs; when it completes, the scoring
 * team is credited and the bomb explodes and then respawns. UpdateObject feeds UpdateBombState,
 * which decides whether the bomb counts as in a scoring zone and runs the explosion phase, into
 * UpdateScoringState, which steps the eIdle, eCountingDown, eTransitionToFade and eFadingOut
 * sub-states held in m_scoringData. Sub-state changes and scoring go through public trigger
 * methods: the locally controlled owner applies the change and broadcasts a notify message with an
 * absolute deadline, while a locally controlled courier instead sends a request that the owner
 * checks. Receivers turn deadlines into remaining time, and each change re-runs UpdateFXStates to
 * switch the fuse, idle and carrying effects.
 */
using UnityEngine;
using Engine;
using GameDesign;
using NetworkUtils;
using Gameplay;

namespace GameDesign
{
  public class GDContraptionObjectiveBomb : GDContraptionObjectiveObject
  {
    /// <summary>
    /// Scoring sub-states advance in the listed order; falling back from eTransitionToFade or
    /// eFadingOut to eCountingDown resumes the countdown where it stopped, because CountdownTimer
    /// is kept through both fade sub-states.
    /// </summary>
    public enum EScoringState
    {
      eIdle                 = 0,
      eCountingDown         = 1,
      eTransitionToFade     = 2,
      eFadingOut            = 3,
    }

    /// <summary>
    /// Cast to int and passed to GDEventSystem as the notification code for game-mode and
    /// active-object notifications.
    /// </summary>
    public enum EUiNotification
    {
      Available             = 0,
      EnteredBase           = 1,
      BombDestroyed         = 2,
      BombScored            = 3,
    }

    /// <summary>
    /// Message ids for this class start at 8. OnNetworkReceiveMessage sends any id at or above
    /// RequestSubStateChange to the handlers below after the base call. Requests go to the owner
    /// with SendToObjectOwner, and the owner sends notifies with SendToObject.
    /// </summary>
    protected enum ENetMessageBombExtension
    {
      RequestSubStateChange = 8,
      NotifySubStateChange  = 9,
      RequestObjectiveScored= 10,
      NotifyObjectiveScored = 11,
    }

    /// <summary>
    /// Becomes m_activeModel in OnBecomeValid; when left null there is no active model.
    /// </summary>
    [SerializeField]
    [Tooltip("Visual representation of the flag for team A")]
    protected GameObject        m_model               = null;

    /// <summary>
    /// Runs once when the bomb explodes after scoring, with the context position moved to the
    /// explosion spot only for the duration of the call.
    /// </summary>
    [Tooltip("List of actions to trigger when the bomb is exploding")]
    [SerializeField]
    protected GDActionArray     m_explosionAction     = null;

    [SerializeField]
    private AudioEvents          m_audioEvents         = new AudioEvents();

    /// <summary>
    /// The fuse, idle and carrying play/stop actions are chosen by UpdateFXStates, which executes
    /// one action from each group on every call without checking for null.
    /// </summary>
    [SerializeField]
    protected GDAction           m_playFuseFX          = null;

    [SerializeField]
    protected GDAction           m_stopFuseFX          = null;

    [SerializeField]
    protected GDAction           m_playIdleFX          = null;

    [SerializeField]
    protected GDAction           m_stopIdleFX          = null;

    [SerializeField]
    protected GDAction           m_playFriendlyCarryingFX = null;

    [SerializeField]
    protected GDAction           m_playEnemyCarryingFX = null;

    [SerializeField]
    protected GDAction           m_stopCarryingFX      = null;

    /// <summary>
    /// The one drop zone the bomb is currently inside, set and cleared by the EnteredDropZone and
    /// ExitedDropZone custom events; it feeds GetScoringTeamId and the abandoned-bomb zone check.
    /// </summary>
    private GDContraptionDropZone m_dropZone         = null;
    /// <summary>
    /// Null unless the current game mode's properties are GameModeBombDeliveryProperties.
    /// Durations, explosion settings and the carrying state are all read from it, and only the two
    /// helper getters check it for null.
    /// </summary>
    private GameModeBombDeliveryProperties  m_properties = null;

    /// <summary>
    /// Centre for the follow-up explosions spawned while exploding; each one gets a random x and z
    /// offset within ExplosionSpawnRadius of this point.
    /// </summary>
    private Vector3              m_initialExplosionLocation = Vector3.zero;

    /// <summary>
    /// Compared with m_stateTimer. It is set to 0 when an explosion starts, so the first extra
    /// blast fires on the first exploding update; after that it is advanced by a random gap between
    /// MinExplosionSpawnRate and MaxExplosionSpawnRate.
    /// </summary>
    private float                m_nextExplosionTriggerTime = 0.0f;

    /// <summary>
    /// Set when the bomb is picked up inside the carrier's friendly zone, and cleared by a drop, a
    /// score or a level restart; if it is still set at scoring, the PerfectBomb achievement fires
    /// for the courier.
    /// </summary>
    private bool                 m_achievementPerfectBombStarted = false;

    private ScoringData          m_scoringData           = new ScoringData();


    /// <summary>
    /// Holds the current scoring sub-state and one timer per timed sub-state. Each timer counts
    /// seconds already spent, so the time remaining is the duration minus the timer.
    /// </summary>
    private class ScoringData
    {
      public EScoringState State            = EScoringState.eIdle;
      public float         CountdownTimer   = 0.0f;
      public float         TransitionTimer  = 0.0f;
      public float         FadeTimer        = 0.0f;

      public ScoringData()
      {
        Reset();
      }

      public void Reset()
      {
        State            = EScoringState.eIdle;
        CountdownTimer   = 0.0f;
        TransitionTimer  = 0.0f;
        FadeTimer        = 0.0f;
      }
    }

    #region Properties
    public EScoringState ScoringState
    {
      get
      {
        return m_scoringData.State;
      }
    }

    /// <summary>
    /// Progress of the current timed sub-state, computed as its timer divided by its duration and
    /// clamped to 0..1; for example, a 5 second countdown with CountdownTimer 2 gives 0.4. eIdle
    /// keeps the default of 1.
    /// </summary>
    public float ScoringStateTween
    {
      get
      {
        float tween = 1.0f;

        switch(m_scoringData.State)
        {
        case EScoringState.eCountingDown:
          {
            tween = m_scoringData.CountdownTimer / m_properties.CountdownDuration;
            break;
          }

        case EScoringState.eTransitionToFade:
          {
            tween = m_scoringData.TransitionTimer / m_properties.TransitionToFadeDuration;
            break;
          }

        case EScoringState.eFadingOut:
          {
            tween = m_scoringData.FadeTimer / m_properties.FadeDuration;
            break;
          }          
        }
        
        // Sanity checks
        if(tween < 0.0f)
        {
          tween = 0.0f;
        }
        else if(tween > 1.0f)
        {
          tween = 1.0f;
        }

        return tween;
      }
    }
    #endregion Properties

    public override GDObjectCategory GetObjectCategory()
    {
      return GDObjectCategory.GameModeItem;
    }

    public override void Awake()
    {
      base.Awake();
    }

    //--------------------------------------------------------------------------
    public override void OnBecomeValid()
    {
      // Clears the tracked drop zone and scoring sub-state, fetches the bomb-delivery properties,
      // applies the fragile-bomb mutator, hides the model and registers the bomb with a
      // bomb-delivery level flow.
      base.OnBecomeValid();

      // Reset the drop zone and scoring state
      this.m_dropZone = null;
      this.m_scoringData.Reset();

      // Retrieve the game mode properties
      GameModeProperties gameModeProperties = Gameplay.GameModeSpecificProperties.GetCurrentGameModeProperties();
      if(gameModeProperties != null && gameModeProperties is Gameplay.GameModeBombDeliveryProperties)
      {
        this.m_properties = gameModeProperties as Gameplay.GameModeBombDeliveryProperties;
      }
      else
      {
        this.m_properties = null;
      }
      
      // The abandoned duration is zeroed only when the BombFragile mutator value is exactly 1.
      if(LevelLoadingContext.Instance().GetMutator(Gameplay.Mutator.MutatorType.BombFragile) == 1.0f)
      {
        this.m_actualAbandonedDuration = 0.0f;
      }

      // Configure the model
      if(m_model != null)
      {
        m_activeModel = m_model;
        // The model starts hidden; ChangeModelVisibility also re-evaluates the effects.
        ChangeModelVisibility(false);
      }
      else 
      {
        m_activeModel = null;
      }

      // Add the bomb to the level flow
      LevelFlow levelFlow = LevelFlowSystem.Instance().LevelFlow;
      // Registration happens only when the active level flow is a LevelFlowBombDelivery.
      if(levelFlow != null && levelFlow is LevelFlowBombDelivery)
      {
        LevelFlowBombDelivery levelFlowBombDelivery = levelFlow as LevelFlowBombDelivery;
        levelFlowBombDelivery.RegisterContraptionBomb(this);
      }
    }

    //--------------------------------------------------------------------------
    public override void OnBecomeInvalid()
    {
      // Remove the bomb from the level flow
      LevelFlow levelFlow = LevelFlow.Instance();
      // Unregisters through LevelFlow.Instance() and clears scoring and drop-zone state before the
      // base teardown runs.
      if(levelFlow != null && levelFlow is LevelFlowBombDelivery)
      {
        LevelFlowBombDelivery levelFlowBombDelivery = levelFlow as LevelFlowBombDelivery;
        levelFlowBombDelivery.UnregisterContraptionBomb(this);
      }

      this.m_scoringData.Reset();
      this.m_dropZone = null;

      base.OnBecomeInvalid();
    }

    //--------------------------------------------------------------------------
    public override void NotifyRestartLevelFlow()
    {
      base.NotifyRestartLevelFlow();

      // The sub-state is captured before Reset so that ChangeState below can pass it as the
      // previous state. If the bomb was counting down, UpdateFXStates then sees a change away from
      // eCountingDown and stops the fuse while the model is still visible.
      EScoringState prevScoringState = m_scoringData.State;
      m_scoringData.Reset();

      // Reset the courrier
      m_lastCourrier = null;

      // The carrying state is removed from the courier before the reference is cleared.
      if(this.m_courrier != null)
      {
        RemoveCarryingState(this.m_courrier);
        this.m_courrier = null;
      }

      // Resets the perfect bomb achievement
      this.m_achievementPerfectBombStarted = false;

      // Reset the state
      ChangeState(EState.eUninitialised, prevScoringState);
      // The model is hidden only after ChangeState, so the fuse stop above ran while the model was
      // still visible.
      ChangeModelVisibility(false);
    }
    #region Updates
    //--------------------------------------------------------------------------
    public override void UpdateObject()
    {
      base.UpdateObject();

      if(IsValid)
      {
        // UpdateBombState decides whether the bomb counts as in a scoring zone this frame, and
        // UpdateScoringState then uses that result, so the two calls must stay in this order.
        // Invalid objects skip both.
        bool inScoreZone = false;
        UpdateBombState(ref inScoreZone);
        UpdateScoringState(inScoreZone);
      }
    }

    //--------------------------------------------------------------------------
    protected override void OnStatusChanged(GDObjectStatus previousStatus, GDObjectStatus newStatus, GDStatusChangeType statusChangeType, ref GDContext context)
    {
      base.OnStatusChanged(previousStatus, newStatus, statusChangeType, ref context);

      // A destroyed status raises the BombDestroyed game-mode notification.
      if(newStatus == GDObjectStatus.Destroyed)
      {
        // Notify the ui
        GDEventSystem.Instance().RegisterGameModeObjectNotification(ref m_context, (int)EUiNotification.BombDestroyed);
      }
    }

    //--------------------------------------------------------------------------
    public override void NotifyCustomEventTriggered(GDActionCustomEvent.ECustomEvent type, ref GDContext context)
    {
      base.NotifyCustomEventTriggered(type, ref context);

      switch(type)
      {
      case GDActionCustomEvent.ECustomEvent.EnteredDropZone:
        {
          // For drop-zone events, the context's Self is the drop zone; events from any other kind
          // of sender are ignored.
          if(context.Self is GDContraptionDropZone)
          {
            GDContraptionDropZone dropZone = context.Self as GDContraptionDropZone;
            OnEnteredDropZone(dropZone);
          }
          break;
        }

      case GDActionCustomEvent.ECustomEvent.ExitedDropZone:
        {
          if(context.Self is GDContraptionDropZone)
          {
            GDContraptionDropZone dropZone = context.Self as GDContraptionDropZone;
            OnExitedDropZone(dropZone);
          }
          break;
        }
      }
    }
    #endregion Updates

    /// <summary>
    /// The courier's team is used when there is a courier. Otherwise the team opposite the tracked
    /// drop zone's TeamId is used, and TeamA when there is neither. Example: no courier and a TeamA
    /// drop zone gives TeamB.
    /// </summary>
    public TeamManager.TeamID GetScoringTeamId()
    {
      TeamManager.TeamID teamId = TeamManager.TeamID.TeamA;
      if(this.Courrier != null)
      {
        teamId = this.Courrier.Team.ID;
      }
      else if(this.m_dropZone != null)
      {
        // Teams are crossed here, because the drop zone owner won't be he same as its center
        // In that case, the drop zone should stay as a neutral zone
        if(this.m_dropZone.TeamId == TeamManager.TeamID.TeamA)
        {
          teamId = TeamManager.TeamID.TeamB;
        }
        else
        {
          teamId = TeamManager.TeamID.TeamA;
        }
      }

      return teamId;
    }

    /// <summary>
    /// While a scoring sub-state is active, this shows the countdown seconds left plus one, capped
    /// at CountdownDuration. For a 5 second countdown with CountdownTimer 2.3 that is min(5, 3.7) =
    /// 3.7; with CountdownTimer 0 it is 5. The value holds still during the fade sub-states because
    /// CountdownTimer only advances while counting down.
    /// </summary>
    public override float GetCurrentTimerValue()
    {
      if(this.ScoringState != EScoringState.eIdle)
      {
        return Mathf.Min(m_properties.CountdownDuration, m_properties.CountdownDuration - m_scoringData.CountdownTimer + 1.0f);
      }

      return base.GetCurrentTimerValue();
    }

    /// <summary>
    /// Reports a team only while the bomb is in transit with a courier on TeamA or TeamB; in every
    /// other case it is eNone.
    /// </summary>
    public override GDContraptionObjectiveObject.ETeamAffiliation GetCurrentTeamAffiliation()
    {
      ETeamAffiliation affiliation = ETeamAffiliation.eNone;
      if(CurrentState == EState.eInTransit && m_courrier != null)
      {
        switch(m_courrier.Team.ID)
        {
          case TeamManager.TeamID.TeamA:
          {
            affiliation = ETeamAffiliation.eTeamA;
            break;
          }

          case TeamManager.TeamID.TeamB:
          {
            affiliation = ETeamAffiliation.eTeamB;
            break;
          }
        }
      }

      return affiliation;
    }

    #region Network
    //--------------------------------------------------------------------------
    public virtual void TriggerSubStateIdle()
    {
      // The owner applies the change and broadcasts NotifySubStateChange. Failing that, a locally
      // controlled courier asks the owner with RequestSubStateChange, and any other machine does
      // nothing. Idle messages carry only the packed state.
      if(IsLocallyControlled)
      {
        this.TriggerSubStateIdleInternal();

        if(Networking != null)
        {
          var writer = Networking.StartObjectMessage((uint)ENetMessageBombExtension.NotifySubStateChange);
          writer.WritePackedUInt32((uint)this.m_scoringData.State);

          Networking.SendToObject(writer);
        }
      }
      else if(this.Courrier != null && this.Courrier.IsLocallyControlled)
      {
        if(Networking != null)
        {
          var writer = Networking.StartObjectMessage((uint)ENetMessageBombExtension.RequestSubStateChange);
          writer.WritePackedUInt32((uint)EScoringState.eIdle);

          Networking.SendToObjectOwner(writer);
        }
      }
    }

    /// <summary>
    /// deadline is an absolute GameTime value. The owner turns it into time remaining for the
    /// internal call and writes the same absolute value after the packed state, so each receiver
    /// can subtract its own clock.
    /// </summary>
    public virtual void TriggerSubStateCountingDown(float deadline)
    {
      if(IsLocallyControlled)
      {
        float countDown = deadline - (float)(GameTime.Time);
        TriggerSubStateCountingDownInternal(countDown);

        if(Networking != null)
        {
          var writer = Networking.StartObjectMessage((uint)ENetMessageBombExtension.NotifySubStateChange);
          writer.WritePackedUInt32((uint)this.m_scoringData.State);
          writer.Write(deadline);

          Networking.SendToObject(writer);
        }
      }
      else if(this.Courrier != null && this.Courrier.IsLocallyControlled)
      {
        if(Networking != null)
        {
          var writer = Networking.StartObjectMessage((uint)ENetMessageBombExtension.RequestSubStateChange);
          writer.WritePackedUInt32((uint)EScoringState.eCountingDown);
          writer.Write(deadline);

          Networking.SendToObjectOwner(writer);
        }
      }
    }

    /// <summary>
    /// Uses the same owner and courier split as the countdown trigger, for the pause between
    /// leaving the zone and fading out.
    /// </summary>
    public virtual void TriggerSubStateTransitionToFade(float deadline)
    {
      if(IsLocallyControlled)
      {
        float fadePreCount = deadline - (float)(GameTime.Time);
        TriggerSubStateTransitionToFadeInternal(fadePreCount);

        if(Networking != null)
        {
          var writer = Networking.StartObjectMessage((uint)ENetMessageBombExtension.NotifySubStateChange);
          writer.WritePackedUInt32((uint)this.m_scoringData.State);
          writer.Write(deadline);

          Networking.SendToObject(writer);
        }
      }
      else if(this.Courrier != null && this.Courrier.IsLocallyControlled)
      {
        if(Networking != null)
        {
          var writer = Networking.StartObjectMessage((uint)ENetMessageBombExtension.RequestSubStateChange);
          writer.WritePackedUInt32((uint)EScoringState.eTransitionToFade);
          writer.Write(deadline);

          Networking.SendToObjectOwner(writer);
        }
      }
    }

    /// <summary>
    /// Uses the same owner and courier split, for the fade back toward idle; the deadline marks
    /// when the fade ends.
    /// </summary>
    public virtual void TriggerSubStateFadingOut(float deadline)
    {
      if(IsLocallyControlled)
      {
        float fadeOut = deadline - (float)(GameTime.Time);
        TriggerSubStateFadingOutInternal(fadeOut);

        if(Networking != null)
        {
          var writer = Networking.StartObjectMessage((uint)ENetMessageBombExtension.NotifySubStateChange);
          writer.WritePackedUInt32((uint)this.m_scoringData.State);
          writer.Write(deadline);

          Networking.SendToObject(writer);
        }
      }
      else if(this.Courrier != null && this.Courrier.IsLocallyControlled)
      {
        if(Networking != null)
        {
          var writer = Networking.StartObjectMessage((uint)ENetMessageBombExtension.RequestSubStateChange);
          writer.WritePackedUInt32((uint)EScoringState.eFadingOut);
          writer.Write(deadline);

          Networking.SendToObjectOwner(writer);
        }
      }
    }

    /// <summary>
    /// The owner scores locally and then sends NotifyObjectiveScored with the team id; a locally
    /// controlled courier only sends RequestObjectiveScored to the owner.
    /// </summary>
    public virtual void OnObjectiveScored(TeamManager.TeamID teamId)
    {
      if(IsLocallyControlled)
      {
        OnObjectiveScoredInternal(teamId);

        // Notify listeners
        if(Networking != null)
        {
          var writer = Networking.StartObjectMessage((uint)ENetMessageBombExtension.NotifyObjectiveScored);
          writer.Write(teamId);
          Networking.SendToObject(writer);
        }
      }
      else if(m_courrier != null && m_courrier.IsLocallyControlled)
      {
        if(Networking != null)
        {
          var writer = Networking.StartObjectMessage((uint)ENetMessageBombExtension.RequestObjectiveScored);
          writer.Write(teamId);
          Networking.SendToObjectOwner(writer);
        }
      }
    }

    //--------------------------------------------------------------------------
    public override void OnNetworkReceiveMessage(uint messageTypeID, Reader reader)
    {
      // Base handling runs first; ids from RequestSubStateChange upward are dispatched here, and
      // any id without a matching case falls through the switch untouched.
      base.OnNetworkReceiveMessage(messageTypeID, reader);

      if(messageTypeID >= (uint)ENetMessageBombExtension.RequestSubStateChange)
      {
        ENetMessageBombExtension messageType = (ENetMessageBombExtension)messageTypeID;
        switch(messageType)
        {
        case ENetMessageBombExtension.RequestSubStateChange:
          {
            OnReceiveRequestSubStateChange(reader);
            break;
          }

        case ENetMessageBombExtension.NotifySubStateChange:
          {
            OnReceiveNotifySubStateChange(reader);
            break;
          }

        case ENetMessageBombExtension.RequestObjectiveScored:
          {
            OnReceiveRequestObjectiveScored(reader);
            break;
          }

        case ENetMessageBombExtension.NotifyObjectiveScored:
          {
            OnReceiveNotifyObjectiveScored(reader);
            break;
          }
        }
      }
    }

    //--------------------------------------------------------------------------
    protected virtual void OnReceiveRequestObjectiveScored(Reader reader)
    {
      // The owner accepts a score request only while a scoring sub-state is active and the bomb is
      // in transit or abandoned. The sent team id is read only to consume it, and
      // OnObjectiveScored then applies the score and broadcasts it.
      if(IsLocallyControlled && m_scoringData.State != EScoringState.eIdle)
      {
        if(m_state == EState.eInTransit || m_state == EState.eAbandoned)
        {
          // The scoring team is derived from the objective's own state
          reader.ReadInt32();
          OnObjectiveScored(GetScoringTeamId());
        }
      }
    }

    //--------------------------------------------------------------------------
    protected virtual void OnReceiveNotifyObjectiveScored(Reader reader)
    {
      // Non-owners apply the owner's score directly, using the team the owner chose.
      TeamManager.TeamID teamId = (TeamManager.TeamID)reader.ReadInt32();
      OnObjectiveScoredInternal(teamId);
    }

    //--------------------------------------------------------------------------
    protected virtual void OnReceiveRequestSubStateChange(Reader reader)
    {
      // The owner checks each request against its own state before applying it through the public
      // trigger, which broadcasts the result. A countdown is accepted only while in transit or
      // abandoned, the transition only from eCountingDown, the fade only from eTransitionToFade,
      // and idle always. The deadline float is read only when a request is accepted.
      EScoringState scoringState = (EScoringState)reader.ReadPackedUInt32();
      switch(scoringState)
      {
        case EScoringState.eIdle:
        {
          // Change to idle mode..
          this.TriggerSubStateIdle();
          break;
        }

        case EScoringState.eCountingDown:
        {
          if(m_state == EState.eInTransit || m_state == EState.eAbandoned)
          {
            float deadline = reader.ReadSingle();
            TriggerSubStateCountingDown(deadline);
          }
          break;
        }

        case EScoringState.eTransitionToFade:
        {
          if(m_scoringData.State == EScoringState.eCountingDown)
          {
            float deadline = reader.ReadSingle();
            TriggerSubStateTransitionToFade(deadline);
          }
          break;
        }

        case EScoringState.eFadingOut:
        {
          if(m_scoringData.State == EScoringState.eTransitionToFade)
          {
            float deadline = reader.ReadSingle();
            TriggerSubStateFadingOut(deadline);
          }
          break;
        }
      }
    }

    protected virtual void OnReceiveNotifySubStateChange(Reader reader)
    {
      // Applies the owner's change without further checks. Each timed state's absolute deadline
      // becomes remaining time on this machine's clock, so a late message gives less time
      // remaining and a timer that is further along.
      EScoringState scoringState = (EScoringState)reader.ReadPackedUInt32();

      switch(scoringState)
      {
        case EScoringState.eIdle:
        {
          // Change to idle mode..
          this.TriggerSubStateIdleInternal();
          break;
        }

        case EScoringState.eCountingDown:
        {
          float deadline = reader.ReadSingle();

          // Convert to time remaining
          float countDown = deadline - (float)(GameTime.Time);

          TriggerSubStateCountingDownInternal(countDown);
          break;
        }

        case EScoringState.eTransitionToFade:
        {
          float deadline = reader.ReadSingle();

          // Convert to time remaining
          float fadePreCount = deadline - (float)(GameTime.Time);

          TriggerSubStateTransitionToFadeInternal(fadePreCount);
          break;
        }

        case EScoringState.eFadingOut:
        {
          float deadline = reader.ReadSingle();

          // Convert to time remaining
          float fadeOut = deadline - (float)(GameTime.Time);

          TriggerSubStateFadingOutInternal(fadeOut);
          break;
        }
      }
    }
    #endregion Network

    #region Logic
    //--------------------------------------------------------------------------
    protected virtual void TriggerExplosionInternal(Vector3 explosionPosition)
    {
      // Store the position as a reference
      m_initialExplosionLocation = explosionPosition;

      // Spawn the initial explosion
      Vector3 prevContextPos    = m_context.CurrentPosition;
      // The shared context is moved to the explosion spot so the explosion actions spawn there,
      // and its previous position is put back right after.
      m_context.CurrentPosition = m_initialExplosionLocation;
      m_explosionAction.Execute(ref m_context);
      m_context.CurrentPosition = prevContextPos;

      // Scoring data is cleared before ChangeState, and eCountingDown is passed as the previous
      // sub-state. UpdateFXStates therefore sees a change from counting down to idle and stops the
      // fuse effect and sound while the model is still visible; the model is hidden afterwards.
      m_scoringData.Reset();
      m_nextExplosionTriggerTime = 0.0f;

      ChangeState(EState.eExploding, EScoringState.eCountingDown);
      ChangeModelVisibility(false);
    }

    //--------------------------------------------------------------------------
    protected override void ReturnToBaseInternal()
    {
      // Scoring is reset before the base return runs. The aggressor for the Available notification
      // is the courier, or the last courier when none is attached.
      m_scoringData.Reset();

      m_context.CurrentAggressor = m_courrier == null ? m_lastCourrier : m_courrier;
      GDEventSystem.Instance().RegisterActiveObjectsNotification(ref m_context, (int)EUiNotification.Available);

      base.ReturnToBaseInternal();
    }

    //--------------------------------------------------------------------------
    public override void TriggerRespawnInternal()
    {
      // A respawn also starts from idle scoring.
      m_scoringData.Reset();

      base.TriggerRespawnInternal();
    }

    //--------------------------------------------------------------------------
    protected override void DropObjectiveObjectInternal()
    {
      base.DropObjectiveObjectInternal();

      // A drop reports the BombDestroyed active-object code and cancels any perfect-bomb attempt.
      m_context.CurrentAggressor = m_courrier == null ? m_lastCourrier : m_courrier;
      GDEventSystem.Instance().RegisterActiveObjectsNotification(ref m_context, (int)EUiNotification.BombDestroyed);

      // Disable achieve achievement
      m_achievementPerfectBombStarted = false;
    }

    //--------------------------------------------------------------------------
    protected override void PickupObjectiveObjectInternal(GDEntrantObject entrant)
    {
      base.PickupObjectiveObjectInternal(entrant);

      m_context.CurrentAggressor = m_courrier == null ? m_lastCourrier : m_courrier;
      GDEventSystem.Instance().RegisterActiveObjectsNotification(ref m_context, (int)EUiNotification.EnteredBase);

      // Check if achieved perfect bomb
      PlayerFlow pflow = this.Courrier.PlayerFlow.PlayerFlow;
      // Courrier is read here without a null check, after the base pickup has run. Picking up
      // inside the new courier's friendly zone starts the perfect-bomb attempt.
      if(pflow is PlayerFlowBombDelivery)
      {
        PlayerFlowBombDelivery playerFlowBombDelivery = pflow as PlayerFlowBombDelivery;
        if(playerFlowBombDelivery.IsInFriendlyZone())
        {
          m_achievementPerfectBombStarted = true;
        }
      }
    }

    //--------------------------------------------------------------------------
    protected virtual void OnObjectiveScoredInternal(TeamManager.TeamID teamId)
    {
      // The courier is cleared first, so the aggressor set below falls back to m_lastCourrier. The
      // achievement fires only if the perfect-bomb attempt has lasted since pickup.
      if(m_courrier != null && m_courrier.IsValid)
      {
        // Trigger achievement
        if(m_achievementPerfectBombStarted)
        {
          Engine.Achievements.AchievementSystem.Instance().Trigger(m_courrier.Persona, Engine.Achievements.AchievementMonitor.PerfectBomb, 0, null);
        }

        RemoveCarryingState(this.m_courrier);
        this.m_courrier = null;
        m_achievementPerfectBombStarted = false;
      }

      // The level flow records the score for the team passed in; on the owner path this comes from
      // GetScoringTeamId.
      LevelFlowBombDelivery levelFlow = LevelFlow.Instance() as LevelFlowBombDelivery;
      if(levelFlow != null)
      {
        levelFlow.OnTeamScored(teamId);
      }

      m_context.CurrentAggressor = m_courrier == null ? m_lastCourrier : m_courrier;
      GDEventSystem.Instance().RegisterActiveObjectsNotification(ref m_context, (int)EUiNotification.BombScored);
      GDEventSystem.Instance().RegisterGameModeObjectNotification(ref m_context, (int)EUiNotification.BombScored, (int)teamId);

      // The explosion goes off at the bomb's cached position, which also moves the bomb to
      // eExploding and hides the model. The dropped timer is zeroed after the scoring audio.
      Vector3 explosionLocation = CachedPosition;
      TriggerExplosionInternal(explosionLocation);

      m_audioEvents.ScoredActions.Execute(ref m_context);
      m_droppedTimer = 0.0f;
    }

    //--------------------------------------------------------------------------
    public virtual void TriggerSubStateIdleInternal()
    {
      // Zeroes every timer, including CountdownTimer, so the next countdown starts from the full
      // duration.
      EScoringState prevScoringState = m_scoringData.State;

      m_scoringData.State           = EScoringState.eIdle;
      m_scoringData.CountdownTimer  = 0.0f;
      m_scoringData.TransitionTimer = 0.0f;
      m_scoringData.FadeTimer       = 0.0f;

      UpdateFXStates(CurrentState, prevScoringState);
    }

    //--------------------------------------------------------------------------
    public virtual void TriggerSubStateCountingDownInternal(float timeRemaining)
    {
      // Entering from eIdle raises the EnteredBase notification: with TeamB when TeamA's progress
      // is above 0.5, and with TeamA otherwise. Resuming from a fade sub-state raises nothing.
      EScoringState prevScoringState= m_scoringData.State;
      if(prevScoringState == EScoringState.eIdle)
      {
        LevelFlowBombDelivery levelFlow = LevelFlow.Instance() as LevelFlowBombDelivery;
        if(levelFlow != null)
        {
          TeamManager.TeamID teamId = TeamManager.TeamID.TeamA;
          if(levelFlow.GetTeamProgress(TeamManager.TeamID.TeamA) > 0.5f)
          {
            teamId = TeamManager.TeamID.TeamB;
          }
          
          // Notify the ui
          GDEventSystem.Instance().RegisterGameModeObjectNotification(ref m_context, (int)EUiNotification.EnteredBase, (int)teamId);
        }
      }

      m_scoringData.State           = EScoringState.eCountingDown;
      // Stored as time already spent: a 5 second countdown with 5 seconds remaining gives 0, and
      // one resumed with 3 seconds remaining gives 2.
      m_scoringData.CountdownTimer  = m_properties.CountdownDuration - timeRemaining;
      UpdateFXStates(CurrentState, prevScoringState);
    }

    //--------------------------------------------------------------------------
    public virtual void TriggerSubStateTransitionToFadeInternal(float timeRemaining)
    {
      EScoringState prevScoringState= m_scoringData.State;

      m_scoringData.State           = EScoringState.eTransitionToFade;
      // TransitionTimer is likewise time spent, and FadeTimer restarts. CountdownTimer is left
      // alone so that a return to the zone can resume it.
      m_scoringData.TransitionTimer = m_properties.TransitionToFadeDuration - timeRemaining;
      m_scoringData.FadeTimer       = 0.0f;

      UpdateFXStates(CurrentState, prevScoringState);
    }

    //--------------------------------------------------------------------------
    public virtual void TriggerSubStateFadingOutInternal(float timeRemaining)
    {
      EScoringState prevScoringState = m_scoringData.State;

      m_scoringData.State           = EScoringState.eFadingOut;
      m_scoringData.TransitionTimer = 0.0f;
      // FadeTimer counts elapsed fade time; CountdownTimer is still kept.
      m_scoringData.FadeTimer       = m_properties.FadeDuration - timeRemaining;

      UpdateFXStates(CurrentState, prevScoringState);
    }

    //--------------------------------------------------------------------------
    protected override void OnVehicleCollision(GameDesign.GDVehicleObject vehicle)
    {
      // Vehicle contact is forwarded to the bomb-delivery level flow when one is active; nothing
      // else happens here.
      LevelFlowBombDelivery bombLF = LevelFlow.Instance() as LevelFlowBombDelivery;
      if(bombLF != null)
      {
        bombLF.OnObjectiveContact(this, vehicle);
      }
    }

    /// <summary>
    /// Base-class state changes pass the current sub-state as the previous one, so they never
    /// trigger the fuse stop on their own.
    /// </summary>
    protected override void ChangeState(EState newState)
    {
      ChangeState(newState, this.m_scoringData.State);
    }

    //--------------------------------------------------------------------------
    protected void ChangeState(EState newState, EScoringState previousScoringState)
    {
      // Effects are refreshed for the new state first. The Available notification fires only when
      // entering eInBase from eUninitialised or eRespawning, checked against m_state before
      // base.ChangeState runs.
      UpdateFXStates(newState, previousScoringState);

      if(newState == EState.eInBase)
      {
        if(m_state == EState.eUninitialised || m_state == EState.eRespawning)
        {
          GDEventSystem.Instance().RegisterGameModeObjectNotification(ref m_context, (int)EUiNotification.Available);
        }
      }

      base.ChangeState(newState);
    }

    //--------------------------------------------------------------------------
    protected override void ChangeModelVisibility(bool visible)
    {
      base.ChangeModelVisibility(visible);

      // Effects are re-evaluated after every visibility change, since UpdateFXStates turns
      // everything off while the model is hidden.
      UpdateFXStates(m_state, this.m_scoringData.State);
    }

    //--------------------------------------------------------------------------
    protected override bool AbandonedTimerActive()
    {
      // The abandoned timer runs only while no scoring sub-state is active.
      return (m_scoringData.State == EScoringState.eIdle);
    }
    #endregion Logic

    #region Feedback
    //--------------------------------------------------------------------------
    private void UpdateFXStates(EState currentState, EScoringState previousScoringState)
    {
      // Decide whether we should play/stop or play the fuse fx
      bool enableFuseFX   = false;
      bool disableFuseFX  = false;

      bool enableIdleFX   = false;
      bool enableCarryingFX = false;

      // With the model hidden, every flag stays false, so the fuse, idle and carrying stop actions
      // run and no fuse sound is chosen. Otherwise the bomb state picks idle or carrying effects,
      // and the scoring sub-state turns the fuse on while counting down or marks it to stop only
      // when the sub-state has just left eCountingDown.
      if(m_modelIsVisible)
      {
        switch(currentState)
        {
          case EState.eInTransit:
          {
            enableIdleFX = false;
            enableCarryingFX = true;
            break;
          }

          case EState.eUninitialised:
          case EState.eRespawning:
          case EState.eExploding:
          {
            enableIdleFX = false;
            enableCarryingFX = false;
            break;
          }

          case EState.eInBase:
          case EState.eAbandoned:
          {
            enableIdleFX = true;
            enableCarryingFX = false;
            break;
          }
        }

        EScoringState newScoringState = m_scoringData.State;
        switch(newScoringState)
        {
        case EScoringState.eCountingDown:
          {
            enableFuseFX = true;
            break;
          }

        default:
          {
            if(previousScoringState == EScoringState.eCountingDown)
            {
              disableFuseFX = true;
            }

            break;
          }
        }        
      }
      
      // Controls the bomb audio coming from its position.
      GDActionArray fuseAudioActions = null;
      // Fuse sound actions run only when the fuse is on, or when the sub-state has just left
      // eCountingDown; the visual actions further down run on every call.
      if(enableFuseFX)
      {
        fuseAudioActions = m_audioEvents.PlayFuseActions;
      }
      else if(disableFuseFX)
      {
        fuseAudioActions = m_audioEvents.StopFuseActions;
      }
      
      // Execute the VFX
      GDAction fuseFXAction = enableFuseFX ? m_playFuseFX : m_stopFuseFX;
      GDAction idleFXAction = enableIdleFX ? m_playIdleFX : m_stopIdleFX;
      
      GDAction carryingFXAction = m_stopCarryingFX;
      if(enableCarryingFX)
      {
        // The reference team is the local lead entrant's team when known, and TeamB otherwise. A
        // courier on that team gets the friendly carrying effect; any other courier, or no
        // courier, gets the enemy one.
        TeamManager.TeamID teamId = TeamManager.TeamID.TeamB;
        GDEntrantObject leadEntrant = EntrantSystem.Instance().LocalLeadEntrant;
        if(leadEntrant != null && leadEntrant.Team != null && leadEntrant.Team.ID != teamId)
        {
          teamId = leadEntrant.Team.ID;
        }
      
        bool isFriendlyTeam = false;
        if(m_courrier != null && m_courrier.Team != null && m_courrier.Team.ID == teamId)
        {
          isFriendlyTeam = true;
        }

        carryingFXAction = isFriendlyTeam ? m_playFriendlyCarryingFX : m_playEnemyCarryingFX;
      }
      
      
      // Execute the actions
      if(fuseAudioActions != null)
      {
        fuseAudioActions.Execute(ref m_context);
      }

      fuseFXAction.Execute(ref m_context);
      idleFXAction.Execute(ref m_context);
      carryingFXAction.Execute(ref m_context);
    }
    #endregion Feedback

    #region Helpers
    //--------------------------------------------------------------------------
    protected override GDState GetCarryingFlagState()
    {
      // Without bomb-delivery properties there is no carrying state.
      return m_properties != null ? m_properties.CarryingBombState : null;
    }

    //--------------------------------------------------------------------------
    protected override float GetRespawnDuration()
    {
      // Falls back to a zero respawn delay when there are no properties.
      return m_properties != null ? m_properties.InitialSpawnDelay : 0.0f;
    }

    //--------------------------------------------------------------------------
    private void UpdateBombState(ref bool inScoreZone)
    {
      // Sets inScoreZone for this frame and drives the exploding phase; other bomb states leave
      // the flag false.
      switch (m_state)
      {
      case EState.eAbandoned:
        {
          // Check if the drop zone is valid
          if(m_dropZone != null)
          {
            // An abandoned bomb inside a tracked drop zone is flagged, but UpdateScoringState also
            // requires eInTransit before it starts or keeps a countdown.
            inScoreZone = true;
          }

          break;
        }

      case EState.eInTransit:
        {
          if(m_courrier != null)
          {
            PlayerFlow pflow = Courrier.PlayerFlow.PlayerFlow;
            if(pflow is PlayerFlowBombDelivery)
            {
              PlayerFlowBombDelivery playerFlowBombDelivery = pflow as PlayerFlowBombDelivery;
              // Carrying inside the courier's friendly zone cancels scoring on this machine only,
              // with no network message; outside it, the courier's drop-zone test sets the flag.
              if(playerFlowBombDelivery.IsInFriendlyZone())
              {
                if(m_scoringData.State != EScoringState.eIdle)
                {
                  m_scoringData.Reset();
                }
              }
              else
              {
                inScoreZone = playerFlowBombDelivery.IsInDropZone();
              }
            }
          }

          break;
        }

      case EState.eExploding:
        {
          m_stateTimer += Time.deltaTime;
          // Only the owner respawns once ExplosionDuration has passed. On other machines, or
          // before that point, extra explosions keep spawning at random points in a square around
          // the first one; with ExplosionSpawnRadius 3, each x and z offset falls between -3 and
          // 3.
          if(m_stateTimer >= (m_properties.ExplosionDuration) && IsLocallyControlled)
          {
            // Restart!
            TriggerRespawn();
          }
          else if(m_stateTimer >= m_nextExplosionTriggerTime)
          {
            Vector3 prevContextPos     = m_context.CurrentPosition;

            m_context.CurrentPosition = m_initialExplosionLocation;
            m_context.CurrentPosition.x += (UnityEngine.Random.value * m_properties.ExplosionSpawnRadius * 2) - m_properties.ExplosionSpawnRadius;
            m_context.CurrentPosition.z += (UnityEngine.Random.value * m_properties.ExplosionSpawnRadius * 2) - m_properties.ExplosionSpawnRadius;
            
            // Spawn an extra explosion
            this.m_properties.SpawnBaseExplosionAction.Execute(ref m_context);
            
            // Restore and register the next trigger
            m_context.CurrentPosition  = prevContextPos;
            m_nextExplosionTriggerTime+= UnityEngine.Random.Range(m_properties.MinExplosionSpawnRate, m_properties.MaxExplosionSpawnRate);
          }
          break;
        }
      }
    }

    //--------------------------------------------------------------------------
    private void UpdateScoringState(bool inScoreZone)
    {
      // Every machine advances the running timer, but only the owning machine triggers a change.
      // That is the owner while nobody carries the bomb, and the courier's machine while it is
      // carried.
      switch(m_scoringData.State)
      {
      case EScoringState.eIdle:
        {
          if(inScoreZone && m_state == EState.eInTransit)
          {
            // Only the courrier, or objective owner if the bomb is held, can update
            // the state
            bool ownsObjective = (m_courrier == null && IsLocallyControlled) ||
                                 (m_courrier != null && m_courrier.IsLocallyControlled);

            if(ownsObjective)
            {
              // The deadline is now plus the full countdown; for example, GameTime 100 with
              // CountdownDuration 5 gives 105.
              float countdown = ((float)GameTime.Time) + m_properties.CountdownDuration;
              TriggerSubStateCountingDown(countdown);
            }
          }

          break;
        }

      case EScoringState.eCountingDown:
        {
          if(!inScoreZone || m_state != EState.eInTransit)
          {
            // Only the courrier, or objective owner if the bomb is held, can update
            // the state
            bool ownsObjective = (m_courrier == null && IsLocallyControlled) ||
                                 (m_courrier != null && m_courrier.IsLocallyControlled);

            if(ownsObjective)
            {
              float transition = ((float)GameTime.Time) + m_properties.TransitionToFadeDuration;
              TriggerSubStateTransitionToFade(transition);
            }
          }
          else if(m_scoringData.CountdownTimer < m_properties.CountdownDuration)
          {
            // The comparison uses <, so the score fires on the first frame after the timer reaches
            // the duration. A courier's machine that is not the owner only requests the score.
            m_scoringData.CountdownTimer += Time.deltaTime;
          }
          else
          {
            // Only the courrier, or objective owner if the bomb is held, can update
            // the state
            bool ownsObjective = (m_courrier == null && IsLocallyControlled) ||
                                 (m_courrier != null && m_courrier.IsLocallyControlled);

            // Scored!
            if(ownsObjective)
            {
              OnObjectiveScored(GetScoringTeamId());
            }
          }

          break;
        }

      case EScoringState.eTransitionToFade:
        {
          if(inScoreZone && m_state == EState.eInTransit)
          {
            // Only the courrier, or objective owner if the bomb is held, can update
            // the state
            bool ownsObjective = (m_courrier == null && IsLocallyControlled) ||
                                 (m_courrier != null && m_courrier.IsLocallyControlled);

            if(ownsObjective)
            {
              // Resumes with the countdown time that was still left: duration 5 and CountdownTimer
              // 2 give a deadline 3 seconds from now.
              float countdown = ((float)GameTime.Time) + (this.m_properties.CountdownDuration - this.m_scoringData.CountdownTimer);
              TriggerSubStateCountingDown(countdown);  
            }
          }
          else if(m_scoringData.TransitionTimer <= m_properties.TransitionToFadeDuration)
          {
            // The comparison uses <=, so the timer runs slightly past the duration before the fade
            // begins.
            m_scoringData.TransitionTimer += Time.deltaTime;
          }
          else
          {
            // Only the courrier, or objective owner if the bomb is held, can update
            // the state
            bool ownsObjective = (m_courrier == null && IsLocallyControlled) ||
                                 (m_courrier != null && m_courrier.IsLocallyControlled);

            // Start fading out
            if(ownsObjective)
            {
              // The fade deadline is now plus FadeDuration.
              float fadeOut = ((float)GameTime.Time) + m_properties.FadeDuration;
              TriggerSubStateFadingOut(fadeOut);
            }
          }

          break;
        }

      case EScoringState.eFadingOut:
        {
          if(inScoreZone && m_state == EState.eInTransit)
          {
            // Only the courrier, or objective owner if the bomb is held, can update
            // the state
            bool ownsObjective = (m_courrier == null) ||
                                 (m_courrier != null && m_courrier.IsLocallyControlled);

            if(ownsObjective)
            {
              // Restore
              float countdown = ((float)GameTime.Time) + (this.m_properties.CountdownDuration - this.m_scoringData.CountdownTimer);
              TriggerSubStateCountingDown(countdown);
            }
          }
          else if(m_scoringData.FadeTimer <= m_properties.FadeDuration)
          {
            m_scoringData.FadeTimer += Time.deltaTime;
          }
          else
          {
            // Only the courrier, or objective owner if the bomb is held, can update
            // the state
            bool ownsObjective = (m_courrier == null && IsLocallyControlled) ||
                                 (m_courrier != null && m_courrier.IsLocallyControlled);

            // Returned to idle
            if(ownsObjective)
            {
              // When the fade completes without a return to the zone, scoring drops to idle and
              // every timer, CountdownTimer included, is cleared.
              TriggerSubStateIdle();
            }
          }

          break;
        }
      }
    }

    //--------------------------------------------------------------------------
    private void OnEnteredDropZone(GDContraptionDropZone dropZone)
    {
      // Entering a second zone replaces the tracked one; null is ignored.
      if(dropZone != null && dropZone != this.m_dropZone)
      {
        this.m_dropZone = dropZone;
      }
    }

    //--------------------------------------------------------------------------
    private void OnExitedDropZone(GDContraptionDropZone dropZone)
    {
      // Leaving a zone other than the tracked one keeps the tracked zone in place.
      if(dropZone == this.m_dropZone)
      {
        this.m_dropZone = null;
      }
    }

    //--------------------------------------------------------------------------
    private Vector3 GetDropZonePosition()
    {
      // Prefers the tracked drop zone's position, then the drop-zone position from the courier's
      // player flow, and returns Vector3.zero when neither is available.
      Vector3 scorePosition = Vector3.zero;
      if(this.m_dropZone != null)
      {
        scorePosition = this.m_dropZone.transform.position;
      }
      else if(this.Courrier != null)
      {
        PlayerFlow pflow = this.Courrier.PlayerFlow.PlayerFlow;
        if(pflow is PlayerFlowBombDelivery)
        {
          PlayerFlowBombDelivery playerFlowBombDelivery = pflow as PlayerFlowBombDelivery;
          scorePosition = playerFlowBombDelivery.GetDropZonePosition();
        }
      }

      return scorePosition;
    }
    #endregion Helpers

    /// <summary>
    /// Inspector-serialized lists of audio actions for starting the fuse, stopping it and scoring.
    /// </summary>
    [System.Serializable]
    private class AudioEvents
    {
      [SerializeField]
      private GDActionArray              m_playFuseActions  = null;

      [SerializeField]
      private GDActionArray              m_stopFuseActions  = null;

      [SerializeField]
      private GDActionArray              m_scoredActions    = null;

      public GDActionArray PlayFuseActions { get { return m_playFuseActions; } }
      public GDActionArray StopFuseActions { get { return m_stopFuseActions; } }
      public GDActionArray ScoredActions { get { return m_scoredActions; } }
    }
  }
}
