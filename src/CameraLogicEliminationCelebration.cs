using Engine;
using GameDesign;
using Gameplay;
using UnityEngine;

/// <summary>
/// Camera mode that picks a celebrating or top-scoring vehicle and orbits it toward a preset angle,
/// moving that angle away from obstacles.
/// </summary>
public class CameraLogicEliminationCelebration : CameraLogic
{
	private class AnimatedCameraProperties
	{
		public float VerticalAngle;
		public float HorizontalAngle;
		public float Distance;
	}

	private EliminationCelebrationCameraProperties	m_properties;
	private float									m_animationTimer;
	private float									m_animationDuration;
	private GDVehicleObject							m_targetVehicle;

	private AnimatedCameraProperties				m_initialCameraProperties = new AnimatedCameraProperties();
	private AnimatedCameraProperties				m_targetCameraProperties = new AnimatedCameraProperties();
	
	private RaycastHit[]							m_raycastHits = new RaycastHit[1];
	
	private CameraLogicData							m_previousLogicData = new CameraLogicData();

	public CameraLogicEliminationCelebration()
	{
	}

	public override string GetEditorName()
	{
		return "Celebration";
	}

	public override void OnInitialise()
	{
		m_properties = GameAssetSystem.GetAsset<CameraProperties>().EliminationCelebration;
	}
	
	public override void OnActivate(CameraLogic previousLogic)
	{
		base.OnActivate(previousLogic);
	
		m_animationTimer = 0;
		m_animationDuration = m_properties.AnimationDuration;
		m_targetVehicle = null;
		// The previous logic's data is kept so the camera can hold its last pose while no target
		// exists.
		m_previousLogicData = previousLogic.Data;
		
		m_data.FieldOfView = m_properties.FieldOfView;
		m_data.NearClip = m_properties.NearClip;
		m_data.FarClip = m_properties.FarClip;
	}
	
	public override void Update()
	{
		base.Update();

		if( IsActive == true )
		{
			// Select the target vehicle as late as possible in-case something changed while we are waiting for the camera to timeout.
			bool needToSelectTarget = m_targetVehicle == null;
			if( needToSelectTarget == true )
			{
				bool targetVehicleFound = SelectCelebrationTarget();
				if( targetVehicleFound == true )
				{
					InitialiseCameraProperties();
				}
			}
			
			if( m_targetVehicle != null )
			{
				// Get the point about which to orbit.
				Vector3 focusPoint = m_targetVehicle.CachedPosition;

				// Camera position
				Vector3 cameraPosition = Vector3.zero;
				
				// Update the accumulated animation time.
				m_animationTimer += Time.deltaTime;

				// Evaluate the fraction of the way through the animation.
				float time = m_animationTimer / m_animationDuration;
				
				// Camera World Space Direction
				Vector3 cameraDirection = Vector3.zero;

				// Evaluate vertical angle.
				{
					float angle = 0.0f;
	
					float lerpFactor = m_properties.AnimatedVerticalRotationCurve.Evaluate(time);
					// Brings the destination within 180 degrees of the start so the lerp takes the
					// short way around.
					float destinationAngle = m_targetCameraProperties.VerticalAngle.CenterAround(m_initialCameraProperties.VerticalAngle, 360.0f);
					float animatedAngle = Mathf.Lerp(m_initialCameraProperties.VerticalAngle, destinationAngle, lerpFactor);

					angle = animatedAngle * Mathf.Deg2Rad;
	
					// Set the vertical component of our world direction.
					cameraDirection.y = Mathf.Sin(angle);
				}
				
				// Evaluate horizontal angle.
				{
					float angle = 0.0f;
	
					float lerpFactor = m_properties.AnimatedHorizontalRotationCurve.Evaluate(time);
					float destinationAngle = m_targetCameraProperties.HorizontalAngle.CenterAround(m_initialCameraProperties.HorizontalAngle, 360.0f);
					float animatedAngle = Mathf.Lerp(m_initialCameraProperties.HorizontalAngle, destinationAngle, lerpFactor);

					angle = animatedAngle * Mathf.Deg2Rad;
	
					// Set the horizontal components of our world direction.
					cameraDirection.x = Mathf.Sin(angle);
					// Sine for x and cosine for z put 0 degrees along +Z and 90 along +X. The
					// horizontal part is not scaled by the vertical angle's cosine, so the
					// direction is not unit length.
					cameraDirection.z = Mathf.Cos(angle);
				}
				
				// Evaluate the distance.
				float distance = 0.0f;
				{
					float lerpFactor = m_properties.AnimatedDistanceCurve.Evaluate(time);
					distance = m_initialCameraProperties.Distance + lerpFactor * (m_targetCameraProperties.Distance - m_initialCameraProperties.Distance);
				}
				
				cameraPosition = focusPoint + (distance * cameraDirection);
				
				Vector3 direction = cameraPosition - focusPoint;
				// Looks from the camera back toward the focus point.
				m_data.Transform.Rotation = Quaternion.LookRotation(-direction, Vector3.up);
				m_data.Transform.Position = cameraPosition;
				m_data.AudioTransform = m_data.Transform;
			}
			else
			{
				// No target...
				m_data.Transform = m_previousLogicData.Transform;
				m_data.AudioTransform = m_previousLogicData.AudioTransform;
			}
		}
	}
	
