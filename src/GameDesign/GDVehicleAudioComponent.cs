/*
 * Drives a vehicle's engine and wheel sound events from its physics simulation.
 * InitialiseComponent picks the audio asset, creates the sound events, links them to the engine
 * audio component and to the left and right wheel audio components, and caches parameter handles.
 * Status changes and validity then call Activate or Deactivate, which start or stop the looping
 * sounds and flip m_active, the flag that gates UpdateComponent. Each update turns simulator state
 * into sound parameters, runs a gear state machine and timed one-shot sounds, and tracks each
 * wheel's surface and landings. Collisions separately set impact energy and a surface switch and
 * play an impact sound.
 */
using Engine;
using Engine.Audio;
using UnityEngine;
using System;
using System.Linq;

namespace GameDesign
{
	[DebugLogOptions(0x00FFFF, typeof(GDVehicleAudioComponent), ShowLog = DebugEntryManager.ShowLogMode.On, ShowTimeStamp = false, ShowHierarchyIndicator = true, ShowPropertyLayout = true)]
	public class GDVehicleAudioComponent : GDComponent
	{
		#region Variables
		
		[SerializeField]
		private SoundParameterId m_engineBrakingSoundParameterId = new SoundParameterId();
		
		[SerializeField]
		private SoundParameterId m_engineLoadSoundParameterId = new SoundParameterId();
		
		[SerializeField]
		private SoundParameterId m_engineRPMSoundParameterId = new SoundParameterId();
		
		[SerializeField]
		private SoundParameterId m_engineVelocitySoundParameterId = new SoundParameterId();
		
		[SerializeField]
		private SoundParameterId m_physicCollisionEnergySoundParameterId = new SoundParameterId();
		
		[SerializeField]
		private SoundParameterId m_vehicleTractionSoundParameterId = new SoundParameterId();
		
		[SerializeField]
		private SoundParameterId m_vehicleSteeringAngleSoundParameterId = new SoundParameterId();
		
		[SerializeField]
		private SoundParameterId m_vehicleAirboneSoundParameterId = new SoundParameterId();
		
		[SerializeField]
		private SoundParameterId m_wheelSideParameterId = new SoundParameterId();
		
		/// <summary>
		/// Set to 1 on all three audio components when the owner is the local human, and 0
		/// otherwise.
		/// </summary>
		[SerializeField]
		private SoundParameterId m_vehicleIsLeadPlayer = new SoundParameterId();
		
		/// <summary>
		/// The left and right texture parameters use separate ids, so each wheel component is read
		/// through its own id.
		/// </summary>
		[SerializeField]
		private SoundParameterId m_leftSurfaceTextureValue = new SoundParameterId();
		
		[SerializeField]
		private SoundParameterId m_rightSurfaceTextureValue = new SoundParameterId();
		
		/// <summary>
		/// Texture value sent when a grounded wheel has no surface FX or no collider, and the
		/// fallback passed to GetAudioTextureValue.
		/// </summary>
		[SerializeField]
		private float m_vehicleSurfaceTextureDefaultValue = 0.0f;
		
	    [SerializeField]
	    private SoundSwitchGroupId m_reverseSwitchGroupId = new SoundSwitchGroupId();

	    [SerializeField]
	    private SoundSwitchId m_reverseSwitchId_Reverse = new SoundSwitchId();

	    [SerializeField]
	    private SoundSwitchId m_reverseSwitchId_Forward = new SoundSwitchId();
		
		[SerializeField]
		private SoundSwitchGroupId m_physicSurfaceSoundSwitchGroupId = new SoundSwitchGroupId();
		
		[SerializeField]
		private SoundSwitchId m_physicSurfaceNoneSoundSwitchId = new SoundSwitchId();
		
		/// <summary>
		/// The two wheel audio components are not assigned in this class, yet InitialiseComponent
		/// dereferences both, so they must be set before it runs.
		/// </summary>
		public GDAudioComponent m_leftWheelsAudioComponent;
		
		public GDAudioComponent m_rightWheelsAudioComponent;
		
		private GDAudioComponent m_engineAudioComponent;
		
		private GDSurfaceSubsystem m_surfaceSubsystem;
		
		private GDVehicleAudio m_vehicleAudioAsset;

		private SoundEvent m_vehicleSoundEvent;
		
		private SoundEvent m_leftSurfaceSoundEvent;
		private SoundEvent m_rightSurfaceSoundEvent;
		
		private SoundEvent m_leftSurfaceTransitionSoundEvent;
		private SoundEvent m_rightSurfaceTransitionSoundEvent;
		
		private SoundEvent m_detSoundEvent;
		private SoundEvent m_runSoundEvent;
		
		private SoundEvent m_surfaceImpactSoundEvent;
		private SoundEvent m_groundImpactSoundEvent;
		private SoundEvent m_vehicleImpactSoundEvent;
		
