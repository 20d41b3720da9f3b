/*
 * Simulates one billboard sprite that travels along a laser beam and produces four-vertex quad
 * data for a mesh. Start reads the tuning in m_data and the current laser length, then picks the
 * emit end, travel direction, lifetime and pulse timing. Update then runs once per frame while the
 * particle is enabled. It advances the distance, maps it onto the beam through
 * GDLaserLogic.GetPosition, recomputes size, colour and animation frame from curves sampled by
 * age, pulse phase and laser power, and refreshes UVs and colours. UpdateVertexData is separate
 * because it needs the rendering camera to spread the quad around the stored local position.
 * Vertices, UV and Colors return the live arrays, so readers see later updates.
 */
using System;
using UnityEngine;

namespace GameDesign
{
    public class GDLaserBeamParticle
    {
        /// <summary>
        /// The inline instance is replaced by the constructor argument, so runtime behaviour comes
        /// only from the data passed in.
        /// </summary>
        [SerializeField] private GDLaserBeamParticleData    m_data = new GDLaserBeamParticleData();
    
        /// <summary>
        /// Its transform converts world beam points and camera axes into local space, so all mesh
        /// data is relative to this object.
        /// </summary>
        private GameObject              m_gameObject; // reference to laser game object

        private bool                    m_isEnabled;
        
        // live values of parameters that affect the particle
        private float                   m_lifeTime;
        /// <summary>
        /// Remaining lifetime is divided by this value to get the normalized age t, which every
        /// curve is sampled with.
        /// </summary>
        private float                   m_initialLifeTime;

        private float                   m_size;
        private float                   m_initialSize;

        /// <summary>
        /// Distance travelled along the beam. It is in base-length units when MoveProportionally is
        /// set, and otherwise in world units comparable to laserLogic.Length.
        /// </summary>
        private float                   m_distance;
        /// <summary>
        /// A positive value travels from the beam start toward its end, and a negative value
        /// travels back toward the start.
        /// </summary>
        private float                   m_speed;

        private int                     m_frame;
        private int                     m_cycles;

        private float                   m_pulseDuration;
        /// <summary>
        /// Seconds into the current pulse. It wraps to zero at m_pulseDuration, so the pulse curves
        /// repeat over the lifetime.
        /// </summary>
        private float                   m_pulseTimer;

        private Color                   m_color;

        private Vector3                 m_position;
    
        /// <summary>
        /// Four-entry buffers reused every frame, indexed up-left, down-left, down-right and
        /// up-right relative to the camera.
        /// </summary>
        private Vector3[]               m_vertices;
        private Vector2[]               m_uv;
        private Color[]                 m_colors;

        public GDLaserBeamParticle(GameObject gameObject, GDLaserGameplayData gameplayData, GDLaserRenderData renderData, GDLaserBeamParticleData data)
        {
            this.m_gameObject   = gameObject;
            this.m_data         = data;

            m_vertices          = new Vector3[4];
            m_uv                = new Vector2[4];
            m_colors            = new Color[4];
            // The particle stays disabled until Start succeeds, so Update does nothing before
            // that.
            m_isEnabled         = false;
        }

        public bool IsEnabled
        {
            get
            {
                return m_isEnabled;
            }
            set
            {
                m_isEnabled = value;
            }
        }
        
        public Vector3[] Vertices       { get { return m_vertices; } }
        public Vector2[] UV             { get { return m_uv; } }
        public Color[] Colors           { get { return m_colors; } }
        public Vector3 Position         { get { return m_position; } } 
        
        /// <summary>
        /// A LifeTime of zero or less leaves the particle disabled. Emitting from the end places it
        /// at the far end of the beam and negates its speed. In proportional mode,
        /// BaseProportionalLength stands for the full beam.
        /// </summary>
        public void Start(GDLaserLogic laserLogic, GDLaserFX laserFX)
        {
            var emitFromStart = m_data.EmitFrom == GDLaserBeamParticleData.EEmitSource.Start;

            m_lifeTime = m_data.LifeTime;
            if(m_lifeTime > 0.0f)
            {
                m_isEnabled = true;
                m_initialLifeTime = m_lifeTime;
                m_initialSize = m_data.Size;
                m_distance = emitFromStart ? 0.0f : (m_data.MoveProportionally ? m_data.BaseProportionalLength : laserLogic.Length);
                m_speed = (emitFromStart ? 1.0f : -1.0f) * m_data.Speed;
                m_cycles = m_data.Cycles;
                m_pulseDuration = m_data.PulseDuration;
                m_pulseTimer = 0.0f;

                if(m_data.RandomizeStartFrame)
                {
                    var numFrames = m_data.AnimationFrames.X * m_data.AnimationFrames.Y;
                    // Integer Random.Range excludes the upper bound, so a 4 by 2 sheet yields a
                    // frame index from 0 to 7.
                    m_frame = UnityEngine.Random.Range(0, numFrames);
                }
                else
                {
                    m_frame = 0;
                }
            }
            else
            {
                m_isEnabled = false;
            }
        }
        