	private bool SelectCelebrationTarget()
	{
		EntrantSystem entrantSystem = EntrantSystem.Instance();
		LevelLoadingContext loadingContext = LevelLoadingContext.Instance();
	
		EGameMode gameMode = loadingContext.GameMode;
	    // In Elimination mode the first dancing, non-destroyed entrant is followed; in every other
	    // mode, the valid entrant with the most points, with the earliest index winning ties.
	    if( gameMode == EGameMode.Elimination )
	    {
	    	// Iterate through all the entrants and find someone that has been eliminated, but is not destroyed.
	    	// Once we find someone we'll follow em!
			int entrantCount = entrantSystem.GetEntrantCount();
			for( int entrantIndex = 0 ; entrantIndex < entrantCount ; ++entrantIndex )
			{
				GDEntrantObject entrant = entrantSystem.GetEntrant(entrantIndex);
				if( entrant != null && entrant.Vehicle != null && entrant.Vehicle.IsValid == true  )
				{
					EPlayerFlowState playerState = entrant.PlayerFlow.CurrentState;
					if( playerState == EPlayerFlowState.EliminationDance && !entrant.Vehicle.IsDestroyed )
					{
						m_targetVehicle = entrant.Vehicle;
						break;
					}
				}
			}
		}
		else
		{
			// Find someone with the most points.
	    	// Once we find someone we'll follow em!
			int currentHighestPoints = -1;
			LevelFlow levelFlow = LevelFlow.Instance();
			int entrantCount = entrantSystem.GetEntrantCount();
			for( int entrantIndex = 0 ; entrantIndex < entrantCount ; ++entrantIndex )
			{
				GDEntrantObject entrant = entrantSystem.GetEntrant(entrantIndex);
				if( entrant != null && entrant.Vehicle != null && entrant.Vehicle.IsValid == true )
				{
					int entrantPoints = levelFlow.GetEntrantPoints(entrant);
					
					if( entrantPoints > currentHighestPoints )
					{
						m_targetVehicle = entrant.Vehicle;
						currentHighestPoints = entrantPoints;
					}
				}
			}
		}
		
		
		
		return m_targetVehicle != null;
	}
	