		private SoundEvent m_leftPeelOutSoundEvent;
		private SoundEvent m_rightPeelOutSoundEvent;
		
		/// <summary>
		/// Last surface switch sent to each wheel component, so SetSwitch is only called when the
		/// surface changes.
		/// </summary>
		private SoundSwitchId m_leftWheelsCurrentSurfaceSwitchId;
		private SoundSwitchId m_rightWheelsCurrentSurfaceSwitchId;
		
		/// <summary>
		/// Last ground collider seen under each wheel. A change plays that wheel's surface
		/// transition sound. These are not cleared while airborne, so landing back on the same
		/// collider plays nothing.
		/// </summary>
		private Collider m_leftWheelCurrentCollider;
		private Collider m_rightWheelCurrentCollider;

	    /// <summary>
	    /// Last reverse switch sent. It has no value until the first update, so that update always
	    /// sends a switch.
	    /// </summary>
	    private SoundSwitchId m_reverseSwitchIdCurrent;

		/// <summary>
		/// Parameter handles are fetched once in InitialiseComponent, so UpdateComponent only calls
		/// Set on them.
		/// </summary>
		private SoundParameter m_engineBrakingParameter;
		private SoundParameter m_leftBrakingParameter;
		private SoundParameter m_rightBrakingParameter;

		private SoundParameter m_engineTractionParameter;
		private SoundParameter m_leftTractionParameter;
		private SoundParameter m_rightTractionParameter;

		private SoundParameter m_engineLoadParameter;
		private SoundParameter m_leftLoadParameter;
		private SoundParameter m_rightLoadParameter;

		private SoundParameter m_engineVelocityParameter;
		private SoundParameter m_leftVelocityParameter;
		private SoundParameter m_rightVelocityParameter;

		private SoundParameter m_engineAirboneParameter;
		private SoundParameter m_leftAirboneParameter;
		private SoundParameter m_rightAirboneParameter;

		private SoundParameter m_engineSteeringAngleParameter;
		private SoundParameter m_leftSteeringAngleParameter;
		private SoundParameter m_rightSteeringAngleParameter;

		private SoundParameter m_leftTextureValueParameter;
		private SoundParameter m_rightTextureValueParameter;

		private SoundParameter m_engineRPMParameter;
		private SoundParameter m_engineCollisionVelocityParameter;
		
		/// <summary>
		/// Countdown timers for the det and run one-shots. 0 means unarmed and a positive value
		/// means counting down.
		/// </summary>
		private float m_detTimer = 0.0f;
		private float m_runTimer = 0.0f;
		private float m_runValidationTimer = 0.0f;
		
		/// <summary>
		/// Airborne tracking: both flags are set while no wheel touches the ground and are read on
		/// the first grounded frame to decide on a landing sound.
		/// </summary>
		private Boolean m_isFlying = false;
		private float m_flyingDuration = 0.0f;
		
		/// <summary>
		/// Armed when the vehicle sits still in Start gear and cleared after a peel-out plays or on
		/// the shift to Cruise.
		/// </summary>
		private Boolean m_canWheelSpin = false;
		
		/// <summary>
		/// Gate for UpdateComponent, changed only by Activate and Deactivate.
		/// </summary>
		private Boolean m_active = false;

		public GDVehicleAudio.GearType m_currentGearType;
		#endregion
		
		#region Properties
		
		public SoundEvent VehicleSoundEvent
		{
			get
			{
				return m_vehicleSoundEvent;
			}
		}
		
		public GDVehicleAudio VehicleAudioAsset
		{
			get
			{
				return m_vehicleAudioAsset;
			}
		}

		public GDVehicleAudio.GearType CurrentGearType
		{
			get
			{
				return m_currentGearType;
			}
		}
		#endregion
		
