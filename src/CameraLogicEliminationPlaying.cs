/*
 * Positions an overhead camera at a fixed tilt and pan angle so that it frames every valid entrant
 * vehicle, pulling back as they spread apart. OnActivate sizes a per-entrant position cache. Each
 * Update refreshes that cache first, then derives the weighted centre, a spread measure, a target
 * distance and finally a weighted average of per-vehicle look-ahead camera points. When no playing
 * entrant has elimination immunity, a delayed timer shrinks the distance toward
 * OvertimeZoomMinScalar. m_cameraZoomStarted pairs the CameraZoomTriggered and CameraZoomStopped
 * events, so each trigger gets at most one stop.
 */
using Engine;
using Gameplay;
using System;
using System.Collections.Generic;
using UnityEngine;

public class CameraLogicEliminationPlaying : Engine.CameraLogic
{
  /// <summary>
  /// Camera-to-ground distance that GetCameraDistanceScalar treats as a scale of 1.
  /// </summary>
  private const float c_idealCameraDistance = 55f;
  private GameModeEliminationProperties m_gameModeProperties;
  private EliminationPlayingCameraProperties m_properties;
  private EliminationPlayingCameraPropertiesLevelSpecific m_perLevelProperties;
  private EliminationPlayingCameraPropertiesGameArchetypeSpecific m_architypeProperties;
  /// <summary>
  /// Indexed by entrant index: first says whether second holds a usable position this frame, and
  /// second keeps the last position written.
  /// </summary>
  private List<Engine.Tuple<bool, Vector3>> m_cachedVehiclePositions;
  private GenericTransform m_focusTransform;
  /// <summary>
  /// True from CameraZoomTriggered until CameraZoomStopped is sent, so neither event repeats while
  /// the state is unchanged.
  /// </summary>
  private bool m_cameraZoomStarted;
  /// <summary>
  /// One value shared by every vehicle in the Update loop, so each vehicle's tween starts from the
  /// value left by the vehicle before it.
  /// </summary>
  private float m_currentLookAhead;
  /// <summary>
  /// Written at the end of Update and read through GetCameraDistanceScalar during the next frame's
  /// look-ahead.
  /// </summary>
  private float m_cameraDistanceToAggregateCenter;
  /// <summary>
  /// Smoothed multiplier on the archetype Distance along the camera direction; it starts at 1 and
  /// tweens toward the zoomed target distance.
  /// </summary>
  private float m_currentDistanceTween;
  /// <summary>
  /// Equals 1 while there is no overtime zoom and falls to 0 over CameraZoomProperties.Duration
  /// once the zoom runs.
  /// </summary>
  private float m_cameraZoomTween;
  /// <summary>
  /// Seconds spent with no immune playing entrant; it is reset to zero whenever the elimination
  /// level flow is not Playing.
  /// </summary>
  private float m_slowZoomTimer;

  public CameraLogicEliminationPlaying()
  {
  }

  public GenericTransform FocusTransform
  {
    get
    {
      return this.m_focusTransform;
    }
  }

  public float CameraZoomTween
  {
    get
    {
      return this.m_cameraZoomTween;
    }
  }

  public override string GetEditorName()
  {
    return "Elimination Playing";
  }

  public override void OnInitialise()
  {
    this.m_cameraZoomStarted = false;
    this.m_currentLookAhead = 0.0f;
    this.m_currentDistanceTween = 1f;
    this.m_slowZoomTimer = 0.0f;
    this.m_properties = GameAssetSystem.GetAsset<CameraProperties>().EliminationPlaying;
    var gameArchetype = LevelLoadingContext.Instance().GameArchetype;
    // The archetype's enum value indexes GameArchetypeSpecific, so the array needs an entry at
    // that index.
    this.m_architypeProperties = this.m_properties.GameArchetypeSpecific[(int) gameArchetype];
    LevelProperties currentLevelProperties = (LevelProperties) LevelManager.Instance().GetCurrentLevelProperties();
    // Without level properties, a default-constructed instance supplies PanAngle for Update.
    if (currentLevelProperties != null)
      this.m_perLevelProperties = currentLevelProperties.CameraProperties.EliminationPlaying;
    else
      this.m_perLevelProperties = new EliminationPlayingCameraPropertiesLevelSpecific();
    this.m_gameModeProperties = GameModeSpecificProperties.GetCurrentGameModeProperties() as GameModeEliminationProperties;
    this.m_listenerProperties = this.m_properties.ListenerProperties;
  }

