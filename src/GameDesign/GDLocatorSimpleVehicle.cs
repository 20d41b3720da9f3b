/*
 * Drives a rigidbody as a simple vehicle each physics step. A GDLocatorSimpleVehicle asset holds
 * the tuning values, and CreateInstance builds a GDLocatorSimpleVehicleInstance that reads them.
 * On the locally controlled side, FixedUpdate turns the body from steering input (left/right
 * steering, or point-to-turn relative to the game camera) and sets a forward velocity. It then
 * adds wall-repulsion forces, a downward-ray suspension force and any moving-platform velocity
 * that ray finds. On other machines it only banks the model from the body's spin and applies
 * suspension, and in both cases the body's pose can be pushed onto the context's parent.
 */
using UnityEngine;
using Gameplay;
using Engine;
using NetworkUtils;

namespace GameDesign
{
	public class GDLocatorSimpleVehicle : GDLocator
	{			
		/// <summary>
		/// Chooses how FixedUpdate turns the vehicle: PointToTurn rotates toward the left-stick
		/// direction seen from the game camera, and LeftRightSteering spins at a rate proportional
		/// to a single steering value.
		/// </summary>
		public enum EControlMethod : int
		{ 
			PointToTurn, 
			LeftRightSteering 
		};
		
		// - Exposed vars
		
		[SerializeField] private EControlMethod m_controlMethod;
		public EControlMethod ControlMethod
		{
			get { return m_controlMethod; }
		}
		
		[SerializeField] private float m_forwardSpeed = 10.0f;
		public float ForwardSpeed
		{
			get { return m_forwardSpeed; }
		}

		/// <summary>
		/// Optional scale on ForwardSpeed; when it is set but yields no valid value, the forward
		/// drive becomes zero.
		/// </summary>
		[SerializeField] private GDValue m_speedMultiplier;
		public GDValue SpeedMultiplier
		{
			get { return m_speedMultiplier; }
		}

		/// <summary>
		/// Caps upward vertical velocity only; falling speed is left as the physics produced it.
		/// </summary>
		[SerializeField] private float m_maxUpwardsSpeed = 10.0f;
		public float MaxUpwardsSpeed
		{
			get { return m_maxUpwardsSpeed; }
		}
		
		/// <summary>
		/// Only read by PointToTurn: when false the vehicle snaps straight to the target heading,
		/// and no banking is computed on that path.
		/// </summary>
		[SerializeField] private bool m_limitAngularSpeed = true;
		public bool LimitAngularSpeed
		{
			get { return m_limitAngularSpeed; }
		}

		/// <summary>
		/// Degrees per second. It scales the steering value in LeftRightSteering, caps the per-step
		/// turn in PointToTurn, and is the divisor that normalises banking targets.
		/// </summary>
		[SerializeField] private float m_maxAngularSpeed = 180.0f;
		public float MaxAngularSpeed
		{
			get { return m_maxAngularSpeed; }
		}

		[SerializeField] private string m_bankingNodeName = string.Empty;
		public string BankingNodeName
		{
			get { return m_bankingNodeName; }
		}

		/// <summary>
		/// Degrees of roll at full angular speed; zero or less switches banking off.
		/// </summary>
		[SerializeField] private float m_maxBankingAngle;
		public float MaxBankingAngle
		{
			get { return m_maxBankingAngle; }
		}
		
		/// <summary>
		/// Degrees per second that the roll may grow toward a larger target; BankOutSpeed applies
		/// when the roll shrinks or reverses.
		/// </summary>
		[SerializeField] private float m_bankInSpeed = 30.0f;
		public float BankInSpeed
		{
			get { return m_bankInSpeed; }
		}
		
		[SerializeField] private float m_bankOutSpeed = 60.0f;
		public float BankOutSpeed
		{
			get { return m_bankOutSpeed; }
		}
		
