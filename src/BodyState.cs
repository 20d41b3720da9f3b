/*
 * Holds a vehicle body's kinematic snapshot: transforms, centre-of-mass matrix, inertia,
 * velocities, speeds and normalised "tween" factors. updateFromRigidBody refreshes everything from
 * a Unity Rigidbody, and applyDeltaV then integrates velocity changes forward without touching the
 * Rigidbody. getDeltaVelocityForImpulse and getLinearVelocityOfPoint read the CoM matrix, inverse
 * world inertia tensor and velocities that those two methods keep current. m_maxSpeed and
 * m_lowSpeedThreshold are not assigned in this class and must be positive before either update
 * runs, since the tweens divide by them.
 */
using UnityEngine;
using Engine;

public class BodyState
{
	public Matrix4x4 m_currentTransform4x4;     // World orientation and translation
	/// <summary>
	/// Set to the inverse of the CoM matrix in updateFromRigidBody but to the inverse of the body
	/// transform in applyDeltaV.
	/// </summary>
	public Matrix4x4 m_currentInvTransform4x4;     

	public Matrix4x4 m_comMatrix;               // World orientation, but translation offset to include CoM Offset
	public Matrix4x4 m_invWorldInertiaTensor;
	public Matrix4x4 m_invBodyInertiaTensor;

	public Vector3 m_currentPosition;
	// linear and angular velocities
	public Vector3 m_currentVelocity;
	public Vector3 m_currentHorizontalVelocity;
	public Vector3 m_currentAngularVelocity;
	public Vector3 m_previousVelocity;
	public Vector3 m_previousAngularVelocity;
	public Vector3 m_cachedRigidBodyPosition;

	/// <summary>
	/// Finite difference of successive Rigidbody positions over Time.fixedDeltaTime, independent of
	/// the Rigidbody's reported velocity.
	/// </summary>
	public Vector3 m_derivedRigidBodyVelocity;
	public Vector3 m_derivedRigidBodyAcceleration;

	public float m_currentSpeed;
	/// <summary>
	/// Speed divided by m_maxSpeed, clamped to 0..1.
	/// </summary>
	public float m_currentSpeedTween;

	public float m_currentHorizontalSpeed;
	public float m_currentHorizontalSpeedTween;
	
	/// <summary>
	/// 0 when horizontal velocity lies along the forward axis (either direction), 1 when
	/// perpendicular to it.
	/// </summary>
	public float m_currentSlideTween;

	public float m_mass;
	public float m_invMass;

	/// <summary>
	/// 1 at standstill, falling to 0 as horizontal speed reaches m_lowSpeedThreshold.
	/// </summary>
	public float m_lowSpeedTween;
	public float m_maxSpeed;
	public float m_lowSpeedThreshold;

	public bool m_travellingBackwards;
	/// <summary>
	/// Set true by updateFromRigidBody on a reset; only reset() clears it.
	/// </summary>
	public bool m_wasResetLastUpdate;

	public Vector4 m_localCoMOffset;
	
	private GameDesign.GDMovingPlatform m_movingPlatform;
	
	public BodyState()
	{
		// A new instance gets zero vectors, identity-free zero matrices and zero mass until the
		// first updateFromRigidBody.
		reset();
	}
	