		#region GDComponent
		public override void InitialiseComponent(GDObject self)
		{
			base.InitialiseComponent(self);
			self.OnObjectCollisionEnterLocalEvent += OnCollisionEnterLocal;
			self.OnObjectStatusChanged += OnObjectStatusChanged;
			// The local human's vehicle updates every frame. Other vehicles use a staggered update
			// registration instead.
			if (self.Context.Owner.IsLocalHuman == true)
			{
				self.OnUpdateComponent += UpdateComponent;
			}
			else
			{
				self.RegisterStaggeredUpdate(UpdateComponent, GDStandardUpdateType.Update, typeof(GDVehicleAudioComponent), 3);
			}

			m_surfaceSubsystem = GDSurfaceSubsystem.Instance();

			// If self is not a GDVehicleObject, the asset stays null and no event descriptions are
			// assigned below.
			var vehicleObject = self as GDVehicleObject;
			if (vehicleObject != null)
			{
				//Allow override
				if (vehicleObject.VehicleModel.VehicleAudio != null)
				{
					m_vehicleAudioAsset = vehicleObject.VehicleModel.VehicleAudio;
				}
				else
				{
					m_vehicleAudioAsset = vehicleObject.VehicleAsset.VehicleAudio;
				}
			}

			m_vehicleSoundEvent = new SoundEvent();
			m_leftSurfaceSoundEvent = new SoundEvent();
			m_rightSurfaceSoundEvent = new SoundEvent();
			m_leftSurfaceTransitionSoundEvent = new SoundEvent();
			m_rightSurfaceTransitionSoundEvent = new SoundEvent();
			m_runSoundEvent = new SoundEvent();
			m_detSoundEvent = new SoundEvent();
			m_surfaceImpactSoundEvent = new SoundEvent();
			m_groundImpactSoundEvent = new SoundEvent();
			m_vehicleImpactSoundEvent = new SoundEvent();
			m_leftPeelOutSoundEvent = new SoundEvent();
			m_rightPeelOutSoundEvent = new SoundEvent();
			
			if (m_vehicleAudioAsset != null)
			{
				m_vehicleSoundEvent.Description = m_vehicleAudioAsset.EngineSoundEvent;
				m_leftSurfaceSoundEvent.Description = m_vehicleAudioAsset.SurfaceSoundEvent;
				m_rightSurfaceSoundEvent.Description = m_vehicleAudioAsset.SurfaceSoundEvent;
				m_leftSurfaceTransitionSoundEvent.Description = m_vehicleAudioAsset.SurfaceTransitionSoundEvent;
				m_rightSurfaceTransitionSoundEvent.Description = m_vehicleAudioAsset.SurfaceTransitionSoundEvent;
				m_runSoundEvent.Description = m_vehicleAudioAsset.RunSoundEvent;
				m_detSoundEvent.Description = m_vehicleAudioAsset.DetSoundEvent;
				m_surfaceImpactSoundEvent.Description = m_vehicleAudioAsset.SurfaceImpactSoundEvent;
				m_groundImpactSoundEvent.Description = m_vehicleAudioAsset.GroundImpactSoundEvent;
				m_vehicleImpactSoundEvent.Description = m_vehicleAudioAsset.VehicleImpactSoundEvent;
				m_leftPeelOutSoundEvent.Description =  m_vehicleAudioAsset.PeelOutSoundEvent;
				m_rightPeelOutSoundEvent.Description = m_vehicleAudioAsset.PeelOutSoundEvent;
			}
			
			// Engine-level events share the object's own audio component, and surface, transition
			// and peel-out events go to the per-side wheel components.
			m_engineAudioComponent = m_self.AudioComponent;
			m_vehicleSoundEvent.Link(m_engineAudioComponent.AudioObj);
			m_leftSurfaceSoundEvent.Link(m_leftWheelsAudioComponent.AudioObj);
			m_rightSurfaceSoundEvent.Link(m_rightWheelsAudioComponent.AudioObj);
			m_leftSurfaceTransitionSoundEvent.Link(m_leftWheelsAudioComponent.AudioObj);
			m_rightSurfaceTransitionSoundEvent.Link(m_rightWheelsAudioComponent.AudioObj);
			m_runSoundEvent.Link(m_engineAudioComponent.AudioObj);
			m_detSoundEvent.Link(m_engineAudioComponent.AudioObj);
			m_surfaceImpactSoundEvent.Link(m_engineAudioComponent.AudioObj);
			m_groundImpactSoundEvent.Link(m_engineAudioComponent.AudioObj);
			m_vehicleImpactSoundEvent.Link(m_engineAudioComponent.AudioObj);
			m_leftPeelOutSoundEvent.Link(m_leftWheelsAudioComponent.AudioObj);
			m_rightPeelOutSoundEvent.Link(m_rightWheelsAudioComponent.AudioObj);

			// Every vehicle starts in Start gear, which UpdateComponent's gear switch leaves only
			// when speed passes Gears[0].m_maxSpeedTween.
			m_currentGearType = GDVehicleAudio.GearType.Start;

			var isLocalHuman = vehicleObject.Context.Owner.IsLocalHuman;
			m_engineAudioComponent.SetParameter(m_vehicleIsLeadPlayer, (isLocalHuman == true) ? 1.0f : 0.0f);
			m_leftWheelsAudioComponent.SetParameter(m_vehicleIsLeadPlayer, (isLocalHuman == true) ? 1.0f : 0.0f);
			m_rightWheelsAudioComponent.SetParameter(m_vehicleIsLeadPlayer, (isLocalHuman == true) ? 1.0f : 0.0f);

			// The wheel-side parameter tells the two wheel components apart: 0 for left, 1 for
			// right.
			m_leftWheelsAudioComponent.SetParameter(m_wheelSideParameterId, 0.0f);
			m_rightWheelsAudioComponent.SetParameter(m_wheelSideParameterId, 1.0f);

			m_engineBrakingParameter = m_engineAudioComponent.GetParameter(m_engineBrakingSoundParameterId);
			m_leftBrakingParameter = m_leftWheelsAudioComponent.GetParameter(m_engineBrakingSoundParameterId);
			m_rightBrakingParameter = m_rightWheelsAudioComponent.GetParameter(m_engineBrakingSoundParameterId);

			m_engineTractionParameter = m_engineAudioComponent.GetParameter(m_vehicleTractionSoundParameterId);
			m_leftTractionParameter = m_leftWheelsAudioComponent.GetParameter(m_vehicleTractionSoundParameterId);
			m_rightTractionParameter = m_rightWheelsAudioComponent.GetParameter(m_vehicleTractionSoundParameterId);

			m_engineLoadParameter = m_engineAudioComponent.GetParameter(m_engineLoadSoundParameterId);
			m_leftLoadParameter = m_leftWheelsAudioComponent.GetParameter(m_engineLoadSoundParameterId);
			m_rightLoadParameter = m_rightWheelsAudioComponent.GetParameter(m_engineLoadSoundParameterId);

			m_engineVelocityParameter = m_engineAudioComponent.GetParameter(m_engineVelocitySoundParameterId);
			m_leftVelocityParameter = m_leftWheelsAudioComponent.GetParameter(m_engineVelocitySoundParameterId);
			m_rightVelocityParameter = m_rightWheelsAudioComponent.GetParameter(m_engineVelocitySoundParameterId);

			m_engineAirboneParameter = m_engineAudioComponent.GetParameter(m_vehicleAirboneSoundParameterId);
			m_leftAirboneParameter = m_leftWheelsAudioComponent.GetParameter(m_vehicleAirboneSoundParameterId);
			m_rightAirboneParameter = m_rightWheelsAudioComponent.GetParameter(m_vehicleAirboneSoundParameterId);

			m_engineSteeringAngleParameter = m_engineAudioComponent.GetParameter(m_vehicleSteeringAngleSoundParameterId);
			m_leftSteeringAngleParameter = m_leftWheelsAudioComponent.GetParameter(m_vehicleSteeringAngleSoundParameterId);
			m_rightSteeringAngleParameter = m_rightWheelsAudioComponent.GetParameter(m_vehicleSteeringAngleSoundParameterId);

			m_leftTextureValueParameter = m_leftWheelsAudioComponent.GetParameter(m_leftSurfaceTextureValue);
			m_rightTextureValueParameter = m_rightWheelsAudioComponent.GetParameter(m_rightSurfaceTextureValue);

			m_engineRPMParameter = m_engineAudioComponent.GetParameter(m_engineRPMSoundParameterId);
			m_engineCollisionVelocityParameter = m_engineAudioComponent.GetParameter(m_physicCollisionEnergySoundParameterId);
		}
		
