/*
 * Drives an elimination player while the round is live. On the owning machine, each update reacts
 * to the level flow: it enters the dance (or respawns instantly when the vehicle cannot
 * celebrate), finishes, or eliminates the player once the vehicle is gone. On every machine, it
 * also computes a target camera weight from rank, distance to the camera frustum, network latency
 * and how far the vehicle has left the track. It then smooths that weight and exposes it through
 * CameraWeight. A vehicle too far from the frustum centre is destroyed as out of bounds.
 */
using Engine;
using Gameplay;
using System;
using UnityEngine;

namespace GameDesign
{
    public class PlayerFlowStateEliminationPlaying : PlayerFlowState
    {
        /// <summary>
        /// Set only when the current game mode's properties are GameModeEliminationProperties;
        /// OnEnter and OnUpdate read it, so this state expects that game mode.
        /// </summary>
        GameModeEliminationProperties m_eliminationProperties;

        /// <summary>
        /// Smoothed weight, read through CameraWeight by PlayerFlowElimination.GetCameraWeight and
        /// reset to 1 on entry.
        /// </summary>
        float m_cameraWeight = 1.0f;

        public PlayerFlowStateEliminationPlaying(PlayerFlow playerFlow) :base(playerFlow)
        {
            GameModeProperties gameProperties = GameModeSpecificProperties.GetCurrentGameModeProperties();
            if (gameProperties is GameModeEliminationProperties)
            {
                m_eliminationProperties = gameProperties as GameModeEliminationProperties;
            }
        }

        public float CameraWeight
        {
            get { return m_cameraWeight; }
        }

        public override bool IsTransitionControlledByOwner()
        {
            return true;
        }

        public override void OnEnter(NetworkUtils.Reader activationParameters)
        {
            base.OnEnter(activationParameters);

            m_cameraWeight = 1.0f;

            GDVehicleObject vehicle = m_entrant.Vehicle;
            if (vehicle != null && vehicle.IsValid)
            {
                // Physics is enabled on entry and disabled again in OnLeave. The vehicle therefore
                // stays frozen after leaving until another state removes DisableVehiclePhysics, as
                // the finished state does.
                vehicle.Modifications.DisableModification(GDModification.DisableVehiclePhysics, m_playerFlow.PlayerFlowComponent);
                vehicle.Modifications.EnableModification(GDModification.PlayerControllable, m_playerFlow.PlayerFlowComponent);
                vehicle.Modifications.EnableModification(GDModification.AbilitiesAllowed, m_playerFlow.PlayerFlowComponent);

                // Setup mutator modifications
                SetupMutatorModifications(vehicle);

                GDContext context = vehicle.Context;
                // The game mode's start actions run against the vehicle's context on every entry,
                // including returns from the countdown.
                m_eliminationProperties.OnStartPlayingActions.Execute(ref context);
            }
        }

        public override void OnLeave()
        {
            GDVehicleObject vehicle = m_entrant.Vehicle;
            if (vehicle != null && vehicle.IsValid)
            {
                vehicle.Modifications.DisableModification(GDModification.AbilitiesAllowed, m_playerFlow.PlayerFlowComponent);
                // Leaving swaps ability permission for frozen physics. PlayerControllable stays
                // enabled here and is removed by the Eliminated, EliminationDance and
                // EliminationCountdown states.
                vehicle.Modifications.EnableModification(GDModification.DisableVehiclePhysics, m_playerFlow.PlayerFlowComponent);
            }

            base.OnLeave();
        }