	private void InitialiseCameraProperties()
	{
		Vector3 targetVehiclePosition = m_targetVehicle.CachedPosition;

		// Make sure we take the current camera rotation into consideration so we always animate in a forwards direction.
		
		// The following is generating a vector from the target vehicle to the current camera position.
		// we then: normalize it, find its length, find out its horizontal angle, and find out its vertical
		// angle.
		GenericTransform previousTransform = m_previousLogicData.Transform;
		Vector3 vehicleToCameraDirection = previousTransform.Position - targetVehiclePosition;
		m_initialCameraProperties.Distance = vehicleToCameraDirection.magnitude;
		
		Vector3 normalizedCameraDirection = vehicleToCameraDirection;
		float verticalComponent = normalizedCameraDirection.y;
		normalizedCameraDirection.y = 0;
		float horizontalComponent = normalizedCameraDirection.magnitude;
		// Elevation from the horizontal plane; for example, the offset (3, 4, 0) gives atan2(4,
		// 3), about 53 degrees.
		m_initialCameraProperties.VerticalAngle = Mathf.Atan2(verticalComponent, horizontalComponent) * Mathf.Rad2Deg;
		
		normalizedCameraDirection = vehicleToCameraDirection;
		
		horizontalComponent = normalizedCameraDirection.x;
		normalizedCameraDirection.x = 0;
		verticalComponent = normalizedCameraDirection.z;
	
		// Atan2(x, z) matches the sin(x)/cos(z) convention used in Update.
		m_initialCameraProperties.HorizontalAngle = Mathf.Atan2(horizontalComponent, verticalComponent) * Mathf.Rad2Deg;
		
		Vector3 congratulationMessageWorldPosition = m_targetVehicle.CachedForward;
		float initialCameraHorizontalRotation = VectorUtils.AngleOfVectorInZXPlane(congratulationMessageWorldPosition);
		
		// The requested orbit angle is relative to the vehicle's facing, so the preset tilt
		// follows the vehicle's heading.
		Vector2 requestedAngles = new Vector2((float)m_properties.HorizontalTiltAngle + initialCameraHorizontalRotation, m_properties.VerticalTiltAngle);

		int raycastAttempts = 0;
		Vector3 cameraDirection = Vector3.zero;
		Vector2 currentObstructionOffsetAngles = Vector2.zero;
		float cameraRadius = m_properties.ObstructionTestRadius;
		do
		{
			Vector2 direction = GetCameraDirection(requestedAngles, currentObstructionOffsetAngles);
			cameraDirection = new Vector3(Mathf.Sin(direction.x), Mathf.Sin(direction.y), Mathf.Cos(direction.x));
		
			// Sweeps a sphere outward from the vehicle along the candidate direction on layer mask
			// 1 only; a single hit buffer is enough because only a zero count matters.
			int raycastResult = Physics.SphereCastNonAlloc(targetVehiclePosition, cameraRadius, cameraDirection.normalized, m_raycastHits, m_properties.Distance, 1);
			if( raycastResult == 0 )
			{
				break;
			}
			
			// Represents even numbers
			int evenDirection = raycastAttempts % 2 == 0 ? (raycastAttempts % 4) - 1 : 0;

			// Represents odd numbers
			int oddDirection = raycastAttempts % 2 != 0 ? (raycastAttempts % 4) - 2 : 0;
			
			int distance = (raycastAttempts / 4) + 1;

			currentObstructionOffsetAngles.x = m_properties.ObstructionOffsetAngle * evenDirection * distance; // x = Rotation
		 	currentObstructionOffsetAngles.y =  m_properties.ObstructionOffsetAngle * oddDirection * distance; // y = Elevation
		
			raycastAttempts++;
		}
		while( raycastAttempts < 12 );

		m_targetCameraProperties.Distance = m_properties.Distance;
		m_targetCameraProperties.VerticalAngle = requestedAngles.y + currentObstructionOffsetAngles.y;
		m_targetCameraProperties.HorizontalAngle = requestedAngles.x + currentObstructionOffsetAngles.x;
	
		// Reset animation state.
		m_animationTimer = 0;
		// Time already spent active shortens the animation, but never below the minimum duration.
		m_animationDuration = GenericUtils.Clamp(m_properties.AnimationDuration - m_activeDuration, m_properties.AnimationMinimumDuration, m_properties.AnimationDuration);
	}
	
	private Vector2 GetCameraDirection(Vector2 requestedAngles, Vector2 currentObstructionOffsetAngles)
	{
		float heightAnlge = (requestedAngles.y + currentObstructionOffsetAngles.y) * Mathf.Deg2Rad;
		float horizontalAngle = (requestedAngles.x + currentObstructionOffsetAngles.x) * Mathf.Deg2Rad;

		return new Vector2(horizontalAngle, heightAnlge); 
	}
}
