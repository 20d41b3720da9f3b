/*
 * Packs vehicle motion into timestamped keyframes for network replication. VehicleNetworkKeyFrame
 * quantises one frame to and from a stream. The timestamp goes as a float, position and velocity
 * as 16-bit values scaled against fixed per-axis ranges, and orientation as three 8-bit Euler
 * angles; angular velocity and derivedAcceleration are not written. VehicleReplicationData holds a
 * pair of frames, the first stamped with the current game time and the second timeToAdvance
 * seconds later. The pair is filled from a transform, a rigidbody or a simulator prediction, read
 * back in the order it was written, and sampled between its frames with GetKeyFrameForTime.
 */
using UnityEngine;
using Engine;

namespace GameDesign
{
    /// <summary>
    /// Information packet to send between the machines when the rigidbody is put to sleep by their local physics presims
    /// </summary>
    public struct VehicleNetworkKeyFrame
    {
        /// <summary>
        /// Game time in seconds at which the frame applies; a negative value marks an unset frame,
        /// and Reset uses -1.
        /// </summary>
        public float timeStamp;
        public Vector3 position;
        public Vector3 velocity;
        public Quaternion orientation;
        public Vector3 angularVelocity;

        /// <summary>
        /// Filled only by LerpKeyFrame, as the velocity change per second between two frames; it is
        /// never serialised.
        /// </summary>
        public Vector3 derivedAcceleration;

        /// <summary>
        /// Half-width of the encoded span per axis. x and z are quantised within ±8000 and y within
        /// ±1000, giving steps of about 0.24 and 0.03 units; values outside these clamp to the
        /// edge.
        /// </summary>
        private static readonly Vector3 m_positionRange = new Vector3( 8000.0f, 1000.0f, 8000.0f );
        /// <summary>
        /// Same scheme for velocity: ±1000 on x and z, ±100 on y, so a vertical speed of 150
        /// arrives as 100.
        /// </summary>
        private static readonly Vector3 m_velocityRange = new Vector3( 1000.0f, 100.0f, 1000.0f );

        public void Reset()
        {
            // Only the timestamp is cleared; the other fields keep their values, but IsValid
            // reports false.
            timeStamp = -1.0f;
        }

        public bool IsValid()
        {
            return timeStamp >= 0.0f;
        }

        public float Age()
        {
            // Seconds since the frame's stamp; for a reset frame this is game time plus one.
            return (float)Engine.GameTime.Time - timeStamp;
        }

        //---------------------------- SERIALISATION ------------------------------------------

        // read/write quantised floats
        private void WriteRangedFloat16( NetworkUtils.Writer writer, float val, float range )
        {
            // Maps val into -1..1 by dividing by the range, then scales it to a short; the cast
            // truncates toward zero. Example: position.x 4000 with range 8000 gives 0.5, then
            // 16383, which reads back as about 3999.76.
            float clamped = Mathf.Clamp(val * (1.0f / range), -1.0f, 1.0f);
            short val16 = (short)(clamped * (float)short.MaxValue);
            writer.Write(val16);
        }

        //------------

        private float ReadRangedFloat16(NetworkUtils.Reader reader, float range)
        {
            short val16 = reader.ReadInt16();
            // Inverse of WriteRangedFloat16; the caller must pass the same range that was used
            // when writing.
            float val = (float)val16 * (1.0f / (float)short.MaxValue);
            return val * range;
        }

        //------------

        private void WriteRangedFloat8(NetworkUtils.Writer writer, float val, float range)
        {
            WriteRangedFloat8(writer, val, -range, range);
        }

        //------------

        private void WriteRangedFloat8(NetworkUtils.Writer writer, float val, float rangeMin, float rangeMax)
        {
            float totalRange = rangeMax - rangeMin;

            // Normalises val into 0..1 across rangeMin..rangeMax and stores it as 0..255,
            // truncated. Example: 90 degrees in 0..360 gives 0.25, then byte 63, which reads back
            // as about 88.94, so angles step by about 1.41 degrees.
            float clamped = Mathf.Clamp01((val - rangeMin) * (1.0f / totalRange));
            byte val8 = (byte)(clamped * (float)byte.MaxValue);
            writer.Write(val8);
        }

        //------------

        private float ReadRangedFloat8(NetworkUtils.Reader reader, float range)
        {
            return ReadRangedFloat8(reader, -range, range);
        }

        //------------

