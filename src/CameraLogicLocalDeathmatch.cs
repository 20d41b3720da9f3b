using Engine;
using GameDesign;
using Gameplay;
using System.Collections.Generic;
using UnityEngine;

// This class is responsible of using the local deathmatch camera properties to position and orient the main camera in order to frame all the local entrant's vehicles on the screen. 

public class CameraLogicLocalDeathmatch : CameraLogic
{
    // Stored camera property assets.
    LocalDeathmatchCameraProperties m_properties;
    TopDownCameraPropertiesLevelSpecific m_levelSpecificProperties;

    List<UnityEngine.Vector3> m_localPositions;
    List<UnityEngine.Vector3> m_localPositionsRespawning;
    List<float> m_localWeightsRespawning;
    List<bool> m_isRespawning;

    // Calculations needed for the tangents of the 2D half planes (camera's left, right, up and down planes) calculated with the FOV values taken from the camera property assets. The FOV value is halved since the local frustum variables are solved with a 45 degree vertical and horiztonal right triangles, but the property is used as the entire horizontal-vertical FOV of the camera.
    float m_sinHalfFovV;
    float m_cosHalfFovV;
    float m_tanHalfFovV;
    float m_sinHalfFovH;
    float m_cosHalfFovH;
    float m_tanHalfFovH;
    float m_aspectRatio;

    UnityEngine.Vector3 m_lNormalV;
    UnityEngine.Vector3 m_rNormalV;
    UnityEngine.Vector3 m_lNormalH;
    UnityEngine.Vector3 m_rNormalH;

    // Transform the camera should follow. 
    GenericTransform m_focusTransform = GenericTransform.Identity;
    public GenericTransform FocusTransform
    {
        get { return m_focusTransform; }
    }

    float m_lastValidMinLProjV;
    float m_lastValidMinRProjV;
    float m_lastValidMinLProjH;
    float m_lastValidMinRProjH;
    float m_lastValidZSum;
    float m_lastValidWeight;

    Vector2 m_currentXYPosition;
    float m_currentDistance;
    bool m_currentPositionValid = false;

    // Editor name for this camera logic.
    public override string GetEditorName()
    {
        return "Local Deathmatch";
    }

    // Structures are initialised and pre-calculations are made here.
    public override void OnInitialise()
    {
        m_localPositions = new List<UnityEngine.Vector3>( 4 );
        m_localPositionsRespawning = new List<UnityEngine.Vector3>( 4 );
        m_localWeightsRespawning = new List<float>( 4 );
        m_isRespawning = new List<bool>( 4 );

        m_properties = GameAssetSystem.GetAsset<CameraProperties>().LocalDeathmatchPlaying;
        LevelProperties levelProperties = (LevelProperties)LevelManager.Instance().GetCurrentLevelProperties();
        if ( levelProperties != null )
        {
            m_levelSpecificProperties = levelProperties.CameraProperties.TopDown;
        }
        else 
        {
            m_levelSpecificProperties = new TopDownCameraPropertiesLevelSpecific();
        }

        float fov = m_properties.FieldOfView;
        // Fixed aspect ratio used for the frustum tests and position solve; it does not read the
        // screen, so a different display ratio leaves framing based on this value.
        m_aspectRatio = 2.3888888f;
        float halfFovRad = Mathf.Deg2Rad * fov * 0.5f;
        // A screen-space margin of 0.1 gives 1 - 0.2 = 0.8, so the usable half angle is 80% of the
        // property's half FOV.
        float verticalMarginModifiedToScreenSpace = 1.0f - 2.0f * m_properties.ScreenSpaceVerticalMargin;
        float horizontalMarginModifiedToScreenSpace = 1.0f - 2.0f * m_properties.ScreenSpaceHorizontalMargin;

        m_sinHalfFovV = Mathf.Sin( halfFovRad * verticalMarginModifiedToScreenSpace );
        m_cosHalfFovV = Mathf.Cos( halfFovRad * verticalMarginModifiedToScreenSpace );
        m_tanHalfFovV = m_sinHalfFovV / m_cosHalfFovV;

        m_sinHalfFovH = Mathf.Sin( halfFovRad * horizontalMarginModifiedToScreenSpace );
        m_cosHalfFovH = Mathf.Cos( halfFovRad * horizontalMarginModifiedToScreenSpace );
        // The horizontal half-plane uses the same angle as the vertical one; positions are divided
        // by m_aspectRatio before projection, so both axes share one frustum shape and X is scaled
        // back afterwards.
        m_tanHalfFovH = m_sinHalfFovH / m_cosHalfFovH;

        // Inward normals of the vertical half planes in local YZ; a point is inside when its dot
        // with each normal is at least zero, so the smallest dot marks the vehicle closest to
        // leaving that edge.
        m_lNormalV = new UnityEngine.Vector3( 0.0f, m_cosHalfFovV, m_sinHalfFovV );
        m_rNormalV = new UnityEngine.Vector3( 0.0f, -m_cosHalfFovV, m_sinHalfFovV );
        m_lNormalH = new UnityEngine.Vector3( m_cosHalfFovH, 0.0f, m_sinHalfFovH );
        m_rNormalH = new UnityEngine.Vector3( -m_cosHalfFovH, 0.0f, m_sinHalfFovH );

        m_listenerProperties = m_properties.ListenerProperties;
    }