		/// <summary>
		/// Unlinks each of the twelve events linked in InitialiseComponent.
		/// </summary>
		public void OnDestroy()
		{
			m_vehicleSoundEvent.Unlink();
			m_leftSurfaceSoundEvent.Unlink();
			m_rightSurfaceSoundEvent.Unlink();
			m_leftSurfaceTransitionSoundEvent.Unlink();
			m_rightSurfaceTransitionSoundEvent.Unlink();
			m_runSoundEvent.Unlink();
			m_detSoundEvent.Unlink();
			m_surfaceImpactSoundEvent.Unlink();
			m_groundImpactSoundEvent.Unlink();
			m_vehicleImpactSoundEvent.Unlink();
			m_leftPeelOutSoundEvent.Unlink();
			m_rightPeelOutSoundEvent.Unlink();
		}
		
		public override void OnBecomeValid()
		{
			base.OnBecomeValid();
			// Activates only if the object is already Active. Otherwise OnObjectStatusChanged
			// activates it later.
			if(m_self.Status == GDObjectStatus.Active)
			{
				this.Activate();
			}
		}
		
		public override void OnBecomeInvalid()
		{
			this.Deactivate();
			base.OnBecomeInvalid();
		}
		#endregion
		
		#region GameDesign
		/// <summary>
		/// Runs only while active. It reads the simulator's body state, control input and wheels 0
		/// (left) and 1 (right) once, then derives each sound parameter from them.
		/// </summary>
		public void UpdateComponent()
		{
			if((m_active == false))
			{
				return;
			}
			
			float delta = GameTime.DeltaTime;

			GDVehicleObject vehicle = this.Object as GDVehicleObject;
			GDVehiclePhysicsComponent vehiclePhysicsComponent = vehicle.VehiclePhysics;
			VehicleSimulator simulator = vehiclePhysicsComponent.VehicleSimulator;

			BodyState bodyState = simulator.getBodyState();
			VehicleControlInput controlInput = simulator.getControlInput();

			VehiclePhysicsWheel leftWheel = simulator.getSimulatedeWheel(0);
			VehiclePhysicsWheel rightWheel = simulator.getSimulatedeWheel(1);

			Boolean bDriving = (simulator.getDrivingState() == VehicleEnum.VehicleDrivingState.eVDS_DRIVING);

			float brake = controlInput.m_brake;
			float throttle = controlInput.m_throttle;

			Boolean travellingBackwards = bodyState.m_travellingBackwards;
			float slideTween = bodyState.m_currentSlideTween;
			float horizontalSpeed = bodyState.m_currentHorizontalSpeedTween;

			float torqueRatio = simulator.getTorqueRatio();
			
			// Braking is reported as 0 while travelling backwards, because in Reverse gear the
			// brake input is used as engine throttle further down.
			float engineBraking = (travellingBackwards == true) ? 0.0f : brake;
			m_engineBrakingParameter.Set(engineBraking);
			m_leftBrakingParameter.Set(engineBraking);
			m_rightBrakingParameter.Set(engineBraking);

			m_engineTractionParameter.Set(slideTween);
			m_leftTractionParameter.Set(slideTween);
			m_rightTractionParameter.Set(slideTween);

		    //If in reverse then force gear type to reverse
            if (simulator.Context.m_reverseEngaged && travellingBackwards)
		    {
                m_currentGearType = GDVehicleAudio.GearType.Reverse;

                // The reverse switch is re-sent only when it changes between the Reverse and
                // Forward ids.
                if (m_reverseSwitchIdCurrent != m_reverseSwitchId_Reverse)
                {
                    m_reverseSwitchIdCurrent = m_reverseSwitchId_Reverse;
                    m_self.AudioComponent.SetSwitch(m_reverseSwitchGroupId, m_reverseSwitchIdCurrent);
                }
		    }
            else
            {
                if (m_reverseSwitchIdCurrent != m_reverseSwitchId_Forward)
                {
                    m_reverseSwitchIdCurrent = m_reverseSwitchId_Forward;
                    m_self.AudioComponent.SetSwitch(m_reverseSwitchGroupId, m_reverseSwitchIdCurrent);
                }

                //Validate gear
		        switch (m_currentGearType)
		        {
		            // Gear hysteresis: Start moves to Cruise above Gears[0].m_maxSpeedTween
		            // (forward only), and Cruise drops back below Gears[1].m_minSpeedTween. Any
		            // other gear, such as Reverse once reversing stops, falls back to Start.
		            case GDVehicleAudio.GearType.Start:
		                if (travellingBackwards == false && horizontalSpeed > m_vehicleAudioAsset.Gears[0].m_maxSpeedTween)
		                {
		                    m_canWheelSpin = false;
		                    m_currentGearType = GDVehicleAudio.GearType.Cruise;
		                }
		                break;
		            case GDVehicleAudio.GearType.Cruise:
		                if (horizontalSpeed < m_vehicleAudioAsset.Gears[1].m_minSpeedTween)
		                {
		                    m_currentGearType = GDVehicleAudio.GearType.Start;
		                }
		                break;
		            default:
		                m_currentGearType = GDVehicleAudio.GearType.Start;
		                break;
		        }
		    }
			
			// Gears is indexed by the gear type's enum value, so it needs an entry for every gear
			// this method can reach.
			GDVehicleAudio.GearDescription gearDes = m_vehicleAudioAsset.Gears[(int)m_currentGearType];
			
			// Position of the speed within the gear's band, clamped to 0..1. Example: band 10..30
			// and speed 20 give 0.5. Speeds outside the band pin the RPM at minRPM or maxRPM.
			float gearRatio = Mathf.Clamp((horizontalSpeed - gearDes.m_minSpeedTween) / (gearDes.m_maxSpeedTween - gearDes.m_minSpeedTween), 0.0f, 1.0f);
			
			int minRPM = gearDes.m_minRPM;
			int maxRPM = gearDes.m_maxRPM;
			if(bDriving == false )
			{
				//add to max rpm if not driving
				maxRPM += gearDes.m_limiterRPM;
			}
			// Example: minRPM 1000, maxRPM 5000 and ratio 0.5 give 3000. When not driving with a
			// limiter of 500, maxRPM becomes 5500 and the RPM is 3250.
			float engineRPM = minRPM + (maxRPM - minRPM) * gearRatio;
			m_engineRPMParameter.Set(engineRPM );
			
			float engineThrottle = (m_currentGearType == GDVehicleAudio.GearType.Reverse) ? brake : throttle;
			float loadThrottle = (m_currentGearType == GDVehicleAudio.GearType.Reverse) ? m_vehicleAudioAsset.LoadReverseRatio : m_vehicleAudioAsset.LoadThrottleRatio;
			float loadTraction = m_vehicleAudioAsset.LoadTractionRatio;
			float loadSlideTween = m_vehicleAudioAsset.LoadSlideTweenRatio;
			
			// Weighted sum clamped to 0..1. Example: throttle 0.8, torque ratio 0.4 and slide 0.2,
			// each weighted 0.5, give 0.4 + 0.2 + 0.1 = 0.7.
			float engineLoad = (engineThrottle * loadThrottle) + (torqueRatio * loadTraction) + (slideTween * loadSlideTween);
			engineLoad = Mathf.Clamp(engineLoad, 0.0f, 1.0f);
			m_engineLoadParameter.Set(engineLoad);
			m_leftLoadParameter.Set(engineLoad);
			m_rightLoadParameter.Set(engineLoad);
			
			// Peel-out fires once per arming: it needs a near-stop in Start gear (speed and load
			// both at or below 0.1), then load reaching PeelOutLoadThreshold while still in Start.
			if(m_canWheelSpin == true)
			{
				if(m_currentGearType == GDVehicleAudio.GearType.Start)
				{
					if (m_canWheelSpin == true && engineLoad >= m_vehicleAudioAsset.PeelOutLoadThreshold)
					{
						m_leftPeelOutSoundEvent.Play();
						m_rightPeelOutSoundEvent.Play();
						m_canWheelSpin = false;
					}
				}
			}
			else
			{
				if (m_currentGearType == GDVehicleAudio.GearType.Start && horizontalSpeed <= 0.1f && engineLoad <= 0.1f)
				{
					m_canWheelSpin = true;
				}
			}
			
			//Det Behaviour
			float detThreshold = m_vehicleAudioAsset.DetThreshold;
			// Det plays once per stay at or above detThreshold. While load is below it, an unarmed
			// timer gets a random delay. While above, an armed timer counts down, plays on passing
			// zero and resets to 0, so it does not re-arm until load drops again.
			float detMinRepeat = m_vehicleAudioAsset.DetMinRepeat;
			float detMaxRepeat = m_vehicleAudioAsset.DetMaxRepeat;
			
			// Run is the reverse case. Load must stay at or above runValidationThreshold for a
			// random validation time to arm the run timer. The run sound then plays after that
			// timer's delay once load falls to runThreshold or below.
			float runMinValidation = m_vehicleAudioAsset.RunMinValidation;
			float runMaxValidation = m_vehicleAudioAsset.RunMaxValidation;
			float runMinRepeat = m_vehicleAudioAsset.RunMinRepeat;
			float runMaxRepeat = m_vehicleAudioAsset.RunMaxRepeat;
			float runThreshold = m_vehicleAudioAsset.RunThreshold;
			float runValidationThreshold = m_vehicleAudioAsset.RunValidationThreshold;
			
			if(engineLoad >= detThreshold)
			{
				if(m_detTimer > 0.0f)
				{
					m_detTimer -= delta;
					if(m_detTimer < 0.0f)
					{
						m_detSoundEvent.Play();
						m_detTimer = 0.0f;
					}
				}
			}
			else if(m_detTimer == 0.0f)
			{
				float min = detMinRepeat; 
				float max = detMaxRepeat;
				// If the random roll is exactly 0, the timer stays unarmed and is rolled again
				// next frame.
				m_detTimer = UnityEngine.Random.Range(min, max);
			}
			
			//Run Behaviour
			if(engineLoad <= runThreshold)
			{
				if(m_runTimer > 0.0f)
				{
					m_runTimer -= delta;
					if(m_runTimer < 0.0f)
					{
						m_runSoundEvent.Play();
						m_runTimer = 0.0f;
					}
				}
			}
			else if(engineLoad >= runValidationThreshold)
			{
				
				// The run timer is armed only once validation has elapsed and no countdown is
				// already running.
				if(m_runValidationTimer <= 0.0f)
				{
					if(m_runTimer == 0.0f)
					{
						float min = runMinRepeat; 
						float max = runMaxRepeat;
						m_runTimer = UnityEngine.Random.Range(min, max);
					}
				}
				else
				{
					m_runValidationTimer -= delta;
				}
			}
			else
			{
				// Load between the two run thresholds re-rolls the validation time each frame, so
				// validation restarts unless load stays high without a break.
				float min = runMinValidation; 
				float max = runMaxValidation;
				m_runValidationTimer = UnityEngine.Random.Range(min, max);
			}

			float forwardVelocity = bodyState.m_currentHorizontalSpeed;
			m_engineVelocityParameter.Set(forwardVelocity);
			m_leftVelocityParameter.Set(forwardVelocity);
			m_rightVelocityParameter.Set(forwardVelocity);
			
			Boolean isleftWheelGroundContact = leftWheel.m_onGround;
			Boolean isrightWheelGroundContact = rightWheel.m_onGround;
			
			// The engine's airborne value follows the driving state, while each wheel's follows
			// its own ground contact.
			m_engineAirboneParameter.Set(bDriving == true ? 0.0f : 1.0f);
			m_leftAirboneParameter.Set(isleftWheelGroundContact == true ? 0.0f : 1.0f);
			m_rightAirboneParameter.Set(isrightWheelGroundContact == true ? 0.0f : 1.0f);
			
			float leftSteeringAngle = leftWheel.m_steeringAngle;
			float rightSteeringAngle = rightWheel.m_steeringAngle;
			// Average of both wheels. For example, 10 and 20 degrees give 15.
			float combinedSteeringAngle = (leftSteeringAngle + rightSteeringAngle) / 2.0f;
			
			m_engineSteeringAngleParameter.Set(combinedSteeringAngle);
			m_leftSteeringAngleParameter.Set(leftSteeringAngle);
			m_rightSteeringAngleParameter.Set(rightSteeringAngle);
			
			GDSurfaceFX leftWheelSurfaceFX;
			SoundSwitchId leftWheelSurfaceFXSwitchId;
			
			// Surface switch, texture value and transition are updated only while that wheel is
			// grounded, and keep their last values while it is in the air.
			if(isleftWheelGroundContact == true)
			{
				leftWheelSurfaceFX = m_surfaceSubsystem.GetSurfaceFX(leftWheel.SurfaceMaterial);
				leftWheelSurfaceFXSwitchId = (leftWheelSurfaceFX != null) ? leftWheelSurfaceFX.AudioSoundSwitch : m_physicSurfaceNoneSoundSwitchId;

				// No surface FX for the material maps to the "none" switch, and the switch is sent
				// only when it differs from the cached one.
				if(m_leftWheelsCurrentSurfaceSwitchId != leftWheelSurfaceFXSwitchId)
				{
					m_leftWheelsAudioComponent.SetSwitch(m_physicSurfaceSoundSwitchGroupId, leftWheelSurfaceFXSwitchId);

					m_leftWheelsCurrentSurfaceSwitchId = leftWheelSurfaceFXSwitchId;
				}
				
				if(leftWheelSurfaceFX != null && leftWheel.SurfaceCollider != null)
				{
					float texValue = leftWheelSurfaceFX.GetAudioTextureValue(leftWheel.SurfaceCollider.gameObject, leftWheel.getGroundPos(), m_vehicleSurfaceTextureDefaultValue);
					m_leftTextureValueParameter.Set(texValue);
				}
				else
				{
					m_leftTextureValueParameter.Set(m_vehicleSurfaceTextureDefaultValue);
				}
				
				if(leftWheel.SurfaceCollider != m_leftWheelCurrentCollider)
				{
					m_leftSurfaceTransitionSoundEvent.Play();
					m_leftWheelCurrentCollider = leftWheel.SurfaceCollider;
				}
			}
			
			GDSurfaceFX rightWheelSurfaceFX;
			SoundSwitchId rightWheelSurfaceFXSwitchId;
			if(isrightWheelGroundContact == true)
			{
				rightWheelSurfaceFX = m_surfaceSubsystem.GetSurfaceFX(rightWheel.SurfaceMaterial);
				rightWheelSurfaceFXSwitchId = (rightWheelSurfaceFX != null) ? rightWheelSurfaceFX.AudioSoundSwitch : m_physicSurfaceNoneSoundSwitchId;

				if(m_rightWheelsCurrentSurfaceSwitchId != rightWheelSurfaceFXSwitchId)
				{
					m_rightWheelsAudioComponent.SetSwitch(m_physicSurfaceSoundSwitchGroupId, rightWheelSurfaceFXSwitchId);

					m_rightWheelsCurrentSurfaceSwitchId = rightWheelSurfaceFXSwitchId;
				}
				
				if(rightWheelSurfaceFX != null && rightWheel.SurfaceCollider != null)
				{
					float texValue = rightWheelSurfaceFX.GetAudioTextureValue(rightWheel.SurfaceCollider.gameObject, rightWheel.getGroundPos(), m_vehicleSurfaceTextureDefaultValue);
					m_rightTextureValueParameter.Set(texValue);
				}
				else
				{
					m_rightTextureValueParameter.Set(m_vehicleSurfaceTextureDefaultValue);
				}
				if(rightWheel.SurfaceCollider != m_rightWheelCurrentCollider)
				{
					m_rightSurfaceTransitionSoundEvent.Play();
					m_rightWheelCurrentCollider = rightWheel.SurfaceCollider;
				}
			}
			
			// Flight time builds only while both wheels are off the ground. On the first frame
			// either wheel touches, a landing sound plays if the flight lasted at least
			// MinimumAirTimeForGroundImpact, and the tracking is then reset.
			if(isleftWheelGroundContact == false && isrightWheelGroundContact == false)
			{
				m_isFlying = true;
				m_flyingDuration += delta;
			}
			else if(m_isFlying == true)
			{
				if(m_flyingDuration >= m_vehicleAudioAsset.MinimumAirTimeForGroundImpact)
				{
					float _velocityY = m_self.GetRigidBody().velocity.y;
					// Energy per unit mass from vertical velocity: a velocity of -4 gives 0.5 × 16
					// = 8.
					float _physicCollisionEnergy = 0.5f * _velocityY * _velocityY;
					
					m_engineCollisionVelocityParameter.Set(_physicCollisionEnergy);
					
					m_groundImpactSoundEvent.Play();
				}
				m_isFlying = false;
				m_flyingDuration = 0.0f;
			}
		}
		