	public void CloneFrom( BodyState srcBodyState )
	{
		// Matrices and vectors are structs and copy by value; the moving platform reference is
		// shared with the source.
		m_currentTransform4x4 = srcBodyState.m_currentTransform4x4; 
		m_currentInvTransform4x4 = srcBodyState.m_currentInvTransform4x4;
	
		m_comMatrix = srcBodyState.m_comMatrix; 
		m_invWorldInertiaTensor = srcBodyState.m_invWorldInertiaTensor;
		m_invBodyInertiaTensor = srcBodyState.m_invBodyInertiaTensor;
	
		m_currentPosition = srcBodyState.m_currentPosition;
		// linear and angular velocities
		m_currentVelocity = srcBodyState.m_currentVelocity;
		m_currentHorizontalVelocity = srcBodyState.m_currentHorizontalVelocity;
		m_currentAngularVelocity = srcBodyState.m_currentAngularVelocity;
		m_previousVelocity = srcBodyState.m_previousVelocity;
		m_previousAngularVelocity = srcBodyState.m_previousAngularVelocity;
		m_cachedRigidBodyPosition = srcBodyState.m_cachedRigidBodyPosition;
        
		m_derivedRigidBodyVelocity = srcBodyState.m_derivedRigidBodyVelocity;
		m_derivedRigidBodyAcceleration = srcBodyState.m_derivedRigidBodyAcceleration;
        
		m_currentSpeed = srcBodyState.m_currentSpeed;
		m_currentSpeedTween = srcBodyState.m_currentSpeedTween;
        
		m_currentHorizontalSpeed = srcBodyState.m_currentHorizontalSpeed;
		m_currentHorizontalSpeedTween = srcBodyState.m_currentHorizontalSpeedTween;
		
		m_currentSlideTween = srcBodyState.m_currentSlideTween;
        
		m_mass = srcBodyState.m_mass;
		m_invMass = srcBodyState.m_invMass;
        
		m_lowSpeedTween = srcBodyState.m_lowSpeedTween;
		m_maxSpeed = srcBodyState.m_maxSpeed;
		m_lowSpeedThreshold = srcBodyState.m_lowSpeedThreshold;
        
		m_travellingBackwards = srcBodyState.m_travellingBackwards;
		m_wasResetLastUpdate = srcBodyState.m_wasResetLastUpdate;
        
		m_localCoMOffset = srcBodyState.m_localCoMOffset;
		
		m_movingPlatform = srcBodyState.m_movingPlatform;
    }
	
	public bool IsOnMovingPlatform()
	{
		return ( m_movingPlatform != null );
	}

	
	public void reset()
	{
		// Transforms, positions, derived velocity and acceleration, mass, thresholds and slide
		// tween keep their values.
		m_currentVelocity				=	Vector3.zero;
		m_previousVelocity				=	Vector3.zero;
		m_currentAngularVelocity		=	Vector3.zero;
		m_currentSpeed					=	0;
		m_currentHorizontalSpeed		=	0;
		m_currentHorizontalSpeedTween	=	0;
		m_currentSpeedTween				=	0;
		m_lowSpeedTween					=	0;
		m_movingPlatform				=	null;
		m_wasResetLastUpdate			=	false;
	}

	public void updateFromRigidBody( Rigidbody rigidbody, bool wasReset )
	{
		// Example: inertia tensor (2,4,8) gives the diagonal (0.5,0.25,0.125); a zero component
		// makes the inverse undefined.
		m_invBodyInertiaTensor = Matrix4x4.Scale( rigidbody.inertiaTensor ).inverse;

		Quaternion orientation = QuaternionHelper.Normalise( rigidbody.rotation );
		m_currentTransform4x4 = Matrix4x4.TRS( rigidbody.position, orientation, Vector3.one );
		
		m_localCoMOffset = rigidbody.centerOfMass;
		
		// Com Position = Position matrix plus world space LocalCom offset.
		m_comMatrix = m_currentTransform4x4;
		// MultiplyPoint applies rotation and translation, e.g. position (10,0,0), identity
		// rotation, centerOfMass (0,-0.5,0.2) gives (10,-0.5,0.2).
		Vector3 COM = m_comMatrix.MultiplyPoint( m_localCoMOffset );
		MatrixHelper.SetPosition( ref m_comMatrix, COM );
		
		m_previousVelocity = m_currentVelocity;
		m_currentVelocity = rigidbody.velocity;

		// After a reset the position difference would span the jump, so the derived velocity is
		// seeded from the Rigidbody and acceleration zeroed.
		if( wasReset )
		{
			m_wasResetLastUpdate = true;
			m_derivedRigidBodyVelocity = m_currentVelocity;
			m_derivedRigidBodyAcceleration = Vector3.zero;
		}
		else
		{
			Vector3 previousDerivedVelocity = m_derivedRigidBodyVelocity;
			// Example: moving 0.2 in a 0.02 s step gives 10 units/s; if the previous derived value
			// was 9, acceleration is 50.
			m_derivedRigidBodyVelocity = (rigidbody.position - m_cachedRigidBodyPosition) / Time.fixedDeltaTime;
			m_derivedRigidBodyAcceleration = (m_derivedRigidBodyVelocity - previousDerivedVelocity) / Time.fixedDeltaTime;
		}

		m_currentPosition = rigidbody.position;
		// Kept for the next call's position difference.
		m_cachedRigidBodyPosition = rigidbody.position;

		m_previousAngularVelocity = m_currentAngularVelocity;
		m_currentAngularVelocity = rigidbody.angularVelocity;
		m_currentSpeed = m_currentVelocity.magnitude;
		
		m_currentHorizontalVelocity = m_currentVelocity;
		// Index 1 is y, leaving only the ground-plane component.
		m_currentHorizontalVelocity[1] = 0;
		m_currentHorizontalSpeed = m_currentHorizontalVelocity.magnitude;
		
		m_currentInvTransform4x4 = m_comMatrix.inverse;

		m_mass = rigidbody.mass;
		// Zero mass gives infinity here and in every later impulse response.
		m_invMass = 1/m_mass;

		m_currentSpeedTween = Mathf.Clamp01(m_currentSpeed/m_maxSpeed);
		m_currentHorizontalSpeedTween = Mathf.Clamp01(m_currentHorizontalSpeed/m_maxSpeed);
		
		
		// Column 2 is the body's local z axis in world space; zero velocity counts as forward
		// here.
		m_travellingBackwards = ( Vector3.Dot(m_currentVelocity, m_currentTransform4x4.GetColumn(2)) < 0.0f );

		// Calculate slide.
		Vector3 normalisedVelocity = Vector3.zero;
		float angle = 0.0f;
		m_currentSlideTween = 0.0f;
		
		// Avoids normalising a near-zero vector.
		if( m_currentHorizontalSpeed > 0.001f )
		{
			normalisedVelocity = m_currentHorizontalVelocity.normalized;
			
			Vector3 normalisedTransformZ = m_currentTransform4x4.GetColumn(2);
			normalisedTransformZ[1] = 0;
			normalisedTransformZ = normalisedTransformZ.normalized;
			float cosineTheta = 0.0f;
			cosineTheta = Vector3.Dot( normalisedVelocity, normalisedTransformZ );
			// Abs makes straight reversing count as no slide. Example: velocity 45 degrees off
			// heading gives cosine 0.707, angle pi/4, tween 0.5.
			cosineTheta = Mathf.Abs( cosineTheta );
			// Clamp off potential numeric error
			cosineTheta = Mathf.Clamp( cosineTheta, -1.0f, 1.0f );
			angle = Mathf.Acos(cosineTheta);
			
			float halfPi = Mathf.PI/2.0f;
			m_currentSlideTween = Mathf.Clamp01( angle/halfPi );
		}
		
		// Both helpers depend on the position, speed, transform and body tensor set above, so they
		// must run last.
		UpdateLowSpeedTween();
		
		UpdateInvWorldInertiaTensor();
	}
	