  /// <summary>
  /// Resets the zoom state so every activation starts unzoomed, and builds a cache sized to the
  /// current entrant count.
  /// </summary>
  public override void OnActivate(CameraLogic previousLogic)
  {
    base.OnActivate(previousLogic);
    this.m_cameraZoomStarted = false;
    this.m_currentLookAhead = 0.0f;
    this.m_currentDistanceTween = 1f;
    this.m_slowZoomTimer = 0.0f;
    if (VehicleSystem.Instance() != null)
    {
      var gdVehicleObject = EntrantSystem.Instance().LocalLeadEntrant.Vehicle;
      this.m_target = gdVehicleObject;
    }
    int entrantCount = EntrantSystem.Instance().GetEntrantCount();
    // One cache slot per entrant at activation. Entrants added later get a slot from
    // UpdateCachedPositions.
    this.m_cachedVehiclePositions = new List<Engine.Tuple<bool, Vector3>>(entrantCount);
    for (int i = 0; i < entrantCount; ++i)
    {
      var vehiclePosition = new Engine.Tuple<bool, Vector3>(false, Vector3.zero);
      this.m_cachedVehiclePositions.Add(vehiclePosition);
    }
  }

  /// <summary>
  /// A stop event is sent only when a zoom was triggered; m_cameraZoomStarted itself is reset on
  /// the next OnActivate.
  /// </summary>
  public override void OnDeactivate(CameraLogic nextLogic)
  {
    base.OnDeactivate(nextLogic);
    if (!this.m_cameraZoomStarted)
      return;
    GameDesign.GDContext context;
    context = new GameDesign.GDContext();
    this.m_gameModeProperties.EventActions.CameraZoomStopped.Execute(ref context);
  }

  public float GetCameraDistanceScalar()
  {
    // 1 means the camera sits at c_idealCameraDistance. For example, 110 gives 2 and doubles the
    // look-ahead below.
    return this.m_cameraDistanceToAggregateCenter / c_idealCameraDistance;
  }

