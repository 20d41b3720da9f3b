using UnityEngine;
using Engine;
using GameDesign;
using Gameplay;

/*
 * Class: CameraLogicTopDown
 * 
 * Description:
 *      An implementation of the camera logic with a top-down view
 * 
 */
public class CameraLogicTopDown : CameraLogic
{	
	// Model for camera (this impacts how the camera moves when the target starts moving)
    public enum Model
    {
        Acceleration=0,                                                         // The camera tracks how the vehicle's velocity changes or accelerates AGAINST ITS CURRENT ORIENTATION and changes pitch accordingly
        Speed,                                                                  // The camera tracks how the vehicle's speed changes AGAINST ITS CURRENT ORIENTATION and again changes pitch accordingly
    };
	
	// Cached properties
    private TopDownCameraProperties m_properties;
    /// <summary>
    /// Indexed by the game archetype enum value in OnInitialise, so the array needs one entry per
    /// archetype in enum order.
    /// </summary>
    private TopDownCameraPropertiesGameArchetypeSpecific m_gameArchetypeSpecificProperties;
    private TopDownCameraPropertiesLevelSpecific m_levelSpecificProperties;
    private CameraZoomEffectPlayer m_zoomEffectPlayer;

    // Target entrant
    private GDEntrantObject m_targetEntrant;

    // Internal params
    private float m_currentLookAhead;   

    // Internal state
    private Vector3 m_vehicleVelocity;
    private Vector3 m_cameraVelocity;

    // We track the last forward vector over each tick
    // This is useful if the last driven player destroys their car
    // and we lose the normal forward vector for the car
    private Vector3 m_lastValidForward;

    // We can potentially be targeting, spectating and fixed
    GDObject m_mainTarget;
    GDObject m_spectatedTarget;

    // These are both timers that go up and down based on the status of the target
    float m_spectatorCameraStartCountdown;
    float m_spectatorCameraChangeCountdown;

    /*
     * Implementation of CameraLogic methods
     */
    #region CameraLogic Implementation
    public override bool InDebugCameraRotation 
    { 
		get
		{ 
			return true; 
		} 
	}

	public override string GetEditorName()
	{
		return "TopDown (" + (m_target == null ? "no target" : m_target.name) + ")";
	}

    public override void OnInitialise()
    {
        // Cache our properties
        m_properties = GameAssetSystem.GetAsset<CameraProperties>().TopDown;
        EGameArchetype r_archetype = LevelLoadingContext.Instance().GameArchetype;
        m_gameArchetypeSpecificProperties = m_properties.GameArchetypeSpecific[(int)r_archetype];

        LevelProperties level = (LevelProperties)LevelManager.Instance().GetCurrentLevelProperties();
        if (level != null)
        {
            m_levelSpecificProperties = level.CameraProperties.TopDown;
        }
        else
        {
            // With no current level, default level settings are used so PanAngle is still readable
            // in Update.
            m_levelSpecificProperties = new TopDownCameraPropertiesLevelSpecific();
        }

        // Instantiate the zoom effect player
        m_zoomEffectPlayer = new CameraZoomEffectPlayer();
        
        // Cache listener props
        m_listenerProperties = m_properties.ListenerProperties;
    }

	// Activation
    public override void OnActivate(CameraLogic previousLogic)
    {
		// Call the base
		base.OnActivate(previousLogic);
		
		// Update target
		UpdateTarget();
		
        // Check we have a valid target
        if (m_target != null)
        {
			// Reset state
			m_vehicleVelocity = Vector3.zero;
			// Zeroing the stored velocity keeps the acceleration model from reading a jump in
			// velocity on the first tick after activation.
			m_currentLookAhead = 0.0f;
        }

        // Stop all effects
        m_zoomEffectPlayer.StopAllEffects();
    }