        public override void OnUpdate()
        {
            GDVehicleObject vehicle = m_entrant.Vehicle;

            if (IsLocallyControlled)
            {
                LevelFlow levelFlow = LevelFlow.Instance();

                // While the level is dancing, a live vehicle either respawns at once or enters the
                // dance carrying its current and target transforms. A missing or destroyed vehicle
                // takes no action during the dance.
                if (levelFlow.CurrentState == ELevelFlowState.EliminationDance)
                {
                    // Check to insta-respawn if needed
                    if (vehicle != null && !vehicle.IsDestroyed)
                    {
                        if (PlayerFlowStateEliminationDance.RequiresRespawn(m_entrant))
                        {
                            GDContext respawnContext = m_entrant.Vehicle.Context;
                            // InstantRespawn destroys the vehicle instead of entering the dance,
                            // and the check runs again on later updates while this state lasts.
                            m_entrant.Vehicle.SetStatus(GDObjectStatus.Destroyed, GDStatusChangeType.InstantRespawn, ref respawnContext);
                        }
                        else
                        {
                            GenericTransform targetTransform = new GenericTransform();
                            bool hasTargetTransform = PlayerFlowStateEliminationDance.CalculateTargetTransform(vehicle.Bounds, vehicle.Transform, ref targetTransform);

                            // The writer from StartStateChangeData carries the flag and transforms
                            // that PlayerFlowStateEliminationDance.OnEnter reads back.
                            NetworkUtils.Writer stateChangeData = m_playerFlow.StartStateChangeData();
                            PlayerFlowStateEliminationDance.SerializeActivationParameters(stateChangeData, hasTargetTransform, vehicle.Transform, targetTransform);
                            m_playerFlow.RequestStateChange(EPlayerFlowState.EliminationDance, stateChangeData);
                        }
                    }
                }
                else if (levelFlow.CurrentState >= ELevelFlowState.Finishing)
                {
                    // Any level state ordered at or after Finishing ends play for this player.
                    m_playerFlow.RequestStateChange(EPlayerFlowState.Finished, null);
                }
                else if (vehicle == null || vehicle.IsDestroyed)
                {
                    // A vehicle that is gone while the level still runs means elimination; the
                    // current smoothed weight is handed over to the Eliminated state.
                    TransitionToEliminatedState();
                }
            }

            // Compute camera weight from rank
            float cameraWeight = 0.0f;
            // The target weight stays 0 for a missing or destroyed vehicle, so the smoothed weight
            // fades out.
            if (vehicle != null && !vehicle.IsDestroyed)
            {
                cameraWeight = 1.0f;
                bool eliminationImmunity = vehicle.Modifications.IsEnabled(GDModification.EliminationImmunity);
                if (eliminationImmunity)
                {
                    // Immune vehicles skip the rank and frustum checks and take
                    // ConstrainFirstPlayerMargin as their target weight; they are never destroyed
                    // as out of bounds here.
                    cameraWeight = m_eliminationProperties.ConstrainFirstPlayerMargin;
                }
                else
                {
                    LevelFlowElimination eliminationFlow = LevelFlow.Instance() as LevelFlowElimination;
                    if (eliminationFlow != null)
                    {
                        // Get camera control variables from current camera state
                        float distanceToNearestFrustumPlane = 0.0f; 
                        float distanceFromFrustumCenter = 0.0f; 
                        // Rank comes from the level flow. playingCount counts every valid entrant
                        // whose flow is currently in Playing.
                        int rank = eliminationFlow.GetLocalEntrantRank(m_entrant); 
                        int playingCount = 0; 
                        EntrantSystem entrantSystem = EntrantSystem.Instance();
                        int entrantCount = entrantSystem.GetEntrantCount();
                        for (int entrantIndex = 0; entrantIndex < entrantCount; ++entrantIndex)
                        {
                            GDEntrantObject entrant = entrantSystem.GetEntrant(entrantIndex);
                            if (entrant != null && entrant.IsValid && entrant.PlayerFlow != null && entrant.PlayerFlow.CurrentState == EPlayerFlowState.Playing)
                            {
                                ++playingCount;
                            }
                        }

                        // distanceScalar stays 1 unless the game camera's current logic is
                        // CameraLogicEliminationPlaying. If the director or its logic is missing,
                        // both frustum distances stay 0, which never exceeds a non-negative
                        // destruction margin.
                        float distanceScalar = 1.0f;
                        CameraManager cameraManager = CameraManager.Instance();
                        CameraDirector rankBasedCameraLogic = cameraManager.GetCameraDirector(CameraID.GameCamera0);
                        if (rankBasedCameraLogic != null && rankBasedCameraLogic.CurrentLogic != null)
                        {
                            rankBasedCameraLogic.GetFrustumDistances(vehicle.Front, out distanceToNearestFrustumPlane, out distanceFromFrustumCenter);

                            CameraLogicEliminationPlaying eliminationCameraLogic = rankBasedCameraLogic.CurrentLogic as CameraLogicEliminationPlaying;
                            if (eliminationCameraLogic != null)
                            {
                                distanceScalar = eliminationCameraLogic.GetCameraDistanceScalar();
                            }
                        }

                        // Destroy players that are too far off the camera
                        float marginDistance = m_eliminationProperties.DestructionMargin * distanceScalar;
                        // Example: DestructionMargin 20 and distanceScalar 1.5 give a margin of
                        // 30. A vehicle 31 units from the frustum centre, on either side, gets
                        // weight 0 and, while the level is Playing, is destroyed as OutOfBounds.
                        if (IsLocallyControlled && Math.Abs(distanceFromFrustumCenter) > marginDistance)
                        {
                            cameraWeight = 0.0f;

                            // Note: a destroyed status change will make the elimination end, thus the check for the Playing state
                            if (IsLocallyControlled && eliminationFlow.CurrentState == ELevelFlowState.Playing)
                            {
                                GDContext destroyEliminatedContext = vehicle.Context;
                                vehicle.SetStatus(GDObjectStatus.Destroyed, GDStatusChangeType.OutOfBounds, ref destroyEliminatedContext);
                            }
                        }
                        else
                        {
                            int rankedWeightsCount = m_eliminationProperties.RankedCameraWeights.Count;
                            // Only rank 0 uses RankedCameraWeights[0], and only when it is not
                            // also the last playing rank; every other case uses the last entry.
                            // Example: with weights [3, 1] and four players in Playing, rank 0
                            // gets 3 and rank 2 gets 1, while a lone player at rank 0 with
                            // playingCount 1 gets 1. An empty list leaves the weight at 1.
                            if (rankedWeightsCount > rank && rank == 0 && rank != (playingCount - 1))
                            {
                                cameraWeight = m_eliminationProperties.RankedCameraWeights[rank];
                            }
                            else if (rankedWeightsCount > 0)
                            {
                                cameraWeight = m_eliminationProperties.RankedCameraWeights[rankedWeightsCount - 1];
                            }

                            if (rank == 0)
                            {
                                // The leader gains extra weight as it nears the nearest frustum
                                // plane; see calculateLeadingVehicleAddedWeight.
                                cameraWeight += calculateLeadingVehicleAddedWeight(distanceToNearestFrustumPlane, distanceScalar);
                            }
                        }
                    }
                }                

                // Scale camera weight with network latency: lower camera weight when latency increases
                float networkLatencyWeight = 1.0f;
                // Latency scaling applies only to vehicles not controlled on this machine.
                if (!vehicle.IsLocallyControlled && vehicle.VehiclePhysics != null)
                {
                    float vehicleLatency = vehicle.VehiclePhysics.GetVehicleDataLatency();
                    // Converts seconds to whole milliseconds by truncating, so 0.2049 s becomes
                    // 204.
                    int vehicleLatencyMilliseconds = (int)(vehicleLatency * 1000.0f);

                    GameModeEliminationProperties.NetworkStrengthValues strengthRange = m_eliminationProperties.NetworkLatencyValues.StrengthRange;
                    GameModeEliminationProperties.NetworkStrengthValues strengthScalars = m_eliminationProperties.NetworkLatencyValues.StrengthScalars;
                    int rangeCount = strengthRange.Count;
                    // The scan stops at the first threshold the latency exceeds, so the order of
                    // StrengthRange decides which scalar wins. Example: ranges [300, 150] with
                    // scalars [0.2, 0.6] at 200 ms give 0.6, while 100 ms matches none and keeps
                    // 1.
                    for (int rangeIndex = 0; rangeIndex < rangeCount; ++rangeIndex)
                    {
                        if (vehicleLatencyMilliseconds > strengthRange[rangeIndex])
                        {
                            networkLatencyWeight = strengthScalars[rangeIndex];
                            break;
                        }
                    }
                }

                float trackBoundsMargin = 1.0f;
                if(!eliminationImmunity)
                {
                    // Immune vehicles keep a track bounds factor of 1.
                    trackBoundsMargin = CalculateTrackBoundsWeight(vehicle);
                }

                // Example: a base weight of 2 with latency scalar 0.6 and track factor 0.5 gives a
                // target of 0.6.
                cameraWeight *= networkLatencyWeight * trackBoundsMargin;
            }
            // The stored weight moves toward the target at CameraWeightSmoothingSpeed instead of
            // jumping. This runs on every machine, whether or not a vehicle exists.
            m_cameraWeight = Tween.FramerateCompensatedTween(m_cameraWeight, cameraWeight, m_eliminationProperties.CameraWeightSmoothingSpeed, GameTime.DeltaTime);
        }