  /// <summary>
  /// The cache must be refreshed before CalculateWeightedCentre and the spread loops, because they
  /// read it by entrant index.
  /// </summary>
  public override void Update()
  {
    if (!this.IsActive)
      return;
    EntrantSystem entrantSystem = EntrantSystem.Instance();
    int entrantCount = entrantSystem != null ? entrantSystem.GetEntrantCount() : 0;
    this.UpdateCachedPositions();

    float tiltRadians = (float) this.m_properties.TiltAngle * Mathf.Deg2Rad;
    float cosTilt = Mathf.Cos(tiltRadians);
    float sinTilt = Mathf.Sin(tiltRadians);
    Vector3 panDirection = -VectorUtils.CreateUnitVectorInZXPlane(this.m_perLevelProperties.PanAngle);
    // With a tilt of 0 the camera direction is straight up, so the camera looks straight down;
    // with a tilt of 90 it lies horizontal, along the pan unit vector.
    Vector3 cameraDirection = cosTilt * Vector3.up - sinTilt * panDirection;
    // The camera looks against cameraDirection, and panDirection serves as its up hint, so
    // screen-up follows the pan angle.
    this.m_data.Transform.Rotation = Quaternion.LookRotation(-cameraDirection, panDirection);
    LevelFlowElimination levelFlowElimination = null;
    LevelFlow levelFlow = LevelFlow.Instance();
    if (levelFlow is LevelFlowElimination)
    {
      levelFlowElimination = levelFlow as LevelFlowElimination;
      if (levelFlowElimination.CurrentState != ELevelFlowState.Playing)
        this.m_slowZoomTimer = 0.0f;
    }
    float spread = 0.0f;
    float targetDistance = 1f;
    float min = (float) this.m_properties.MinSpreadthreshold;
    float max = (float) this.m_properties.MaxSpreadthreshold;
    this.m_focusTransform.Position = this.CalculateWeightedCentre();
    switch (this.m_properties.ActiveSpreadMeasurementMethod)
    {
      // Gives the weighted mean squared distance from the centre. Entrants with no cached position
      // still add their weight to the divisor.
      case EliminationPlayingCameraProperties.SpreadMeasurementMethod.Variance:
        float totalWeight = 0.0f;
        Vector3 varianceCentre = this.m_focusTransform.Position;
        for (int index = 0; index < entrantCount; ++index)
        {
          var entrant = entrantSystem.GetEntrant(index);
          float vehicleWeight = this.GetVehicleWeight(entrant);
          if (entrant.Vehicle != null && entrant.Vehicle.IsValid)
          {
            var cachedVehiclePosition = this.m_cachedVehiclePositions[index];
            if (cachedVehiclePosition.first)
            {
              var offset = cachedVehiclePosition.second - varianceCentre;
              spread += vehicleWeight * offset.sqrMagnitude;
            }
          }
          totalWeight += vehicleWeight;
        }
        if (totalWeight > float.Epsilon)
        {
          spread /= totalWeight;
        }

        // Squaring matches the thresholds to the squared spread; for example, min 10 becomes 100.
        min *= min;
        max *= max;
        break;
      case EliminationPlayingCameraProperties.SpreadMeasurementMethod.MaxDistanceToCenter:
        Vector3 spreadCentre = this.m_focusTransform.Position;
        for (int index = 0; index < entrantCount; ++index)
        {
          var entrant = entrantSystem.GetEntrant(index);
          if (entrant.Vehicle != null && entrant.Vehicle.IsValid)
          {
            var cachedVehiclePosition = this.m_cachedVehiclePositions[index];
            if (cachedVehiclePosition.first)
            {
              var offset = cachedVehiclePosition.second - spreadCentre;
              float vehicleWeight = this.GetVehicleWeight(entrant);
              // Weight multiplies the distance. The thresholds are compared in their raw,
              // unsquared units.
              float weightedDistance = vehicleWeight * offset.magnitude;
              spread = Math.Max(spread, weightedDistance);
            }
          }
        }
        break;
      // Takes the largest weight-product times squared distance over all valid pairs. For example,
      // weights 0.5 and 0.5 at 30 apart give 0.25*900 = 225, and the square root after the loop
      // gives 15.
      case EliminationPlayingCameraProperties.SpreadMeasurementMethod.MaxDistanceBetweenCars:
        for (int indexA = 0; indexA < entrantCount; ++indexA)
        {
          var entrantA = entrantSystem.GetEntrant(indexA);
          var vehiclePositionA = this.m_cachedVehiclePositions[indexA];
          if (entrantA.Vehicle != null && entrantA.Vehicle.IsValid && vehiclePositionA.first)
          {
            float vehicleWeightA = this.GetVehicleWeight(entrantA);
            for (int indexB = indexA + 1; indexB < entrantCount; ++indexB)
            {
              var entrantB = entrantSystem.GetEntrant(indexB);
              var vehiclePositionB = this.m_cachedVehiclePositions[indexB];
              if (entrantB.Vehicle != null && entrantB.Vehicle.IsValid && vehiclePositionB.first)
              {
                float vehicleWeightB = this.GetVehicleWeight(entrantB);
                var offset = vehiclePositionA.second - vehiclePositionB.second;
                float weightedDistance = vehicleWeightA * vehicleWeightB * offset.sqrMagnitude;
                spread = Math.Max(spread, weightedDistance);
              }
            }
          }
        }
        spread = Mathf.Sqrt(spread);
        break;
      // Rank 0 supplies the first position even when its cache flag is false. The last position
      // comes from the highest-ranked valid, non-destroyed vehicle with a cached position. Without
      // an elimination level flow, spread stays 0.
      case EliminationPlayingCameraProperties.SpreadMeasurementMethod.DistanceBetweenFirstAndLast:
        Vector3 firstPosition = Vector3.zero;
        Vector3 lastPosition = Vector3.zero;
        int lastRank = 0;
        if (levelFlowElimination != null)
        {
          for (int index = 0; index < entrantCount; ++index)
          {
            var entrant = entrantSystem.GetEntrant(index);
            int entrantRank = levelFlowElimination.GetLocalEntrantRank(entrant);
            if (entrantRank == 0)
            {
              var rankedPosition = this.m_cachedVehiclePositions[index];
              firstPosition = rankedPosition.second;
            }
            else if (entrant.Vehicle != null && entrant.Vehicle.IsValid && (!entrant.Vehicle.IsDestroyed && lastRank < entrantRank))
            {
              var rankedPosition = this.m_cachedVehiclePositions[index];
              if (rankedPosition.first)
              {
                lastRank = entrantRank;
                lastPosition = rankedPosition.second;
              }
            }
          }
          var offset = firstPosition - lastPosition;
          spread = offset.magnitude;
          break;
        }
        break;
    }
    float minimumDistance = (float) this.m_properties.MinDistance;
    float maximumDistance = (float) this.m_properties.MaxDistance;
    float zoomScalar = 1f;
    float tweenSpeed = 1.5f;
    if (levelFlowElimination != null)
    {
      int entrantIndex;
      // The loop ends early at the first playing entrant whose vehicle has EliminationImmunity, so
      // entrantIndex reaching entrantCount means no such entrant exists.
      for (entrantIndex = 0; entrantIndex < entrantCount; ++entrantIndex)
      {
        var entrant = entrantSystem.GetEntrant(entrantIndex);
        if (entrant.Vehicle != null && entrant.PlayerFlow.CurrentState == GameDesign.EPlayerFlowState.Playing && entrant.Vehicle.Modifications.IsEnabled(GameDesign.GDModification.EliminationImmunity))
          break;
      }
      if (entrantIndex >= entrantCount)
      {
        this.m_slowZoomTimer += Time.deltaTime;
        if (this.m_slowZoomTimer > this.m_gameModeProperties.CameraZoomProperties.StartDelay)
        {
          // The triggered event fires once, when the timer first passes StartDelay.
          if (!this.m_cameraZoomStarted)
          {
            this.m_cameraZoomStarted = true;
            GameDesign.GDContext context;
            context = new GameDesign.GDContext();
            this.m_gameModeProperties.EventActions.CameraZoomTriggered.Execute(ref context);
          }
          float zoomTime = this.m_slowZoomTimer - this.m_gameModeProperties.CameraZoomProperties.StartDelay;
          // Example: StartDelay 5, Duration 10, timer 10 gives a zoomTime of 5 and a tween of 0.5.
          // With OvertimeZoomMinScalar 0.6, zoomScalar becomes 0.6 + 0.4*0.5 = 0.8.
          this.m_cameraZoomTween = GenericUtils.Clamp<float>((float) (1.0 - (double) zoomTime / (double) this.m_gameModeProperties.CameraZoomProperties.Duration), 0.0f, 1f);
          zoomScalar = (float) ((double) this.m_properties.OvertimeZoomMinScalar + (1.0 - (double) this.m_properties.OvertimeZoomMinScalar) * (double) this.m_cameraZoomTween);
        }
        else
        {
          // Before the delay has passed, no zoom applies and any running zoom is stopped.
          this.StopCameraZoom();
          this.m_cameraZoomTween = 1f;
        }
      }
      else
      {
        // While an immune entrant is playing, the spread is forced to the maximum for the widest
        // framing, and the distance tweens faster.
        this.StopCameraZoom();
        spread = max;
        this.m_cameraZoomTween = 1f;
        tweenSpeed = 4f;
      }
    }
    // Example: min 20, max 60 and a spread of 40 give 0.5 before smoothing.
    float spreadTween = (spread - min) / (max - min);
    float smoothedSpread = Tween.Smooth(spreadTween);
    // Linear blend between MinDistance and MaxDistance by the smoothed spread.
    targetDistance = (float) ((double) minimumDistance * (1.0 - (double) smoothedSpread) + (double) maximumDistance * (double) smoothedSpread);
    float zoomedDistance = targetDistance * zoomScalar;

    this.m_currentDistanceTween = Tween.FramerateCompensatedTween(this.m_currentDistanceTween, zoomedDistance, tweenSpeed, Time.deltaTime);
    float weightSum = 0.0f;
    Vector3 cameraPosition = Vector3.zero;
    Vector3 groundPosition = Vector3.zero;
    for (int index = 0; index < entrantCount; ++index)
    {
      var entrant = entrantSystem.GetEntrant(index);
      var cachedPosition = this.m_cachedVehiclePositions[index];
      if (entrant.Vehicle != null && entrant.Vehicle.IsValid && cachedPosition.first)
      {
        var rigidbody = entrant.Vehicle.GetRigidBody();
        Vector3 vehiclePosition = cachedPosition.second;
        var velocity = rigidbody.velocity;
        var cachedForward = entrant.Vehicle.CachedForward;
        // Flattening forward and right keeps the look-ahead horizontal even when the vehicle
        // pitches or rolls.
        cachedForward.y = 0.0f;
        Vector3 forward = Vector3.Normalize(cachedForward);
        var cachedRight = entrant.Vehicle.CachedRight;
        cachedRight.y = 0.0f;
        Vector3 right = Vector3.Normalize(cachedRight);
        float forwardSpeed = Vector3.Dot(velocity, forward);
        float targetLookAhead;
        // Look-ahead grows only above SpeedThreshold; for example, a threshold of 10, a multiplier
        // of 0.5 and a forward speed of 30 give a target of 10.
        if (forwardSpeed >= this.m_properties.SpeedThreshold)
          targetLookAhead = (forwardSpeed - (float) this.m_properties.SpeedThreshold) * (float) this.m_properties.SpeedLookAheadMultiplier;
        else
          targetLookAhead = 0.0f;
        this.m_currentLookAhead = Tween.FramerateCompensatedTween(this.m_currentLookAhead, targetLookAhead, 2f, Time.deltaTime);
        float distanceScalar = this.GetCameraDistanceScalar();
        // Scaling after the clamp lets the stored value exceed LookAheadMaxDistance whenever the
        // previous frame's camera was farther than c_idealCameraDistance.
        this.m_currentLookAhead = Mathf.Clamp(this.m_currentLookAhead, 0.0f, (float) this.m_properties.LookAheadMaxDistance) * distanceScalar;
        float lookAheadDistance = (float) this.m_properties.LookAheadMaxDistance * Tween.Smoother(this.m_currentLookAhead / (float) this.m_properties.LookAheadMaxDistance);
        float weight = this.GetVehicleWeight(entrant);
        Vector2 cameraCentreOffset = this.m_properties.CameraCentreOffset;
        Vector3 lookAheadPoint = vehiclePosition + forward * lookAheadDistance;
        Vector3 cameraPoint = lookAheadPoint + this.m_architypeProperties.Distance * cameraDirection * this.m_currentDistanceTween;
        // Shifts the camera point against the camera's own right and up axes by
        // CameraCentreOffset, which moves the framed centre on screen.
        var offsetCameraPoint = cameraPoint + (-cameraCentreOffset.x * this.m_data.Transform.Right) - cameraCentreOffset.y * this.m_data.Transform.Up;
        groundPosition = groundPosition + weight * lookAheadPoint;
        cameraPosition = cameraPosition + weight * offsetCameraPoint;
        weightSum += weight;
      }
    }
    // If no vehicle contributed any weight, the camera and audio positions keep their previous
    // values.
    if (weightSum > float.Epsilon)
    {
      cameraPosition = cameraPosition / weightSum;
      groundPosition = groundPosition / weightSum;
      var offset = groundPosition - cameraPosition;
      this.m_cameraDistanceToAggregateCenter = offset.magnitude;
      this.m_data.Transform.Position = cameraPosition;
      this.m_data.AudioTransform = this.m_data.Transform;
      var audioTransform = this.m_data.AudioTransform;
      // Places the listener between the averaged ground point and the camera; a factor of 0 puts
      // it on the ground and 1 puts it at the camera.
      audioTransform.Position = groundPosition + (this.m_data.Transform.Position - groundPosition) * this.m_properties.ListenerProperties.GroundToCameraFactor;
      this.m_data.AudioTransform = audioTransform;
    }
    this.m_data.FieldOfView = this.m_architypeProperties.FieldOfView;
    this.m_data.NearClip = this.m_architypeProperties.NearClip;
    this.m_data.FarClip = this.m_architypeProperties.FarClip;
  }