	// Applies velocity changes and integrates the transform over one time step.
	public void applyDeltaV( Vector3 deltaLinearVel, Vector3 deltaAngVel, float timeStep )
	{
		Quaternion q;
		Vector3 translation = m_currentTransform4x4.GetColumn(3);
		
		m_currentVelocity += deltaLinearVel;
		m_currentAngularVelocity += deltaAngVel;
		m_currentHorizontalVelocity = m_currentVelocity;
		m_currentHorizontalVelocity[1] = 0;
		m_currentHorizontalSpeed = m_currentHorizontalVelocity.magnitude;
		
		// Uses the already updated velocity, so position follows the new velocity within the same
		// step.
		translation = translation + (m_currentVelocity * timeStep);
		q = MatrixHelper.QuaternionFromMatrix( ref m_currentTransform4x4 );
		Vector3 dA = m_currentAngularVelocity*timeStep;
		float dAngle = dA.magnitude;
		// Rotations under 0.001 radians per step are dropped and orientation stays unchanged.
		if( dAngle > 0.001f )
		{
			Vector3 dAxis = dA/dAngle;
			// AngleAxis takes degrees, hence the conversion from the radian magnitude.
			Quaternion deltaOrientationQuat = Quaternion.AngleAxis( dAngle * Mathf.Rad2Deg, dAxis ); 
			// Left-multiplying applies the increment about a world-space axis.
			q = deltaOrientationQuat * q;
		}
		
		// Normalize and build Orientation matrix.
		q = QuaternionHelper.Normalise( q );
		m_currentTransform4x4 = QuaternionHelper.ToMatrix4x4( translation, q );
		m_currentPosition = translation;
		m_currentInvTransform4x4 = m_currentTransform4x4.inverse;

		m_comMatrix = m_currentTransform4x4;
		// w must be 1 so the translation column contributes; updateFromRigidBody stores the offset
		// from a Vector3, leaving w at 0.
		m_localCoMOffset[3] = 1;
		Vector4 worldCOM = m_currentTransform4x4 * m_localCoMOffset;
		MatrixHelper.SetPosition( ref m_comMatrix, worldCOM );
		
		UpdateInvWorldInertiaTensor();

		m_currentSpeed = m_currentVelocity.magnitude;
        // accuracy problems caused by small amounts of under steer make vehicle travelling backwards if the vel change is slight but !<.0f. so velocity>.01f overruled
        if ( Vector3.Dot( m_currentVelocity, m_currentTransform4x4.GetColumn(2) ) > 0 )
		{
			m_currentSpeedTween = Mathf.Clamp01(m_currentSpeed/m_maxSpeed);
            
			m_currentHorizontalSpeedTween = Mathf.Clamp01(m_currentHorizontalSpeed/m_maxSpeed);
            m_travellingBackwards = false;
		}
        else
        {
            // Both branches compute identical tweens; only the backwards flag differs, and zero
            // forward velocity counts as backwards here.
            m_currentSpeedTween = Mathf.Clamp01(m_currentSpeed/m_maxSpeed);

            m_currentHorizontalSpeedTween = Mathf.Clamp01(m_currentHorizontalSpeed/m_maxSpeed);
            m_travellingBackwards = true;
        }
		
		UpdateLowSpeedTween();
	}
	