    public override void OnActivate( CameraLogic previousLogic )
    {
        base.OnActivate( previousLogic );

        if ( VehicleSystem.Instance() != null )
        {
            GDVehicleObject lead = EntrantSystem.Instance().LocalLeadEntrant.Vehicle;
            m_target = lead;
        }
    }

    public override void Update()
    {
        if ( IsActive )
        {
            // Calculate the rotation of the camera from the pan angle and the tilt angle. The camera starts off facing straight towards the ground and increases its tilt by a designed amount thereby looking toward the center.
            UnityEngine.Vector3 camDir = UnityEngine.Vector3.zero;
            float angleRad = m_properties.TiltAngle * Mathf.Deg2Rad;
            float tiltCos = Mathf.Cos( angleRad );
            float tiltSin = Mathf.Sin( angleRad );
            UnityEngine.Vector3 camDirFlat = -VectorUtils.CreateUnitVectorInZXPlane( m_levelSpecificProperties.PanAngle );
            camDir = tiltCos * UnityEngine.Vector3.up - tiltSin * camDirFlat;
            m_data.Transform.Rotation = UnityEngine.Quaternion.LookRotation( -camDir, camDirFlat );

            UnityEngine.Vector3 position;
            float distance;

            // Calculate the position of the camera in local space according to the positions of all the vehicles in the local frame of reference. OBB lines are used to calculate the position in the local frame so that the vehicle's are fit inside the camera's depth plane that is perpendicular to the camera's line of sight.
            if (CalculateDesiredCameraLocalPosition( m_data.Transform.Rotation, out position, out distance ) )
            {
                FixCameraDistance( ref position, ref distance );
            }
            m_data.Transform.Position = m_data.Transform.Rotation * position;

            // Calculate the focus transform that the audio listener will follow. 
            float averageHeight = 0.0f;
            VehicleSystem vSystem = VehicleSystem.Instance();
            int vCount = vSystem.GetVehicleCount();
            for ( int i = 0; i < vCount; ++i )
            {
                GDVehicleObject vehicle = vSystem.GetVehicle( i );
                averageHeight += vehicle.CachedCentre.y;
            }
            if ( vCount > 0 )
            {
                averageHeight /= vCount;
            }
            float cameraHeight = m_data.Transform.Position.y;
            float heightDiff = cameraHeight - averageHeight;
            // Divides by the view direction's height; a tilt of 90 degrees makes camDir.y zero.
            float zScale = heightDiff / camDir.y;
            m_focusTransform.Position = m_data.Transform.Position - zScale * camDir;

            m_data.AudioTransform = m_data.Transform;
            // Listener sits between the ground focus and the camera; a factor of 0 puts it on the
            // ground, 1 at the camera.
            m_data.AudioTransform.Position = m_focusTransform.Position + ( m_data.Transform.Position - m_focusTransform.Position ) * m_properties.ListenerProperties.GroundToCameraFactor;
            m_data.FieldOfView = m_properties.FieldOfView;
            m_data.NearClip = m_properties.NearClip;
            m_data.FarClip = m_properties.FarClip;
        }
    }