        private float ReadRangedFloat8(NetworkUtils.Reader reader, float rangeMin, float rangeMax)
        {
            float totalRange = rangeMax - rangeMin;
            byte val8 = reader.ReadByte();
            float val = (float)val8 * (1.0f / (float)byte.MaxValue);
            // Byte 0 returns rangeMin and byte 255 returns rangeMax.
            return rangeMin + val * totalRange;
        }

        //------------

        private void WriteRangedVector(NetworkUtils.Writer writer, Vector3 vec, Vector3 ranges)
        {
            // Components are written x, y, z, and ReadRangedVector must read them in that order.
            WriteRangedFloat16(writer, vec.x, ranges.x);
            WriteRangedFloat16(writer, vec.y, ranges.y);
            WriteRangedFloat16(writer, vec.z, ranges.z);
        }

        //------------

        private Vector3 ReadRangedVector(NetworkUtils.Reader reader, Vector3 ranges)
        {
            float x = ReadRangedFloat16(reader, ranges.x);
            float y = ReadRangedFloat16(reader, ranges.y);
            float z = ReadRangedFloat16(reader, ranges.z);

            return new Vector3(x, y, z);
        }

        //------------

        private void WriteRangedQuaternion(NetworkUtils.Writer writer, Quaternion quat)
        {
            // Normalised first so that eulerAngles comes from a unit quaternion; each angle is
            // then wrapped into 0..360 before 8-bit quantisation.
            quat = QuaternionHelper.Normalise(quat);
            Vector3 euler = quat.eulerAngles;

            // chunky
            WriteRangedFloat8(writer, euler.x.Mod(360.0f), 0.0f, 360.0f);
            WriteRangedFloat8(writer, euler.y.Mod(360.0f), 0.0f, 360.0f);
            WriteRangedFloat8(writer, euler.z.Mod(360.0f), 0.0f, 360.0f);
        }

        //------------

        private Quaternion ReadRangedQuaternion(NetworkUtils.Reader reader)
        {
            float euler_x = ReadRangedFloat8(reader, 0.0f, 360.0f);
            float euler_y = ReadRangedFloat8(reader, 0.0f, 360.0f);
            float euler_z = ReadRangedFloat8(reader, 0.0f, 360.0f);

            // Rebuilt from the three decoded angles; with steps of about 1.41 degrees, the
            // received orientation differs slightly from the sent one.
            Quaternion q = Quaternion.Euler(euler_x, euler_y, euler_z);

            q = QuaternionHelper.Normalise(q);

            return q;
        }

        //------------

        public void Serialise(NetworkUtils.Writer writer)
        {
            // Field order is timestamp, position, velocity, orientation; Deserialise reads in the
            // same order, so any change must be made in both.
            writer.Write(timeStamp);
            WriteRangedVector(writer, position, m_positionRange);
            WriteRangedVector(writer, velocity, m_velocityRange);
            WriteRangedQuaternion(writer, orientation);
        }

        //------------

        public void Deserialise(NetworkUtils.Reader reader)
        {
            timeStamp = reader.ReadSingle();
            position = ReadRangedVector(reader, m_positionRange);
            velocity = ReadRangedVector(reader, m_velocityRange);
            orientation = ReadRangedQuaternion(reader);
            // Angular velocity is not on the wire, so the received frame carries zero;
            // derivedAcceleration is left as it was.
            angularVelocity = Vector3.zero;
        }
    }

    /// <summary>
    /// Helper structure holding two VehicleNetworkKeyFrame from which a linear extrapolation of physical properties can be calculated
    /// </summary>
    public class VehicleReplicationData
    {
        /// <summary>
        /// Sizes the array and bounds Reset's loop; the other methods index frames 0 and 1
        /// directly.
        /// </summary>
        public const int MAX_NUM_KEY_FRAMES = 2;

        /// <summary>
        /// Index 0 is the start frame and index 1 the later target frame; the struct elements are
        /// updated in place through the array.
        /// </summary>
        public VehicleNetworkKeyFrame[] m_keyFrames = new VehicleNetworkKeyFrame[MAX_NUM_KEY_FRAMES];

        public VehicleReplicationData(Rigidbody rigidBody)
        {
            // Fills both frames from the body at once, so the new object is valid whenever game
            // time is above zero.
            FillFromRigidbody(rigidBody);
        }

        public VehicleReplicationData()
        {
            Reset();
        }

        //-------------------------------
        private static BodyState s_tempBodyState = new BodyState();