	/// <summary>
	/// Velocity at a point is v + w x r with r measured from the centre of mass. Example:
	/// w=(0,1,0), r=(1,0,0) adds (0,0,-1).
	/// </summary>
	public void getLinearVelocityOfPoint( out Vector3 velOut, Vector3 pointPos )
	{
		// calculate center of mass position in coordinates of interest.
		Vector3 comDist = m_comMatrix.GetColumn(3);
		comDist.x = pointPos.x - comDist.x;
		comDist.y = pointPos.y - comDist.y;
		comDist.z = pointPos.z - comDist.z;
		
		Vector3 deltaVel = Vector3.Cross( m_currentAngularVelocity, comDist );
		// q_velInPnt = (q_velCm + q_deltaVel)
		velOut = deltaVel + m_currentVelocity;
	}

	/// <summary>
	/// Linear change is J/m and angular change is invInertia(r x J), using the world tensor from
	/// the most recent update.
	/// </summary>
	public void getDeltaVelocityForImpulse( ref Vector3 deltaLinearVelOut, ref Vector3 deltaAngularVelOut, ref Vector3 impulseIn, ref Vector3 impulsePosIn )
	{
		// calculate center of mass position in coordinates of interest.
		Vector3 comDist = m_comMatrix.GetColumn(3);
		comDist.x = impulsePosIn.x - comDist.x;
		comDist.y = impulsePosIn.y - comDist.y;
		comDist.z = impulsePosIn.z - comDist.z;
		
		Vector3 tempA = Vector3.Cross( comDist, impulseIn );
		deltaAngularVelOut = m_invWorldInertiaTensor.MultiplyVector( tempA );
		deltaLinearVelOut  = impulseIn*m_invMass;
	}
	
	private void UpdateInvWorldInertiaTensor()
	{
		Matrix4x4 orientationMat = m_currentTransform4x4;
		// Removing translation leaves a pure rotation R, so R times the body tensor times R
		// transpose rotates the inverse inertia into world axes.
		orientationMat.SetColumn( 3, new Vector4( 0, 0, 0, 1 ) );
		
		Matrix4x4 transposedMat = orientationMat.transpose;
		m_invWorldInertiaTensor = orientationMat * m_invBodyInertiaTensor * transposedMat;
	}
	
	private void UpdateLowSpeedTween()
	{
		m_lowSpeedTween					=	0;
		// Subtracts platform speed as magnitudes, not vectors. Example: threshold 2, speed 3,
		// platform 2.5 gives 0.5 and a tween of 0.75; a negative result gives 1.
		float horizontalSpeedToUse = m_currentHorizontalSpeed;
		
		if( m_movingPlatform != null )
		{
			Vector3 platformVel = m_movingPlatform.GetVeclocityAtPoint( m_currentPosition );
			platformVel.y = 0;
			horizontalSpeedToUse -= platformVel.magnitude;
		}

		
		if( horizontalSpeedToUse < m_lowSpeedThreshold )
		{
			m_lowSpeedTween = 1.0f - Mathf.Clamp01( horizontalSpeedToUse / m_lowSpeedThreshold );
		}
	}
	
	public void SetRelativeToMovingPlatform( GameDesign.GDMovingPlatform movingPlatform )
	{
		// Kept until reset() or a call with null.
		m_movingPlatform = movingPlatform;
	}
}