	// Update
    public override void Update()
    {
        // Update the effect
        m_zoomEffectPlayer.Update();
        
        // Check if we're the active camera
        if (IsActive)
        {
			// Cache old position
			Vector3 r_oldPosition = m_data.Transform.Position;

            // Update target
            UpdateTarget();

            // Check we have a valid target
            if (m_target != null)
            {
                // Only update if the target is a vehicle
                GDVehicleObject targetObject = m_target as GDVehicleObject;
                if (targetObject != null && targetObject.IsValid)
		        {
                    // Cache the rigidbody and centre
			        Rigidbody rB = targetObject.GetRigidBody();
			        Vector3 r_centre = targetObject.CachedCentre;

			        // Get the pan angle in the correct direction
			        Vector3 r_panAngle = -VectorUtils.CreateUnitVectorInZXPlane(m_levelSpecificProperties.PanAngle);

                    // Calculate an effective zoom factor
                    float r_effectiveZoom = m_zoomEffectPlayer.ZoomFactor;

                    // A replaced vehicle keeps its transform but its forward is no longer used, so
                    // the last stored forward is used and the look ahead decays to zero.
                    if (targetObject.Status == GDObjectStatus.Replaced)
                    {
                        // Dampen the look ahead
                        m_currentLookAhead = Tween.FramerateCompensatedTween(m_currentLookAhead, 0.0f, 2.0f, Time.deltaTime);

                        // Scale our look ahead target value
                        float r_scaledLookAhead = ((float)m_properties.LookAheadMaxDistance) * Tween.Smoother(m_currentLookAhead / (float)m_properties.LookAheadMaxDistance);

                        // Calculate required rotation around the pan axis to get us the correct position
                        float r_cameraTilt = (float)m_properties.TiltAngle * Mathf.Deg2Rad;
                        float r_cameraTiltY = Mathf.Cos(r_cameraTilt);                        
                        float r_cameraTiltWithPan = Mathf.Sin(r_cameraTilt);
                        // Unit direction from the car up to the camera: a tilt of 0 puts the
                        // camera straight overhead, and a tilt of 90 lays it flat against the pan
                        // direction. At the default 15 degrees that is about 0.97 up and 0.26
                        // along the pan.
                        Vector3 r_camToCarDir = r_cameraTiltY * Vector3.up - r_cameraTiltWithPan * r_panAngle;

                        // Set position and make sure it's looking at the target
                        m_data.Transform.Position = r_centre + (m_lastValidForward * r_scaledLookAhead) + (m_gameArchetypeSpecificProperties.Distance * r_camToCarDir);
                        // The pan vector is used as the up hint, so screen up follows the level
                        // pan angle and not the car's heading.
                        m_data.Transform.Rotation = Quaternion.LookRotation(-r_camToCarDir, r_panAngle);
                    }
                    else
                    {
                        // ================================
                        // Position

                        // Get velocity
                        Vector3 r_vehicleVelocity = rB.velocity;

                        // Keep the previous velocity for the acceleration model
                        Vector3 r_previousVehicleVelocity = m_vehicleVelocity;

                        // Set vehicle velocity past this point to here
                        m_vehicleVelocity = r_vehicleVelocity;

                        // Get compass axis'
                        Vector3 r_targetForward = rB.transform.forward;
                        r_targetForward.y = 0.0f;
                        // Flattening before normalising keeps the look ahead on the ground plane
                        // when the car pitches. A car pointing straight up would give a zero
                        // vector here.
                        r_targetForward = Vector3.Normalize(r_targetForward);

                        // Store the forward vector
                        m_lastValidForward = r_targetForward;

                        Vector3 r_targetSide = rB.transform.right;
                        r_targetSide.y = 0.0f;
                        r_targetSide = Vector3.Normalize(r_targetSide);

                        // Determine our look ahead from the model
                        if (m_properties.Model == CameraLogicTopDown.Model.Acceleration)
                        {                            
                            // We track based on how acceerlation compares to the forward and sideways directions
                            Vector3 r_vehicleAcceleration;
                            // Guards the divide when the game is paused and the frame delta is
                            // zero.
                            if (Time.deltaTime != 0.0f)
                            {
                                r_vehicleAcceleration = (r_vehicleVelocity - r_previousVehicleVelocity) / Time.deltaTime;
                            }
                            else
                            {
                                r_vehicleAcceleration = Vector3.zero;
                            }

                            // Determine camera properties from this
                            float r_vehicleForwardAcceleration = Vector3.Dot(r_vehicleAcceleration, r_targetForward);
                            // The absolute value is used so that turning either way counts the
                            // same against the lateral threshold.
                            float r_vehicleSidestepAcceleration = Mathf.Abs(Vector3.Dot(r_vehicleAcceleration, r_targetSide));

                            // If our acceleration is in either direction, adjust look ahead accordingly
                            if (r_vehicleForwardAcceleration > (float)m_properties.ForwardAccelerationThreshod ||
                                r_vehicleSidestepAcceleration > (float)m_properties.LateralAccelerationThreshod)
                            {                            
                                // Growth here is linear in time, so LookAheadStrength 5 reaches a
                                // LookAheadMaxDistance of 10 after 2 seconds of hard acceleration.
                                // The clamp below stops any overshoot.
                                m_currentLookAhead += ((float)m_properties.LookAheadStrength * Time.deltaTime);
                            }
                            else
                            {                                
                                m_currentLookAhead -= ((float)m_properties.RecenterStrength * Time.deltaTime);
                            }
                        }
                        else if (m_properties.Model == CameraLogicTopDown.Model.Speed)
                        {                            
                            // We track absolute speed relative to the forward vector                        
                            float r_forwardSpeed = Vector3.Dot(r_vehicleVelocity, r_targetForward);

                            // Look ahead for forward speed
                            float r_computedLookAhead;
                            // Example: at a forward speed of 30 with threshold 10 and multiplier
                            // 0.5, the target look ahead is 10. Reversing gives a negative forward
                            // speed, so the target stays at 0.
                            if (r_forwardSpeed >= (float)m_properties.SpeedThreshold)
                            {
                                // Reduce speed by threshold and scale factor by a multiplier
                                r_computedLookAhead = (r_forwardSpeed - (float)m_properties.SpeedThreshold) * (float)m_properties.SpeedLookAheadMultiplier;
                            }
                            else
                            {                                
                                r_computedLookAhead = 0.0f;
                            }

                            // Dampen the look ahead towards the target value
                            // We don't try to be too clever about look behind because it DOESN'T WORK
                            // If you change the look behind algorithm to weight faster values when slowing down,
                            // then purposefully get hit a lot it'll snap around
                            m_currentLookAhead = Tween.FramerateCompensatedTween(m_currentLookAhead, r_computedLookAhead, 2.0f, Time.deltaTime);
                        }

                        // Clamp the look ahead to the target
                        m_currentLookAhead = Mathf.Clamp(m_currentLookAhead, 0.0f, (float)m_properties.LookAheadMaxDistance);

                        // Scale our look ahead max
                        float r_scaledLookAhead = r_effectiveZoom * ((float)m_properties.LookAheadMaxDistance) * Tween.Smoother(m_currentLookAhead / (float)m_properties.LookAheadMaxDistance);

                        // Calculate required rotation around the pan axis to get us the correct position
                        float r_cameraTilt = (float)m_properties.TiltAngle * Mathf.Deg2Rad;
                        float r_cameraTiltY = Mathf.Cos(r_cameraTilt);                        
                        float r_cameraTiltWithPan = Mathf.Sin(r_cameraTilt);
                        Vector3 r_camToCarDir = r_cameraTiltY * Vector3.up - r_cameraTiltWithPan * r_panAngle;

                        // Set position and make sure it's looking at the target
                        m_data.Transform.Position = r_centre + (r_targetForward * r_scaledLookAhead) + (m_gameArchetypeSpecificProperties.Distance * r_effectiveZoom * r_camToCarDir);
                        m_data.Transform.Rotation = Quaternion.LookRotation(-r_camToCarDir, r_panAngle);

                        // Add offset
                        Vector2 r_centreOffset = r_effectiveZoom * m_properties.CameraCentreOffset;
                        // The offset is applied after the rotation is set, so it is measured in
                        // the camera's own screen axes and shifts the framing without changing the
                        // view direction.
                        m_data.Transform.Position += (-r_centreOffset.x * m_data.Transform.Right) - (r_centreOffset.y * m_data.Transform.Up);
                    }

                    // ========================
                    // Audio

                    // Set audio transform to camera
                    m_data.AudioTransform = m_data.Transform;

                    // Position the listener in the correct place (conditions for this were setup before to disable when needed)
                    m_data.AudioTransform.Position = r_centre + r_panAngle * m_properties.ListenerProperties.ForwardOffset;
                    // The listener faces along the pan direction and sits ahead of the car centre.
                    // The factor below then blends it from there (0) towards the camera (1).
                    m_data.AudioTransform.Rotation = Quaternion.LookRotation(r_panAngle, Vector3.up);

                    // Interpolate listener towards camera position                    
                    m_data.AudioTransform.Position = m_data.AudioTransform.Position + ((m_data.Transform.Position - m_data.AudioTransform.Position) * m_properties.ListenerProperties.GroundToCameraFactor);
                }
            }

            // ==================================================
            // Constants			

            // Get field of view from properties
            m_data.FieldOfView = m_gameArchetypeSpecificProperties.FieldOfView;
            m_data.NearClip = m_gameArchetypeSpecificProperties.NearClip;
            m_data.FarClip = m_gameArchetypeSpecificProperties.FarClip;
			
			// Set velocity
			if (Time.deltaTime != 0.0f)
			{
				m_cameraVelocity = (m_data.Transform.Position - r_oldPosition) / Time.deltaTime;
			}
			else
			{
				m_cameraVelocity = Vector3.zero;
			}
        }
    }
	