		/// <summary>
		/// When true, the body's pose is copied onto the context's parent object every step and
		/// when the owner is destroyed.
		/// </summary>
		[SerializeField] private bool m_moveParent = true;
		public bool MoveParent
		{
			get { return m_moveParent; }
		}
		
		/// <summary>
		/// Enables the eight horizontal rays in ApplySoftbodyForces that push the vehicle away from
		/// steep surfaces within SoftBodyMaxRadius.
		/// </summary>
		[SerializeField] private bool m_softBody;
		public bool SoftBody
		{
			get { return m_softBody; }
		}

		[SerializeField] private float m_softBodyMaxRadius = 5.0f;
		public float SoftBodyMaxRadius
		{
			get { return m_softBodyMaxRadius; }
		}
		
		[SerializeField] private float m_softBodyForce = 20.0f;
		public float SoftBodyForce
		{
			get { return m_softBodyForce; }
		}

		/// <summary>
		/// Maps hit distance divided by SoftBodyMaxRadius to a force scale; the default falls
		/// linearly from 1 at contact to 0 at the radius.
		/// </summary>
		[SerializeField] private AnimationCurve m_softBodyForceOverDistance = AnimationCurve.Linear( 0.0f , 1.0f , 1.0f , 0.0f );
		public AnimationCurve SoftBodyForceOverDistance
		{
			get { return m_softBodyForceOverDistance; }
		}

		/// <summary>
		/// Upward force in newtons at zero ground distance, falling linearly to nothing at
		/// AntiSnagSuspensionLength.
		/// </summary>
		[SerializeField] private float m_antiSnagSuspensionForce = 10.0f;
		public float AntiSnagSuspensionForce
		{
			get {return m_antiSnagSuspensionForce; }
		}

		[SerializeField] private float m_antiSnagSuspensionLength = 6.0f;
		public float AntiSnagSuspensionLength
		{
			get { return m_antiSnagSuspensionLength; }
		}
		
		public override GDLocatorInstance CreateInstance()
		{
			return new GDLocatorSimpleVehicleInstance( this );
		}
	}

	/// <summary>
	/// Initialise must run before Reset or FixedUpdate, since it fetches the rigidbody, the hit
	/// buffer and the bank node they use.
	/// </summary>
	public class GDLocatorSimpleVehicleInstance : GDLocatorInstance
	{
		private GDLocatorSimpleVehicle 	m_locatorAsset;

		private Rigidbody 				m_rigidBody;
		private ModelNode				m_bankableNode;
		/// <summary>
		/// Shared four-slot buffer for both raycasts, so a ray reports at most four hits.
		/// </summary>
		private RaycastHit[]			m_raycastHit;
		/// <summary>
		/// Current yaw in degrees, kept by PointToTurn as the heading and written into the
		/// rigidbody rotation.
		/// </summary>
		private float					m_angle;
		/// <summary>
		/// Velocity to blend toward at the start of life, taken from the parent on Reset with its
		/// vertical part removed.
		/// </summary>
		private Vector3					m_residualVelocity;
		/// <summary>
		/// Set by the suspension ray when it lands on a GDMovingPlatform, and cleared once that
		/// platform velocity has been added.
		/// </summary>
		private bool					m_isOnMovingPlatform;
		private Vector3 				m_movingPlatformVelocity;
		private float					m_residualVelocityCountdownTimer;
		/// <summary>
		/// Seconds left during which FixedUpdate skips its own drive, so a velocity from
		/// ApplyExclusionVelocity can act.
		/// </summary>
		private float					m_exclusionBoxMotionTimer;
		/// <summary>
		/// Current roll in degrees, moved toward a target each step by UpdateBankingValue.
		/// </summary>
		private float					m_bankingAngle;

		public GDLocatorSimpleVehicleInstance( GDLocatorSimpleVehicle locatorAsset )
		{
			m_locatorAsset = locatorAsset;
		}
		