  /// <summary>
  /// Every entrant weighs 1 unless its player flow is an elimination flow, which supplies its own
  /// camera weight.
  /// </summary>
  private float GetVehicleWeight(GameDesign.GDEntrantObject entrantObject)
  {
    float weight = 1f;
    var playerFlow = entrantObject.PlayerFlow.PlayerFlow;
    if (playerFlow is GameDesign.PlayerFlowElimination)
    {
      var playerFlowElimination = playerFlow as GameDesign.PlayerFlowElimination;
      weight = playerFlowElimination.GetCameraWeight();
    }
    return weight;
  }

  /// <summary>
  /// Updates the cached tuples in place, which relies on the tuple being a reference type. The
  /// cache grows to match the entrant count.
  /// </summary>
  private void UpdateCachedPositions()
  {
    var entrantSystem = EntrantSystem.Instance();
    int entrantCount = EntrantSystem.Instance().GetEntrantCount();
    while (this.m_cachedVehiclePositions.Count < entrantCount)
      this.m_cachedVehiclePositions.Add(new Engine.Tuple<bool, Vector3>(false, Vector3.zero));
    int count = this.m_cachedVehiclePositions.Count;
    // Invalid entrants are flagged false, but their last position stays in the tuple.
    for (int index = 0; index < entrantCount; ++index)
    {
      if (index < count)
      {
        var entrant = entrantSystem.GetEntrant(index);
        var cachedVehiclePosition = this.m_cachedVehiclePositions[index];
        if (entrant != null && entrant.Vehicle != null && entrant.Vehicle.IsValid)
          cachedVehiclePosition.first = this.GetVehiclePosition(entrant, ref cachedVehiclePosition.second);
        else
          cachedVehiclePosition.first = false;
      }
    }
  }