	// Velocity
	public override Vector3 GetVelocity()
	{
		return m_cameraVelocity;
	}
    #endregion

    // Getters/setter
    public void SetTargetEntrant(GDEntrantObject entrant)
    {
        // Only read while there is no main target, so setting this after a target has been picked
        // does not change the target.
        m_targetEntrant = entrant;
    }

    public override void PlayZoomEffect(CameraZoomEffect effect)
    {
        m_zoomEffectPlayer.PlayEffect(effect);
    }

    public override bool BypassCameraHighlights()
    {
        if (m_spectatedTarget != null)
        {
            return true;
        }

        return false;
    }

    protected virtual void UpdateTarget()
    {
        // Do we have a main target?
        if ((m_mainTarget == null) && (m_targetEntrant != null))
        {
             // Use assigned entrant
            m_mainTarget = m_targetEntrant.Vehicle;
        }
        
        // Do we have one?
        if (m_mainTarget != null)
        {
            // If spec cam is enabled...
            if (m_gameArchetypeSpecificProperties.EnableSpectatorCam)
            {
                // Tmp target
                GDObject r_tmpTarget = m_mainTarget;

                // Is the main target still alive?
                if (m_mainTarget.IsDestroyed == false)
                {
                    // Reset spectated target
                    m_spectatedTarget = null;

                    // Reset the timer
                    m_spectatorCameraStartCountdown = m_gameArchetypeSpecificProperties.SpectatorCamEnableTimer;
                }
                else if (m_spectatorCameraStartCountdown <= 0.0f)
                {

                    // Check if we have a vehicle in mind, spectate that
                    if (m_spectatedTarget != null)
                    {
                        if (m_spectatedTarget.IsDestroyed == false)
                        {
                            // Don't update target, and reset the change timer because we're happy
                            m_spectatorCameraChangeCountdown = m_gameArchetypeSpecificProperties.SpectatorCamEnableTimer;
                        }
                        else
                        {
                            // If the current is destroyed but we haven't switched for a while
                            if (m_spectatorCameraChangeCountdown <= 0.0f)
                            {
                                // Try to get the "best" vehicle to spectate, which may fail if
                                // we're the last person alive
                                GDVehicleObject r_newSpectatedTarget = GetBestSpectatedTarget();
                                // If no teammate is alive, the destroyed spectated car stays
                                // targeted rather than going back to the main target.
                                if (r_newSpectatedTarget != null)
                                {
                                    m_spectatedTarget = r_newSpectatedTarget;
                                }
                            }
                            else
                            {
                                // Still observing this car, so don't do anything (camera should still be slow followed)
                                m_spectatorCameraChangeCountdown -= GameTime.DeltaTime;
                            }
                        }
                    }
                    else
                    {
                        // Attempt to get a spectated target
                        GDVehicleObject r_newSpectatedTarget = GetBestSpectatedTarget();
                        if (r_newSpectatedTarget != null)
                        {
                            m_spectatedTarget = r_newSpectatedTarget;
                        }
                    }                    

                    // Check if we have a spectated target valid, and set our temp target appropriately
                    if (m_spectatedTarget != null)
                    {
                        // If no spectated target exists, the camera keeps following the destroyed
                        // main target.
                        r_tmpTarget = m_spectatedTarget;
                    }
                }
                else
                {
                    // Wait it out
                    m_spectatorCameraStartCountdown -= GameTime.DeltaTime;   
                }
                
                // Set the active target
                m_target = r_tmpTarget;
            }
            else
            {
                // Set to main target
                m_target = m_mainTarget;
            }
        }
        else
        {
            m_target = null;
        }
    }