		/// <summary>
		/// Collisions with no contact points are ignored. Otherwise the first contact's normal
		/// speed sets the impact energy, the collider's material sets the surface switch, and
		/// hitting another vehicle plays the vehicle impact sound instead of the surface one.
		/// </summary>
		public void OnCollisionEnterLocal(Collision collision, ref GDContext context)
		{
			if(collision.contacts.Length > 0)
			{
				// Only the part of the relative velocity along the contact normal counts, so
				// glancing hits give less energy than head-on ones.
				float _velocity = Vector3.Dot(collision.contacts[0].normal, collision.relativeVelocity);
				float _physicCollisionEnergy = 0.5f * _velocity * _velocity;
				
				GDSurfaceFX collisionSurfaceFX = null;
				if(collision.collider.sharedMaterial != null)
				{
					collisionSurfaceFX = m_surfaceSubsystem.GetSurfaceFX(collision.collider.sharedMaterial);
				}

				if(collisionSurfaceFX != null)
				{
					m_self.AudioComponent.SetSwitch(m_physicSurfaceSoundSwitchGroupId, collisionSurfaceFX.AudioSoundSwitch);
				}
				else
				{
					m_self.AudioComponent.SetSwitch(m_physicSurfaceSoundSwitchGroupId, m_physicSurfaceNoneSoundSwitchId);
				}

				m_engineCollisionVelocityParameter.Set(_physicCollisionEnergy);
				
				var other = collision.collider.GetGDObject();
				if (other != null && other.GetObjectType() == GDObjectType.Vehicle)
				{
					m_vehicleImpactSoundEvent.Play();
				}
				else
				{
					m_surfaceImpactSoundEvent.Play();
				}
			}
		}
		#endregion
		