		/// <summary>
		/// Eight yaw offsets 45 degrees apart, relative to the body's facing, giving a full ring of
		/// soft-body rays.
		/// </summary>
		private static readonly float[] s_softBodyRaycastAngles = { -180.0f , -135.0f , -90.0f , -45.0f , 0.0f , 45.0f , 90.0f , 135.0f };

		public override void Initialise( GDObject self )
		{
			base.Initialise( self );
			
			m_raycastHit = new RaycastHit[4];
			
			m_rigidBody = m_self.GetRigidBody();
			Vector3 initForward = m_rigidBody.transform.forward;
			m_angle = VectorUtils.AngleOfVectorInZXPlane( initForward );

			// May be null when no node matches BankingNodeName; every write to its rotation checks
			// for null first.
			m_bankableNode = m_self.GetModelNode( m_locatorAsset.BankingNodeName );
		}
		
		public override void Reset()
		{
			Vector3 initForward = m_rigidBody.transform.forward;
			// Flattening the forward vector keeps the restored rotation upright, with pitch and
			// roll removed.
			initForward.y = 0.0f;
			m_angle = VectorUtils.AngleOfVectorInZXPlane( initForward );
			
			m_rigidBody.position = m_self.CachedPosition;
			m_rigidBody.rotation = Quaternion.LookRotation( initForward );
			
			m_exclusionBoxMotionTimer = 0.0f;
			m_bankingAngle = 0.0f;
			
			// With a parent, the vehicle starts by matching the parent's horizontal velocity and
			// eases into its own drive over about one second; without one, the blend target is
			// zero.
			var parent = m_self.Context.Parent;
			m_residualVelocity = Vector3.zero;
			if(parent != null)
			{
				m_residualVelocity = parent.GetVelocity();
				m_residualVelocity.y = 0.0f;
				m_residualVelocityCountdownTimer = 1.0f;
			}
			
			// Set whether or not there is a parent. Without a parent, m_residualVelocity is zero
			// and is still blended in.
			m_residualVelocityCountdownTimer = 1.0f;
		}
		