    // To test if a point is inside the game frustum, transform the point into local space and test if it satisfies local frustum equations.
    public bool IsPointInGameFrustum( UnityEngine.Vector3 point )
    {
        UnityEngine.Vector3 localPoint = m_data.Transform.InverseTransformPoint( point );
        // X is divided by the aspect ratio to match the shared-angle frustum built in
        // OnInitialise.
        return localPoint.z > 0.0f && Mathf.Abs( localPoint.x / m_aspectRatio ) <= localPoint.z * m_tanHalfFovH && Mathf.Abs( localPoint.y ) <= localPoint.z * m_tanHalfFovV;
    }

    // With the minimum projections of the vehicle positions on each of the local frustum's half plane normals, the final position of the camera can be found with the system of equations:
    // Dot( planeLeftHorizontalHalfPlaneNormal, position ) = minLProjH
    // Dot( planeRightHorizontalHalfPlaneNormal, position ) = minRProjH
    // Dot( planeLeftVerticalHalfPlaneNormal, position ) = minLProjV
    // Dot( planeRightVerticalHalfPlaneNormal, position ) = minRProjV
    // The vertical pair is solved for Y and Z, the horizontal pair for X and Z. X is scaled back by the camera's aspect ratio and the smaller Z is kept so that every position stays inside the camera's frustum.
    UnityEngine.Vector3 CalculateCameraLocalPosition( float minLProjV, float minRProjV, float minLProjH, float minRProjH )
    {
        float verticalMargin = m_properties.WorldSpaceVerticalMargin;
        float horizontalMargin = m_properties.WorldSpaceHorizontalMargin;
        minLProjV -= verticalMargin;
        minRProjV -= verticalMargin;
        minLProjH -= horizontalMargin;
        minRProjH -= horizontalMargin;

        float n11 = m_lNormalV.y;
        float n12 = m_lNormalV.z;
        float p1 = -minLProjV;

        float n21 = m_rNormalV.y;
        float n22 = m_rNormalV.z;
        float p2 = -minRProjV;

        // Determinant is 2 sin(halfFov) cos(halfFov), which is zero when the margin-scaled half
        // angle is 0 or 90 degrees.
        float invDet1 = 1.0f / ( n11 * n22 - n21 * n12 );
        UnityEngine.Vector3 posV = new UnityEngine.Vector3( 0.0f, ( n12 * p2 - n22 * p1 ) * invDet1, ( n21 * p1 - n11 * p2 ) * invDet1 );

        float n11H = m_lNormalH.x;
        float n12H = m_lNormalH.z;
        float p1H = -minLProjH;

        float n21H = m_rNormalH.x;
        float n22H = m_rNormalH.z;
        float p2H = -minRProjH;

        float invDetH = 1.0f / ( n11H * n22H - n21H * n12H );
        UnityEngine.Vector3 posH = new UnityEngine.Vector3( ( n12H * p2H - n22H * p1H ) * invDetH, 0.0f, ( n21H * p1H - n11H * p2H ) * invDetH );

        UnityEngine.Vector3 position = posV;
        // Positions were divided by the aspect ratio before projection, so the solved X is
        // multiplied back into real local units.
        position.x = posH.x * m_aspectRatio;
        // Smaller Z is further back along the view axis, so both the vertical and horizontal
        // constraints are met.
        position.z = Mathf.Min( position.z, posH.z );
        return position;
    }