        public void CopyFrom(VehicleReplicationData other)
        {
            // The elements are structs, so assignment copies their values; later changes to other
            // do not reach this object.
            m_keyFrames[0] = other.m_keyFrames[0];
            m_keyFrames[1] = other.m_keyFrames[1];
        }

        /// <summary>
        /// Populate keyframes with generic transform info
        /// </summary>
        public void FillFromStationaryTransform(GenericTransform transform, float timeToAdvance = 0.333f)
        {
            // Both frames hold the same pose and zero velocity, the second stamped timeToAdvance
            // (default 0.333 s) later, so sampling anywhere between them returns the stationary
            // pose.
            m_keyFrames[0].timeStamp = (float) Engine.GameTime.Time;
            m_keyFrames[0].position = transform.Position;
            m_keyFrames[0].velocity = Vector3.zero;
            m_keyFrames[0].orientation =  transform.Rotation;
            m_keyFrames[0].angularVelocity = Vector3.zero;

            m_keyFrames[1].timeStamp = (float) Engine.GameTime.Time + timeToAdvance;
            m_keyFrames[1].position = transform.Position;
            m_keyFrames[1].velocity = Vector3.zero;
            m_keyFrames[1].orientation = transform.Rotation;
            m_keyFrames[1].angularVelocity = Vector3.zero;
        }

        //-------------------------------

        /// <summary>
        /// Populate keyframes with current rigibody's info (usually in the past)
        /// </summary>
        public void FillFromRigidbody(Rigidbody rigidBody, float timeToAdvance = 0.333f)
        {
            m_keyFrames[0].timeStamp = (float)Engine.GameTime.Time;
            m_keyFrames[0].position = rigidBody.transform.position;
            m_keyFrames[0].velocity = rigidBody.velocity;
            m_keyFrames[0].orientation = rigidBody.transform.rotation;
            m_keyFrames[0].angularVelocity = rigidBody.angularVelocity;

            m_keyFrames[1].timeStamp = (float) Engine.GameTime.Time + timeToAdvance;
            // The second frame extrapolates at constant velocity. A body at x=0 moving at 30
            // units/s along x lands at x≈10 with the default 0.333 s; orientation and angular
            // velocity are copied unchanged.
            m_keyFrames[1].position = rigidBody.transform.position + rigidBody.velocity*timeToAdvance;
            m_keyFrames[1].velocity = rigidBody.velocity;
            m_keyFrames[1].orientation = rigidBody.transform.rotation;
            m_keyFrames[1].angularVelocity = rigidBody.angularVelocity;
        }

        //-------------------------------

        public void GenerateNetworkPredictionFromSimulation(VehicleSimulator simulator, float timeToAdvance)
        {
            // Update local copy of body state
            s_tempBodyState.CloneFrom(simulator.getBodyState());

            // The prediction runs on s_tempBodyState, a static shared by every instance, so each
            // call overwrites it; frame 0 takes the derived rigid body velocity, while frame 1
            // later takes m_currentVelocity.
            m_keyFrames[0].timeStamp = (float)Engine.GameTime.Time;
            m_keyFrames[0].position = s_tempBodyState.m_currentPosition;
            m_keyFrames[0].velocity = s_tempBodyState.m_derivedRigidBodyVelocity;
            m_keyFrames[0].orientation = MatrixHelper.QuaternionFromMatrix(ref s_tempBodyState.m_currentTransform4x4);
            // Both predicted frames carry zero angular velocity.
            m_keyFrames[0].angularVelocity = Vector3.zero;

            // Grab velocity deltas from the simulator
            Vector3 velDelta;
            Vector3 angDelta;
            // Fills the velocity and angular deltas that applyDeltaV consumes below.
            simulator.getSimulationOutput(out velDelta, out angDelta);

            // upVector holds the axis that GetRight3 returns from the current transform.
            Vector3 upVector = MatrixHelper.GetRight3(ref s_tempBodyState.m_currentTransform4x4);        
            // Adds a sideways term along that axis, proportional to the yaw rate and the
            // horizontal speed tween: a y angular velocity of 0.5 with a tween of 1 adds 5 along
            // it.
            velDelta += s_tempBodyState.m_currentAngularVelocity.y * upVector * 10.0f * s_tempBodyState.m_currentHorizontalSpeedTween;
            // The vertical part of the delta is dropped, so the deltas change only horizontal
            // velocity; the vertical velocity is set from the rigid body on the next step.
            velDelta.y = 0.0f;

            //overwrite the y vel to preserve momentum from any crash
            s_tempBodyState.m_currentVelocity.y = s_tempBodyState.m_derivedRigidBodyVelocity.y;

            // Apply simulated deltas
            s_tempBodyState.applyDeltaV(velDelta, angDelta, timeToAdvance);

            // Read after applyDeltaV with timeToAdvance, so frame 1 holds the advanced state.
            m_keyFrames[1].timeStamp = (float)Engine.GameTime.Time + timeToAdvance;
            m_keyFrames[1].position = s_tempBodyState.m_currentPosition;
            m_keyFrames[1].velocity = s_tempBodyState.m_currentVelocity;
            m_keyFrames[1].orientation = MatrixHelper.QuaternionFromMatrix(ref s_tempBodyState.m_currentTransform4x4);
            m_keyFrames[1].angularVelocity = Vector3.zero;
        }