		public override bool FixedUpdate()
		{
			// Inactive objects are not moved; the method returns false in every case.
			if ( m_self.Status == GDObjectStatus.Active )
			{
				// Only the controlling machine computes steering and velocity; other machines take
				// the else branch below.
				if ( m_self.IsLocallyControlled )
				{
					// Apply angle

					GDEntrantObject playerObject = m_self.Context.Owner;
					if ( playerObject != null )
					{
						VehicleInputTransformer vehicleInput = playerObject.getVehicleInput();
						if (vehicleInput != null)
						{
							float angleChange = 0;
							if (m_locatorAsset.ControlMethod == GDLocatorSimpleVehicle.EControlMethod.LeftRightSteering)
							{
								// An AI that is actively driving overrides the player's steering,
								// and its value is used with the sign flipped.
								float steering = vehicleInput.m_standardSteering;
								GDVehicleObject vehicleObject = m_self.Context.OwnerVehicle;
								if (vehicleObject != null)
								{
									GDVehicleAIComponent vehicleAI = vehicleObject.VehicleAI;
									if (vehicleAI.IsBeingActivelyControlled)
									{
										VehicleAILogic steeringLogic = vehicleObject.VehicleAI.AILogic;
										if (steeringLogic != null)
										{
											steering = -steeringLogic.Steering;
										}
									}
								}
								
								// Example: steering 0.5 with MaxAngularSpeed 180 gives 90 degrees
								// per second, which is 1.8 degrees per 0.02 s step.
								float angularSpeed = steering * m_locatorAsset.MaxAngularSpeed;
								angleChange = angularSpeed * Time.fixedDeltaTime;
								if (m_locatorAsset.MaxBankingAngle > 0.0f && m_bankableNode != null)
								{
									// This equals the steering value, so full steering makes
									// MaxBankingAngle the target roll.
									float bankNormal = angularSpeed / m_locatorAsset.MaxAngularSpeed;
									float targetBanking = bankNormal * m_locatorAsset.MaxBankingAngle;
									UpdateBankingValue(targetBanking);
									// Roll is applied about the node's local Z on top of its
									// initial rotation, so it never accumulates across steps.
									m_bankableNode.Transform.localRotation = Quaternion.Euler( 0.0f , 0.0f , -m_bankingAngle ) * m_bankableNode.InitialLocalTransform.Rotation;
								}

								// Here the turning is left to the physics engine: the yaw rate is
								// converted to radians per second and set as angular velocity.
								m_rigidBody.angularVelocity = angularSpeed * Mathf.Deg2Rad * Vector3.up;									
							}
							else
							{
								GameplayGamePad gamePad = playerObject.Persona.InputCollector.GameplayGamePad;
								
								// Stick X and Y become a flat vector in input space, with Y
								// mapping to forward.
								Vector3 steering = new Vector3( gamePad.GetAxisValue( CommonGamePad.CommonAxes.AXIS_LEFT_STICK_X ) , 0.0f , gamePad.GetAxisValue( CommonGamePad.CommonAxes.AXIS_LEFT_STICK_Y ) );	
								GDVehicleObject vehicleObject = m_self.Context.OwnerVehicle;
								if (vehicleObject != null)
								{
									GDVehicleAIComponent vehicleAI = vehicleObject.VehicleAI;
									if (vehicleAI.IsBeingActivelyControlled)
									{
										VehicleAILogic steeringLogic = vehicleObject.VehicleAI.AILogic;
										if (steeringLogic != null)
										{
											// An actively driving AI replaces the stick with its
											// twin-stick vector.
											steering = steeringLogic.TwinStickSteeringVector;
										}
									}
								}
	
								GenericTransform cameraTransform = CameraManager.Instance().GetCamera( CameraID.GameCamera0 ).GetTransform();
	
								Vector3 cameraForward , cameraRight;
								// The camera's forward and right axes are projected onto the
								// ground so the stick direction is camera-relative.
								MatrixUtils.ProjectTransformOnGroundUsingUp( ref cameraTransform , out cameraForward , out cameraRight );
			
								Vector3 inputVector = cameraForward * steering.z + cameraRight * steering.x;
								float targetAngle = VectorUtils.AngleOfVectorInZXPlane( inputVector );
							
								// The wanted turn is re-centred around 0 over a 360-degree span
								// before it is clamped.
								angleChange = FloatExtensions.CenterAround( targetAngle - m_angle , 0.0f , 360.0f );
								if(m_locatorAsset.LimitAngularSpeed)
								{
									// Example: 180 degrees per second at a 0.02 s step allows 3.6
									// degrees, so a wanted 20-degree turn is cut to 3.6 and the
									// rest follows on later steps.
									float maxTurn = m_locatorAsset.MaxAngularSpeed * Time.fixedDeltaTime;
									
									if(Mathf.Abs(angleChange) > maxTurn)
									{
										angleChange = angleChange > 0 ? maxTurn : -maxTurn;
									}
									
									if (m_locatorAsset.MaxBankingAngle > 0.0f && m_bankableNode != null)
									{
										// The clamped turn is turned back into a rate, so banking
										// scales with how hard the vehicle is actually turning.
										float angularSpeed = angleChange / Time.fixedDeltaTime;
										float bankNormal = angularSpeed / m_locatorAsset.MaxAngularSpeed;
										float targetBanking = bankNormal * m_locatorAsset.MaxBankingAngle;
										UpdateBankingValue(targetBanking);
										m_bankableNode.Transform.localRotation = Quaternion.Euler( 0.0f , 0.0f , -m_bankingAngle ) * m_bankableNode.InitialLocalTransform.Rotation;
									}
								}
								
								// Zeroing spin and setting the rotation directly keeps the heading
								// exactly at m_angle, with no drift under physics.
								m_rigidBody.angularVelocity = Vector3.zero;
								m_angle = FloatExtensions.CenterAround(m_angle + angleChange, 0, 360);
								m_rigidBody.rotation = Quaternion.Euler( 0.0f , m_angle , 0.0f );
							}
							
						}
					}
				
					// Apply movement
					
					if ( m_exclusionBoxMotionTimer > 0.0f )
					{
						// While the exclusion timer runs, the drive, soft-body and suspension
						// forces are all skipped, leaving the velocity set by
						// ApplyExclusionVelocity to carry the body.
						m_exclusionBoxMotionTimer -= Time.fixedDeltaTime;
					}
					else
					{
						// Vertical velocity is saved first because the drive vector below replaces
						// the whole velocity.
						float currentVertical = m_rigidBody.velocity.y;
						
						Vector3 movement = m_locatorAsset.ForwardSpeed * ( m_rigidBody.rotation * Vector3.forward );
						if(m_locatorAsset.SpeedMultiplier != null)
						{
							// The multiplier is skipped when the owner vehicle's AI is in control,
							// so such vehicles drive at plain ForwardSpeed.
							if(m_self.Context.OwnerVehicle == null || !m_self.Context.OwnerVehicle.Entrant.Vehicle.VehicleAI.IsAIControlled)
							{
								GDContext context = m_self.Context;
								bool valid;
								float multiplier = m_locatorAsset.SpeedMultiplier.GetValueFloat(ref context, out valid);
								if(valid)
								{
									movement *= multiplier;
								}
								else
								{
									movement = Vector3.zero;
								}
							}
						
						}
						
						if(m_residualVelocityCountdownTimer > 0)
						{
							// Lerp clamps its factor to 0..1: at timer 1 the result is all
							// residual velocity, at 0.5 it is an even mix, and once the timer
							// passes zero the drive is used alone.
							movement = Vector3.Lerp(movement, m_residualVelocity, m_residualVelocityCountdownTimer);
							
							m_residualVelocityCountdownTimer -= Time.fixedDeltaTime;
						}
						
						// Example: with MaxUpwardsSpeed 10, an upward 15 becomes 10, while a fall
						// at -5 is kept.
						movement.y = Mathf.Min( currentVertical , m_locatorAsset.MaxUpwardsSpeed );
						m_rigidBody.velocity = movement;
						
	
						ApplySoftbodyForces();
						ApplyAntiSnagSuspensionForceAndDetectMovingPlatforms();
					}
		
					if ( m_isOnMovingPlatform )
					{
						// Platform velocity is added after the drive so the vehicle rides along;
						// the flag is cleared, so the next suspension ray must find the platform
						// again.
						m_rigidBody.velocity += m_movingPlatformVelocity;
						m_isOnMovingPlatform = false;
					}
				
					// Move the parent
					if ( m_locatorAsset.MoveParent )
					{
						// The parent is placed at the body's position and rotation with unit
						// scale.
						if ( m_self.Context.Parent != null )
						{
							GDContext context = m_self.Context;
							GenericTransform transform = new GenericTransform( m_rigidBody.position , m_rigidBody.rotation , Vector3.one );
							( m_self.Context.Parent ).SetTransform( transform , ref context );
						}
					}
				}
				else
				{
					// Move the parent
					if ( m_locatorAsset.MoveParent )
					{
						if ( m_self.Context.Parent != null )
						{
							GDContext context = m_self.Context;
							GenericTransform transform = new GenericTransform( m_rigidBody.position , m_rigidBody.rotation , Vector3.one );
							( m_self.Context.Parent ).SetTransform( transform , ref context );
						}
					}
					
					// Remote copies derive banking from the body's spin around the vertical axis;
					// the roll value is updated even when there is no node to show it.
					if (m_locatorAsset.MaxBankingAngle > 0.0f)
					{
						float angularVelocity = m_rigidBody.angularVelocity.y;
						float bankNormal = angularVelocity / m_locatorAsset.MaxAngularSpeed;
						float targetBanking = bankNormal * m_locatorAsset.MaxBankingAngle;
						UpdateBankingValue(targetBanking);
						if (m_bankableNode != null)
						{
							m_bankableNode.Transform.localRotation = Quaternion.Euler( 0.0f , 0.0f , -m_bankingAngle ) * m_bankableNode.InitialLocalTransform.Rotation;
						}
					}					
					
					// Suspension and platform detection still run here, but platform velocity is
					// only added on the locally controlled path.
					ApplyAntiSnagSuspensionForceAndDetectMovingPlatforms();
				}
			} // if ( m_self.Status == GDObjectStatus.Active)
			
			return false;
		}
		