    // The culling divides the positions into two sets, once where the vehicles are 0 to 1 respawn time ago and the ones where they are not respawning at all. The first one is given full weight so their positions are directly taken into account when calculating minimum half plane projections but the latter set is given a weight that starts off as 0 and is tweened into 1. Once the weight reaches 1 then the respawning state is transferred from the vehicles (respawning positions are also added to the first set) to the last valid minimum projections, every new respawning position after that calculate their minimum projection with the last valid minimum values.
    bool CalculateDesiredCameraLocalPosition( UnityEngine.Quaternion cameraRotation, out UnityEngine.Vector3 position, out float distance )
    {
        UnityEngine.Quaternion inverseCamRotation = UnityEngine.Quaternion.Inverse( cameraRotation );
        m_localPositions.Clear();
        m_localPositionsRespawning.Clear();
        m_localWeightsRespawning.Clear();
        m_isRespawning.Clear();

        float zoomOutDuration = m_properties.RespawnZoomOutDuration;

        VehicleSystem vSystem = VehicleSystem.Instance();
        int vehicleCount = vSystem.GetVehicleCount();
        
        if ( vehicleCount == 0 )
        {
            position = UnityEngine.Vector3.zero;
            distance = 0.0f;
            return false;
        }

        for ( int i = 0; i < vehicleCount; ++i )
        {
            GDVehicleObject vehicle = vSystem.GetVehicle( i );
            if ( IsVehicleValid( vehicle ) )
            {
                UnityEngine.Vector3 localPosition = inverseCamRotation * vehicle.CachedCentre;
                localPosition.x = localPosition.x / m_aspectRatio;
                m_localPositions.Add( localPosition );
            }
            else
            {
                VehicleRecoveryLogicLocalDeathmatch recovery = vehicle.Entrant.Recovery.RecoveryLogic as VehicleRecoveryLogicLocalDeathmatch;
                if ( recovery.SpawnPointChosen && recovery.State == VehicleRecoveryLogic.EState.RespawnDelay )
                {
                    UnityEngine.Bounds vehicleBounds = vehicle.Bounds;
                    UnityEngine.Vector3 spawnPosition = recovery.ChosenSpawnPoint.SpawnTransform.Position;
                    // Lifts the spawn point so the predicted centre sits at vehicle height rather
                    // than on the ground.
                    spawnPosition.y += vehicleBounds.extents.y - vehicleBounds.center.y;
                    UnityEngine.Vector3 localPosition = inverseCamRotation * spawnPosition;
                    localPosition.x = localPosition.x / m_aspectRatio;
                    m_localPositionsRespawning.Add( localPosition );
                    m_isRespawning.Add( true );
                    // Weight grows from 0 to 1 over the last zoomOutDuration seconds of the
                    // countdown; with a 2 second duration and 1 second left the raw weight is 0.5
                    // before easing.
                    float weight = Mathf.Clamp01( 1.0f - recovery.RespawnCountdownTimer / zoomOutDuration );
                    weight = Tween.QuadEaseInOut( weight );
                    m_localWeightsRespawning.Add( weight );
                }
                else
                {
                    float weight;
                    if ( recovery.State == VehicleRecoveryLogic.EState.RespawnDelay )
                    {
                        // Vehicle was just destroyed with no spawn point yet: weight starts at 1
                        // and falls to 0 as the countdown runs zoomOutDuration seconds past its
                        // full duration, so the camera lets go of the wreck gradually.
                        weight = Mathf.Clamp01( 1.0f + ( recovery.RespawnCountdownTimer - recovery.RespawnCountdownTimerDuration ) / zoomOutDuration );
                    }
                    else
                    {
                        weight = 1.0f;
                    }
                    // Entries with zero weight are dropped so the lerps below cannot pull the
                    // projections toward them.
                    if ( weight > 0.0f )
                    {
                        UnityEngine.Vector3 localPosition = inverseCamRotation * vehicle.CachedCentre;
                        localPosition.x = localPosition.x / m_aspectRatio;
                        m_localPositionsRespawning.Add( localPosition );
                        m_isRespawning.Add( false );
                        weight = Tween.QuadEaseInOut (weight);
                        m_localWeightsRespawning.Add( weight );
                    }
                }
            }
        }

        if ( m_localPositions.Count > 0 )
        {
            float minLProjV = UnityEngine.Vector3.Dot( m_lNormalV, m_localPositions[0] );
            float minRProjV = UnityEngine.Vector3.Dot( m_rNormalV, m_localPositions[0] );
            float minLProjH = UnityEngine.Vector3.Dot( m_lNormalH, m_localPositions[0] );
            float minRProjH = UnityEngine.Vector3.Dot( m_rNormalH, m_localPositions[0] );
            float zSum = m_localPositions[0].z;
            float toReturnDistance = 0.0f;

            int count = m_localPositions.Count;
            for ( int i = 1; i < count; ++i )
            {
                UnityEngine.Vector3 vehiclePos = m_localPositions[i];
                minLProjV = Mathf.Min( minLProjV, UnityEngine.Vector3.Dot( m_lNormalV, vehiclePos ) );
                minRProjV = Mathf.Min( minRProjV, UnityEngine.Vector3.Dot( m_rNormalV, vehiclePos ) );
                minLProjH = Mathf.Min( minLProjH, UnityEngine.Vector3.Dot( m_lNormalH, vehiclePos ) );
                minRProjH = Mathf.Min( minRProjH, UnityEngine.Vector3.Dot( m_rNormalH, vehiclePos ) );
                zSum += vehiclePos.z;
            }

            // Cached so that when every vehicle is down the last framing is kept instead of
            // collapsing to nothing.
            m_lastValidMinLProjV = minLProjV;
            m_lastValidMinRProjV = minRProjV;
            m_lastValidMinLProjH = minLProjH;
            m_lastValidMinRProjH = minRProjH;
            toReturnDistance = zSum / count;
            m_lastValidZSum = zSum;
            m_lastValidWeight = count;

            count = m_localPositionsRespawning.Count;
            if ( count > 0 )
            {
                float newMinLProjV = minLProjV;
                float newMinRProjV = minRProjV;
                float newMinLProjH = minLProjH;
                float newMinRProjH = minRProjH;
                float divider = m_localPositions.Count;
                for ( int i = 0; i < count; ++i )
                {
                    float weight = m_localWeightsRespawning[i];
                    UnityEngine.Vector3 vehiclePos = m_localPositionsRespawning[i];

                    // Each respawning point moves the minimum only as far as its weight allows: at
                    // weight 0 it changes nothing, at 1 it counts like a live vehicle.
                    float lerpProjV = Mathf.Lerp( minLProjV, UnityEngine.Vector3.Dot( m_lNormalV, vehiclePos ), weight );
                    newMinLProjV = Mathf.Min( newMinLProjV, lerpProjV );
                    float rerpProjV = Mathf.Lerp( minRProjV, UnityEngine.Vector3.Dot( m_rNormalV, vehiclePos ), weight );
                    newMinRProjV = Mathf.Min( newMinRProjV, rerpProjV );
                    float lerpProjH = Mathf.Lerp( minLProjH, UnityEngine.Vector3.Dot( m_lNormalH, vehiclePos ), weight );
                    newMinLProjH = Mathf.Min( newMinLProjH, lerpProjH );
                    float rerpProjH = Mathf.Lerp( minRProjH, UnityEngine.Vector3.Dot( m_rNormalH, vehiclePos ), weight );
                    newMinRProjH = Mathf.Min( newMinRProjH, rerpProjH );
                    // Depth average is weighted the same way, so a half-weighted vehicle counts as
                    // half a vehicle in the mean distance.
                    divider += weight;
                    zSum += weight * vehiclePos.z;
                }
                minLProjV = newMinLProjV;
                minRProjV = newMinRProjV;
                minLProjH = newMinLProjH;
                minRProjH = newMinRProjH;

                toReturnDistance = zSum / divider;
            }

            position = CalculateCameraLocalPosition( minLProjV, minRProjV, minLProjH, minRProjH );
            // Distance is measured from the camera plane to the weighted mean depth of the framed
            // vehicles.
            distance = toReturnDistance - position.z;
            return true;
        }
        else
        {
            float minLProjV = m_lastValidMinLProjV;
            float minRProjV = m_lastValidMinRProjV;
            float minLProjH = m_lastValidMinLProjH;
            float minRProjH = m_lastValidMinRProjH;
            float zSum = m_lastValidZSum;
            // m_lastValidWeight is zero if no vehicle has ever been valid, so this division only
            // gives a finite value after at least one frame with a live vehicle.
            float toReturnDistance = zSum / m_lastValidWeight;

            int respawningCount = m_localPositionsRespawning.Count;

            if ( respawningCount > 0 )
            {
                float divider = m_lastValidWeight;
                // respawningCount acts as a "none found" marker because it is never a valid index.
                int strongestVehicleIndex = respawningCount;
                float biggestWeight = 0.0f;
                for ( int i = 0; i < respawningCount; ++i )
                {
                    if ( m_isRespawning[i] )
                    {
                        float weight = m_localWeightsRespawning[i];
                        // Picks the respawning vehicle nearest to appearing; only entries with a
                        // chosen spawn point are candidates.
                        if ( strongestVehicleIndex == respawningCount || weight > biggestWeight)
                        {
                            biggestWeight = weight;
                            strongestVehicleIndex = i;
                        }
                    }
                }

                if ( strongestVehicleIndex != respawningCount )
                {
                    UnityEngine.Vector3 strongestVehicle = m_localPositionsRespawning[strongestVehicleIndex];
                    minLProjV = Mathf.Lerp( minLProjV, UnityEngine.Vector3.Dot( m_lNormalV, strongestVehicle ), biggestWeight );
                    minRProjV = Mathf.Lerp( minRProjV, UnityEngine.Vector3.Dot( m_rNormalV, strongestVehicle ), biggestWeight );
                    minLProjH = Mathf.Lerp( minLProjH, UnityEngine.Vector3.Dot( m_lNormalH, strongestVehicle ), biggestWeight );
                    minRProjH = Mathf.Lerp( minRProjH, UnityEngine.Vector3.Dot( m_rNormalH, strongestVehicle ), biggestWeight );
                    // As the strongest weight reaches 1 the cached framing is fully replaced by
                    // that spawn point, handing the camera over from the old state to the new
                    // vehicle.
                    divider = Mathf.Lerp( divider, biggestWeight, biggestWeight );
                    zSum = Mathf.Lerp( zSum, biggestWeight * strongestVehicle.z, biggestWeight );
                }
                float newMinLProjV = minLProjV;
                float newMinRProjV = minRProjV;
                float newMinLProjH = minLProjH;
                float newMinRProjH = minRProjH;

                for ( int i = 0; i < respawningCount; ++i )
                {
                    // Already blended in above; counting it again would double its weight.
                    if (i == strongestVehicleIndex)
                    {
                        continue;
                    }
                    float weight = m_localWeightsRespawning[i];
                    UnityEngine.Vector3 vehiclePos = m_localPositionsRespawning[i];
                    float lerpProjV = Mathf.Lerp( minLProjV, UnityEngine.Vector3.Dot( m_lNormalV, vehiclePos ), weight );
                    newMinLProjV = Mathf.Min( newMinLProjV, lerpProjV );
                    float rerpProjV = Mathf.Lerp( minRProjV, UnityEngine.Vector3.Dot( m_rNormalV, vehiclePos ), weight );
                    newMinRProjV = Mathf.Min( newMinRProjV, rerpProjV );
                    float lerpProjH = Mathf.Lerp( minLProjH, UnityEngine.Vector3.Dot( m_lNormalH, vehiclePos ), weight );
                    newMinLProjH = Mathf.Min( newMinLProjH, lerpProjH );
                    float rerpProjH = Mathf.Lerp( minRProjH, UnityEngine.Vector3.Dot( m_rNormalH, vehiclePos ), weight );
                    newMinRProjH = Mathf.Min( newMinRProjH, rerpProjH );
                    divider += weight;
                    zSum += weight * vehiclePos.z;
                }
                minLProjV = newMinLProjV;
                minRProjV = newMinRProjV;
                minLProjH = newMinLProjH;
                minRProjH = newMinRProjH;

                toReturnDistance = zSum / divider;
            }

            position = CalculateCameraLocalPosition( minLProjV, minRProjV, minLProjH, minRProjH );
            distance = toReturnDistance - position.z;
            return true;
        }
    }