		#region Funcs
		/// <summary>
		/// Starts the engine and both surface sounds and clears air-time tracking. The det and run
		/// timers keep their values.
		/// </summary>
		public void Activate()
		{
			m_vehicleSoundEvent.Play();
			m_leftSurfaceSoundEvent.Play();
			m_rightSurfaceSoundEvent.Play();
			
			m_isFlying = false;
			m_flyingDuration = 0.0f;
			m_active = true;
		}
		
		public void Deactivate()
		{
			m_vehicleSoundEvent.Stop(true);
			m_leftSurfaceSoundEvent.Stop(true);
			m_rightSurfaceSoundEvent.Stop(true);
			
			m_isFlying = false;
			m_flyingDuration = 0.0f;
			
			// Resetting each wheel's cached switch to "none" means the next grounded update sends
			// the real surface switch again.
			if(m_leftWheelsCurrentSurfaceSwitchId != m_physicSurfaceNoneSoundSwitchId)
			{
				m_leftWheelsCurrentSurfaceSwitchId = m_physicSurfaceNoneSoundSwitchId;
				m_leftWheelsAudioComponent.SetSwitch(m_physicSurfaceSoundSwitchGroupId, m_leftWheelsCurrentSurfaceSwitchId);
			}
			
			if(m_rightWheelsCurrentSurfaceSwitchId != m_physicSurfaceNoneSoundSwitchId)
			{
				m_rightWheelsCurrentSurfaceSwitchId = m_physicSurfaceNoneSoundSwitchId;
				m_rightWheelsAudioComponent.SetSwitch(m_physicSurfaceSoundSwitchGroupId, m_rightWheelsCurrentSurfaceSwitchId);
			}
			
			m_active = false;
		}
		
		public void OnObjectStatusChanged(GDObjectStatus previousStatus, GDObjectStatus newStatus, GDStatusChangeType statusChangeType, ref GDContext context)
		{
			// The m_active checks keep repeated status changes from activating or deactivating
			// twice.
			if(m_active == false && newStatus == GDObjectStatus.Active)
			{
				this.Activate();
			}
			else if(m_active == true && newStatus != GDObjectStatus.Active)
			{
				this.Deactivate();
			}
		}
		#endregion
	}
}