		private void ApplySoftbodyForces()
		{
			if (m_locatorAsset.SoftBody)
			{
				int raycastAxisCount = s_softBodyRaycastAngles.Length;
				for ( int raycastAxis = 0 ; raycastAxis < raycastAxisCount ; ++raycastAxis )
				{
					Quaternion sampleRotation = Quaternion.Euler( 0.0f , s_softBodyRaycastAngles[raycastAxis] , 0.0f );
					// The offset is applied on top of the body's rotation, so the ring of rays
					// turns with the vehicle.
					Vector3 sampleDirection = sampleRotation * m_rigidBody.rotation * Vector3.forward;
	
					int raycastHitCount = Physics.RaycastNonAlloc( m_rigidBody.transform.position , sampleDirection , m_raycastHit , m_locatorAsset.SoftBodyMaxRadius , 0x00800001 );
					if ( raycastHitCount > 0 )
					{
						// Only the hit picked by GetClosestIndex is used; a negative index means
						// none was chosen.
						int closestIndex = m_raycastHit.GetClosestIndex( raycastHitCount );
						if ( closestIndex >= 0 )
						{
							// Surfaces whose normal has a Y of 0.7 or more add no push; only
							// steeper ones do.
							if ( m_raycastHit[closestIndex].normal.y < 0.7f )
							{										
								float distance = m_raycastHit[closestIndex].distance;
								
								// Example: with radius 5, force 20 and the default curve, a hit at
								// distance 1 gives 1/5 = 0.2, a curve value of 0.8 and a force of
								// 16.
								float forceMag = m_locatorAsset.SoftBodyForce * m_locatorAsset.SoftBodyForceOverDistance.Evaluate( distance / m_locatorAsset.SoftBodyMaxRadius );
								sampleDirection.y = 0.0f; // Ignore height
								
								// The force points opposite the ray, away from the surface, and as
								// ForceMode.Acceleration it ignores the body's mass.
								m_rigidBody.AddForce( -forceMag * sampleDirection , ForceMode.Acceleration );
							}
						}
					}												
				} // for ( int raycastAxis = 0 ; raycastAxis < raycastAxisCount ; ++raycastAxis )
			}
		}
		