    bool IsVehicleValid( GDVehicleObject vehicleObject )
    {
        return !vehicleObject.IsDestroyed;
    }

    // Following a camera behaviour, adjust the distance and the X and Y positions of the camera according to the designated minimum and maximum duration wiht smoothing strengths.
    void FixCameraDistance(ref UnityEngine.Vector3 localPosition, ref float distance)
    {
        if (!m_currentPositionValid)
        {
            m_currentDistance = distance;
            m_currentPositionValid = true;
            m_currentXYPosition.x = localPosition.x;
            m_currentXYPosition.y = localPosition.y;
        }
        else
        {
            float DeltaTime = GameTime.DeltaTime;
            // Zoom in and zoom out use separate strengths, letting the camera widen quickly for a
            // respawn while tightening slowly.
            if ( distance < m_currentDistance )
            {
                m_currentDistance = Tween.FramerateCompensatedTween(m_currentDistance, distance, m_properties.ZoomInSmoothingStrength, DeltaTime);
            }
            else
            {
                m_currentDistance = Tween.FramerateCompensatedTween(m_currentDistance, distance, m_properties.ZoomOutSmoothingStrength, DeltaTime);
            }
            float distDiff = m_currentDistance - distance;
            // Z is shifted by the smoothing difference so the position stays consistent with the
            // smoothed distance.
            localPosition.z -= distDiff;
            distance = m_currentDistance;

            m_currentXYPosition.x = Tween.FramerateCompensatedTween( m_currentXYPosition.x, localPosition.x, m_properties.LateralSmoothingStrength, DeltaTime );
            m_currentXYPosition.y = Tween.FramerateCompensatedTween( m_currentXYPosition.y, localPosition.y, m_properties.LateralSmoothingStrength, DeltaTime );
            localPosition.x = m_currentXYPosition.x;
            localPosition.y = m_currentXYPosition.y;
        }

        // Soft floor: below MinDistance + 20 the distance eases toward the floor; e.g. MinDistance
        // 100 and distance 100 gives progress 0.5, eased to 0.25, so the result is 105.
        float leewayOnZDistance = 20.0f;
        if ( distance < m_properties.MinDistance + leewayOnZDistance )
        {
            float progress = Mathf.Clamp01( ( distance - ( m_properties.MinDistance - leewayOnZDistance ) ) / ( leewayOnZDistance * 2 ) );
            progress = Tween.QuadEaseIn( progress );
            float dz = Mathf.Lerp( 0, leewayOnZDistance, progress );
            float minDistanceModifiedWithLeeway = m_properties.MinDistance + dz;
            float distDiff = minDistanceModifiedWithLeeway - distance;
            localPosition.z -= distDiff;
            distance = minDistanceModifiedWithLeeway;
        }
    }
}