        public override void OnRequestFinish(bool generateFakeScore)
        {
            if (IsLocallyControlled)
            {
                m_playerFlow.RequestStateChange(EPlayerFlowState.Finished, null);
            }
        }

        /// <summary>
        /// Returns 0 until the vehicle is closer to the nearest frustum plane than
        /// ConstrainFirstPlayerMargin times distanceScalar; below that it rises linearly to
        /// ConstrainFirstPlayerWeight at distance 0. Example: margin 5 and scalar 2 give 10, so at
        /// distance 4 the ratio is 0.6 and a ConstrainFirstPlayerWeight of 2 adds 1.2. A negative
        /// distance pushes the ratio above 1.
        /// </summary>
        protected float calculateLeadingVehicleAddedWeight(float distanceToNearestFrustumPlane, float distanceScalar)
        {
            float weight = 0.0f;

            // A vehicle is being pushed back by hitting the camera. Increase camera weight
            float startingPositionPushingMargin = m_eliminationProperties.ConstrainFirstPlayerMargin * distanceScalar;
            float distancePushingWeight = 0.0f;
            if (distanceToNearestFrustumPlane < startingPositionPushingMargin)
            {
                distancePushingWeight = (startingPositionPushingMargin - distanceToNearestFrustumPlane) / startingPositionPushingMargin;
            }

            // remap positioning weights to compensate for a wider camera weight range
            float extraPushingWeight = m_eliminationProperties.ConstrainFirstPlayerWeight;

            weight = extraPushingWeight * distancePushingWeight;

            return weight;
        }