        //-------------------------------
        // Interpolation
        //-------------------------------

        public bool IsValid()
        {
            // Reset stamps -1, so reset data reports false; a frame stamped exactly at game time 0
            // also counts as invalid.
            return m_keyFrames[0].timeStamp > 0.0f;
        }

        //------------

        public float GetKeyFrameForTime(out VehicleNetworkKeyFrame keyFrame, float time)
        {
            float keyFrameRange = m_keyFrames[1].timeStamp - m_keyFrames[0].timeStamp;
            // If there's no range to compute, return the most recent keyframe
            if (keyFrameRange < Mathf.Epsilon)
            {
                // A range below Epsilon, including a negative one when frame 1 is older, returns
                // frame 1 unchanged with tween 1; its derivedAcceleration is not recomputed.
                keyFrame = m_keyFrames[1];
                return 1.0f;
            }

            // tween is not clamped: with stamps 10.0 and 10.333, time 10.5 gives about 1.5. The
            // returned value shows the caller it is past frame 1, while Unity's Lerp and Slerp
            // clamp to 0..1, so the sampled frame stops at frame 1.
            float tween = (time - m_keyFrames[0].timeStamp) / keyFrameRange;
            LerpKeyFrame(out keyFrame, ref m_keyFrames[0], ref m_keyFrames[1], tween);

            return tween;
        }

        //------------

        public static void LerpKeyFrame(out VehicleNetworkKeyFrame keyFrame, ref VehicleNetworkKeyFrame from, ref VehicleNetworkKeyFrame to, float tween)
        {
            Vector3 lerpedPosition = Vector3.Lerp(from.position, to.position, tween);
            Quaternion lerpedOrientation = Quaternion.Slerp(from.orientation, to.orientation, tween);

            keyFrame.position = lerpedPosition;
            keyFrame.orientation = lerpedOrientation;
            keyFrame.timeStamp = Mathf.Lerp(from.timeStamp, to.timeStamp, tween);
            keyFrame.velocity = Vector3.Lerp(from.velocity, to.velocity, tween);
            // Angular velocity comes from the start frame only and is not interpolated.
            keyFrame.angularVelocity = from.angularVelocity;

            // Derive acceleration if the timestamps aren't the same
            float timeStampRange = to.timeStamp - from.timeStamp;
            if (timeStampRange > Mathf.Epsilon)
            {
                // Constant over the interval whatever the tween: velocities of 20 and 30 over
                // 0.333 s give 30 units/s².
                keyFrame.derivedAcceleration = ((to.velocity - from.velocity) / timeStampRange);
            }
            else
            {
                keyFrame.derivedAcceleration = Vector3.zero;
            }
        }

        //-------------------------------
        // Serialisation
        //-------------------------------
        public void Reset()
        {
            // Clears each frame's timestamp, which makes IsValid false.
            for (int i = 0; i < MAX_NUM_KEY_FRAMES; i++)
            {
                m_keyFrames[i].Reset();
            }
        }

        //------------

        public void Serialise(NetworkUtils.Writer writer)
        {
            // Frame 0 then frame 1; Deserialise reads them in the same order.
            m_keyFrames[0].Serialise( writer );
            m_keyFrames[1].Serialise( writer );
        }

        //------------

        public void Deserialise(NetworkUtils.Reader reader)
        {
            m_keyFrames[0].Deserialise(reader);
            m_keyFrames[1].Deserialise(reader);
        }
    }
}