		private void ApplyAntiSnagSuspensionForceAndDetectMovingPlatforms()
		{
			// A single downward ray of length AntiSnagSuspensionLength, with a layer mask of 1.
			int raycastHitCount = Physics.RaycastNonAlloc( m_rigidBody.transform.position , Vector3.down , m_raycastHit , m_locatorAsset.AntiSnagSuspensionLength , 1 );
			if ( raycastHitCount > 0 )
			{
				int closestIndex = m_raycastHit.GetClosestIndex( raycastHitCount );
				if ( closestIndex >= 0 )
				{
					// Example: length 6 and a hit 1.5 below give alpha 0.75, so 0.75 × 10 = 7.5 N
					// upward; a hit at the full length gives none.
					float alpha = 1.0f - (m_raycastHit[closestIndex].distance / m_locatorAsset.AntiSnagSuspensionLength);
					m_rigidBody.AddForce( alpha * m_locatorAsset.AntiSnagSuspensionForce * Vector3.up, ForceMode.Force ); // In newtons

					// Whatever the ray lands on is checked for a moving platform, whose velocity
					// at the vehicle's position is stored for FixedUpdate to add.
					GDMovingPlatform movingPlatform = m_raycastHit[closestIndex].collider.GetGDObject() as GDMovingPlatform;
					if ( movingPlatform != null )
					{
						m_movingPlatformVelocity = movingPlatform.GetVeclocityAtPoint( m_rigidBody.position );
						m_isOnMovingPlatform = true;
					}
				}
			}			
		}