    /// <summary>
    /// Returns the living teammate of the main target with the highest fraction of health, or null.
    /// Ties keep the first found in vehicle system order.
    /// </summary>
    private GDVehicleObject GetBestSpectatedTarget()
    {
        // Cast the main target, because we need to find the alive car with the highest health remaining, in the same team
        GDVehicleObject r_mainTargetAsVehicle = m_mainTarget as GDVehicleObject;

        // Track current best
        float r_currentBestHealth = 0.0f;
        GDVehicleObject r_currentBestVehicle = null;

        // Get vehicle
        VehicleSystem r_vehSystem = VehicleSystem.Instance();
        int r_vehicleCount = r_vehSystem.GetVehicleCount();
        for (int i = 0; i < r_vehicleCount; i++)
        {
            GDVehicleObject r_currentVehicle = r_vehSystem.GetVehicle(i);
            if (r_currentVehicle.IsDestroyed == false)
            {
                // Check if same team
                if (r_currentVehicle != r_mainTargetAsVehicle && IsOnSameTeam(r_mainTargetAsVehicle, r_currentVehicle))
                {
                    // Check
                    float r_currentHealthPercentage = r_currentVehicle.VehicleHealth.CurrentHP / r_currentVehicle.VehicleHealth.MaxHP;
                    if (r_currentBestVehicle == null || r_currentHealthPercentage > r_currentBestHealth)
                    {
                        r_currentBestVehicle = r_currentVehicle;
                        r_currentBestHealth = r_currentHealthPercentage;
                    }
                }
            }
        }

        return r_currentBestVehicle;
    }

    private bool IsOnSameTeam(GDVehicleObject obj1, GDVehicleObject obj2)
    {
        if ((obj1 == null) || (obj2 == null))
        {
            return false;
        }

        // Cars with no team are never treated as teammates, so free-for-all modes find no spectate
        // target.
        if ((obj1.Team == null) || (obj2.Team == null))
        {
            return false;
        }

        return obj1.Team.ID == obj2.Team.ID;
    }
}    