        public void Update(GDLaserLogic laserLogic, GDLaserFX laserFX)
        {
            if(m_isEnabled)
            {
                var deltaTime = Time.deltaTime;

                // Normalized age: with LifeTime 2 and 0.5 seconds left, t = 1 - 0.5 / 2 = 0.75.
                var t = 1.0f - m_lifeTime / m_initialLifeTime;
                var timerProgress = m_pulseTimer / m_pulseDuration;
                var intensity = laserFX.CurrentPowerValue;

                // update position
                var distProgress = m_speed * m_data.SpeedOverLifetime.Evaluate(t) * m_data.SpeedOverPower.Evaluate(intensity);
                m_distance += distProgress * deltaTime;

                float laserDistance;
                if(m_data.MoveProportionally)
                {
                    // Keeps the particle at the same fraction of the beam whatever its current
                    // length. For example, base length 10, m_distance 5 and laser length 40 give
                    // 20.
                    laserDistance = m_distance * laserLogic.Length / m_data.BaseProportionalLength;
                }
                else
                {
                    laserDistance = m_distance;
                }

                m_position = m_gameObject.transform.InverseTransformPoint(laserLogic.GetPosition(laserDistance));

                // update size
                m_size = m_initialSize * m_data.SizeOverLifetime.Evaluate(t) * m_data.PulseSize.Evaluate(timerProgress) * m_data.SizeOverPower.Evaluate(intensity);

                // update color
                m_color = m_data.ColorOverLifetime.Evaluate(t) * m_data.ColorOverPower.Evaluate(intensity);
                m_color.a = m_color.a * m_data.PulseAlpha.Evaluate(timerProgress);

                // update frame
                var framesProgress = m_data.FramesOverLifetime.Evaluate(t);
                var numFrames = m_data.AnimationFrames.X * m_data.AnimationFrames.Y;
                // Example: FramesOverLifetime 0.5, a 4 by 2 sheet and 3 cycles give (int)(0.5 * 8
                // * 3) = 12, and 12 % 8 = 4.
                m_frame = (int)(framesProgress * numFrames * m_cycles);
                m_frame = m_frame % numFrames;    //note: if we ever use looping animations, this should use Mathf.PingPong
                
                m_lifeTime -= deltaTime;
                m_pulseTimer += deltaTime;
                if(m_pulseTimer >= m_pulseDuration)
                {
                    m_pulseTimer = 0.0f;
                }

                // kill particle if it's end of life
                if(m_lifeTime <= 0.0f || (m_speed > 0.0f && laserDistance >= laserLogic.Length) || (m_speed <= 0.0f && laserDistance < 0.0f))
                {
                    // The particle dies when its lifetime runs out or when it passes the end it
                    // travels toward: beyond Length when moving forward, or below zero when moving
                    // back. The check uses the scaled distance, so proportional particles stop at
                    // the live beam ends.
                    m_isEnabled = false;
                }

                // This runs even on the frame the particle dies, so the last UVs and colour match
                // its final state.
                UpdateNonPositionalMeshData();
            }
            else
            {
                m_isEnabled = false;
            }
        }

        /// <summary>
        /// Call this after Update while a camera is rendering, since it reads Camera.current. The
        /// camera axes are converted to local space so the quad faces the viewer. For example,
        /// m_size 2 gives halfSize 1, which puts vertex 0 at position + up - right.
        /// </summary>
        public void UpdateVertexData()
        {
            var currentCamera = Camera.current;
            var up      = m_gameObject.transform.InverseTransformDirection(currentCamera.transform.up);
            var right   = m_gameObject.transform.InverseTransformDirection(currentCamera.transform.right);
            var halfSize = m_size / 2.0f;

            m_vertices[0] = m_position + halfSize * (up - right);
            m_vertices[1] = m_position + halfSize * (-up - right);
            m_vertices[2] = m_position + halfSize * (-up + right);
            m_vertices[3] = m_position + halfSize * (up + right);
        }

        /// <summary>
        /// Corners get the frame rectangle in the same order as the vertices, so the up-left vertex
        /// 0 gets (min x, max y). All four vertices share one colour.
        /// </summary>
        private void UpdateNonPositionalMeshData()
        {
            Vector2 uvMin, uvMax;
            m_data.CalculateFrameUVs(m_frame, out uvMin, out uvMax);

            m_uv[0] = new Vector2(uvMin.x, uvMax.y);
            m_uv[1] = new Vector2(uvMin.x, uvMin.y);
            m_uv[2] = new Vector2(uvMax.x, uvMin.y);
            m_uv[3] = new Vector2(uvMax.x, uvMax.y);

            m_colors[0] = m_color;
            m_colors[1] = m_color;
            m_colors[2] = m_color;
            m_colors[3] = m_color;
        }
    }
}