		public override GenericTransform GetTransform( ref GDContext context , out bool isTransformValid )
		{
			// This locator reports neither a transform nor a velocity; callers get invalid flags
			// and default values.
			isTransformValid = false;
			return new GenericTransform();
		}
    
		public override Vector3	GetVelocity( ref GDContext context , out bool isVelocityValid )
		{
			isVelocityValid = false;
			return Vector3.zero;
		}
		
		public override void OnNetworkSerialize( Writer writer )
		{

		}
		
		public override void OnNetworkDeserialize( Reader reader )
		{

		}

		public override void ApplyExclusionVelocity(Vector3 velocity)
		{
			// Sets the velocity directly and makes FixedUpdate leave its drive alone for one
			// second of physics steps.
			m_rigidBody.velocity = velocity;
			m_exclusionBoxMotionTimer = 1.0f;
		}

		public override void OnOwnerDestroyed()
		{
			// When the owner is destroyed, the parent takes over the body's last pose and linear
			// velocity, with its spin cleared.
			if ( m_locatorAsset.MoveParent )
			{
				if ( m_self.Context.Parent != null )
				{
					GDContext context = m_self.Context;
					GDObject parent = m_self.Context.Parent;

					GenericTransform transform = new GenericTransform(m_rigidBody.position, m_rigidBody.rotation, Vector3.one);
					parent.SetTransform(transform, ref context);
					
					Rigidbody rigidbody = parent.GetRigidBody();
					rigidbody.velocity = m_rigidBody.velocity;
					rigidbody.angularVelocity = Vector3.zero;
				}
			}
		}
		
		/// <summary>
		/// Moves m_bankingAngle toward the target by at most speed × fixedDeltaTime per call.
		/// Example: BankInSpeed 30 at a 0.02 s step gives 0.6 degrees per step, so rolling from 0
		/// to 20 takes 34 steps.
		/// </summary>
		private void UpdateBankingValue(float targetBanking)
		{
			// If we are changing banking direction, then rotate out vehicle quickly
			if (targetBanking * m_bankingAngle < 0.0f)
			{
				// A negative product means the current and target rolls have opposite signs; a
				// current roll of zero gives zero and falls through to the bank-in case.
				float maxRotateAmount = m_locatorAsset.BankOutSpeed * Time.fixedDeltaTime;
				float bankingStep = Mathf.Clamp(targetBanking - m_bankingAngle, -maxRotateAmount, maxRotateAmount);
				m_bankingAngle += bankingStep;
			}
			// If the target banking is greater, so add it in gradually
			else if (Mathf.Abs(targetBanking) > Mathf.Abs(m_bankingAngle))
			{
				float maxRotateAmount = m_locatorAsset.BankInSpeed * Time.fixedDeltaTime;
				float bankingStep = Mathf.Clamp(targetBanking - m_bankingAngle, -maxRotateAmount, maxRotateAmount);
				m_bankingAngle += bankingStep;
			}
			// If it is not greater, then rotate the vehicle out
			else
			{
				// Targets equal to or smaller in size than the current roll, including zero, ease
				// back at BankOutSpeed.
				float maxRotateAmount = m_locatorAsset.BankOutSpeed * Time.fixedDeltaTime;
				float bankingStep = Mathf.Clamp(targetBanking - m_bankingAngle, -maxRotateAmount, maxRotateAmount);
				m_bankingAngle += bankingStep;
			}
		}
	}
}