  /// <summary>
  /// Every entrant's weight enters the divisor, but only entrants with a cached position add to the
  /// sum. With no entrants, the result is the zero vector.
  /// </summary>
  private Vector3 CalculateWeightedCentre()
  {
    float totalWeight = 0.0f;
    var centre = new Vector3();
    EntrantSystem entrantSystem = EntrantSystem.Instance();
    int entrantCount = entrantSystem != null ? entrantSystem.GetEntrantCount() : 0;
    for (int index = 0; index < entrantCount; ++index)
    {
      var entrant = entrantSystem.GetEntrant(index);
      var cachedVehiclePosition = this.m_cachedVehiclePositions[index];
      float vehicleWeight = this.GetVehicleWeight(entrant);
      totalWeight += vehicleWeight;
      if (entrant.Vehicle != null && entrant.Vehicle.IsValid && cachedVehiclePosition.first)
        centre += cachedVehiclePosition.second * vehicleWeight;
    }
    if (totalWeight > 0.0f)
      centre /= totalWeight;
    return centre;
  }

  /// <summary>
  /// A destroyed vehicle in EliminationRespawning reports its respawn position, and that call
  /// decides the flag. Other elimination flows subtract the network smoothing offset from the
  /// vehicle centre. An entrant without a player flow keeps the raw centre and returns true.
  /// </summary>
  private bool GetVehiclePosition(GameDesign.GDEntrantObject entrant, ref Vector3 vehiclePosition)
  {
    bool hasPosition = true;
    vehiclePosition = entrant.Vehicle.CachedCentre;
    var playerFlowComponent = entrant.PlayerFlow;
    if (playerFlowComponent != null)
    {
      GameDesign.EPlayerFlowState currentState = playerFlowComponent.PlayerFlow.CurrentState;
      if (currentState == GameDesign.EPlayerFlowState.EliminationRespawning && entrant.Vehicle.IsDestroyed)
      {
        if (playerFlowComponent.PlayerFlow.GetState(GameDesign.EPlayerFlowState.EliminationRespawning) is GameDesign.PlayerFlowStateEliminationRespawning respawningState)
          hasPosition = respawningState.GetRespawnPosition(ref vehiclePosition);
      }
      else if (playerFlowComponent.PlayerFlow is GameDesign.PlayerFlowElimination flowElimination)
        vehiclePosition -= flowElimination.GetCurrentNetworkSmoothingOffset();
    }
    return hasPosition;
  }

  /// <summary>
  /// Clearing the flag lets a later overtime period send CameraZoomTriggered again.
  /// </summary>
  private void StopCameraZoom()
  {
    if (!this.m_cameraZoomStarted)
      return;
    this.m_cameraZoomStarted = false;
    GameDesign.GDContext context;
    context = new GameDesign.GDContext();
    this.m_gameModeProperties.EventActions.CameraZoomStopped.Execute(ref context);
  }
}