        /// <summary>
        /// Returns 1 inside the current track segment and falls off along a quarter cosine once the
        /// vehicle passes either end, reaching 0 at TrackBoundsMargin units outside. Inactive
        /// vehicles and missing track data also give 1.
        /// </summary>
        protected float CalculateTrackBoundsWeight(GDVehicleObject vehicle)
        {
            float weight = 1.0f;

            if (vehicle.Status == GDObjectStatus.Active)
            {
                TrackSpaceSystem trackSpaceSystem = TrackSpaceSystem.Instance();
                Engine.TrackSpace trackSpace = trackSpaceSystem != null ? trackSpaceSystem.GetTrackSpace() : null;
                GDProgressComponent progressComponent = vehicle.GetGameplayComponent<GDProgressComponent>();
                if (progressComponent != null && trackSpace != null)
                {
                    // Get the track boundary
                    float distance = progressComponent.Progress;
                    Vector3 playerPos = vehicle.CachedPosition;

                    Vector3 splineStart = Vector3.zero;
                    Vector3 splineEnd = splineStart, unused = splineStart, unused2 = splineStart;
                    trackSpace.GetEndpointsAndTangentsForDistance(distance, out splineStart, out splineEnd, out unused, out unused2);

                    // Make 2D vectors
                    playerPos.y = 0.0f;
                    // Heights are dropped so the test runs in the XZ plane only.
                    splineStart.y = 0.0f;
                    splineEnd.y = 0.0f;

                    Vector3 segment = splineEnd - splineStart;
                    Vector3 segmentToPlayer = splineEnd - playerPos;
                    float segmentLength = segment.magnitude;
                    Vector3 segmentDir = segment / segmentLength;

                    // Calculate how much the car is outside the track
                    float alignment = Vector3.Dot(segmentToPlayer, segmentDir); // > 0 means we are inside (behind the point)
                    // relativeAlignment is 0 at the segment end and 1 at its start. Positions past
                    // the end come out negative and are mirrored above 1, so both overshoots are
                    // treated alike. Example: on a 10-unit segment, 3 units past either end gives
                    // 1.3, which is 3 units outside.
                    float relativeAlignment = alignment / segmentLength;
                    if (relativeAlignment < 0.0f)
                    {
                        relativeAlignment = Mathf.Abs(relativeAlignment) + 1.0f;
                    }
                    
                    if (relativeAlignment > 1.0f)
                    {
                        // Continuing the example: with TrackBoundsMargin 6, the ratio is 0.5 and
                        // the weight is cos(pi/4), about 0.71. Six or more units outside gives 0.
                        float distanceOutsideBounds = Mathf.Min((relativeAlignment - 1.0f) * segmentLength, m_eliminationProperties.TrackBoundsMargin);
                        float marginRatio = distanceOutsideBounds / m_eliminationProperties.TrackBoundsMargin;
                        weight = Mathf.Cos(marginRatio * Mathf.PI * 0.5f);                        
                    }
                }
            }

            return weight;
        }

        /// <summary>
        /// Writes the current smoothed weight as the only activation parameter;
        /// PlayerFlowStateEliminated.OnEnter reads it as its starting camera weight.
        /// </summary>
        protected void TransitionToEliminatedState()
        {
            NetworkUtils.Writer state = m_playerFlow.StartStateChangeData();
            state.Write(m_cameraWeight);

            m_playerFlow.RequestStateChange(EPlayerFlowState.Eliminated, state);
        }

    }
}
