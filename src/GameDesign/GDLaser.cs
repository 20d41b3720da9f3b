/*
 * Connects one laser's gameplay logic to its visuals. The constructor builds the logic through the
 * logic data's factory, creates the effect controller, and initialises each beam and particle
 * component found under the root object. Each frame, Update passes position, direction and target
 * into the logic. LateUpdate then refreshes the effects, beams and particles from that logic's
 * state. Start and Stop only set a flag, and the logic receives it on the next Update.
 */
using UnityEngine;
using Engine;

namespace GameDesign
{
	public class GDLaser
	{
		private GDLaserLogic m_laserLogic;
		private GDLaserFX m_laserFX;
		private GDLaserBeamComponent[] m_beams;
		private GDLaserParticleComponent[] m_particles;

		private bool m_active;

		public GDLaser(GDObject owner,
					   GameObject rootObject,
					   GDLaserGameplayData gameplayData,
					   GDLaserData data,
					   IGDLaserEventReceiver eventReceiver)
		{
			m_laserLogic = data.LogicData.CreateLaserLogic(owner, gameplayData, eventReceiver);
			m_laserFX = new GDLaserFX(rootObject, gameplayData, data.RenderData);
			// Without the include-inactive argument, only active children are collected here,
			// unlike the effect lookup in GDLaserFX.
			m_beams = rootObject.GetComponentsInChildren<GDLaserBeamComponent>();
			m_particles = rootObject.GetComponentsInChildren<GDLaserParticleComponent>();

			int count = m_beams.Length;
			for(int i = 0; i < count; ++i)
			{
				m_beams[i].Initialise(gameplayData, data.RenderData);
			}

			count = m_particles.Length;
			for(int i = 0; i < count; ++i)
			{
				m_particles[i].Initialise(gameplayData, data.RenderData);
			}
		}

		public GDLaserLogic Logic
		{
			get
			{
				return m_laserLogic;
			}
		}

		public void OnDestroy()
		{
			m_laserLogic.OnDestroy();
			m_laserFX.OnDestroy();
		}

		public void Start()
		{
			m_active = true;
		}

		public void Stop()
		{
			m_active = false;
		}

		public void Update(Vector3 position, Vector3 direction, GDObject target)
		{
			// The distance stays 0 when there is no target.
			float targetDistance = 0.0f;
			if(target != null)
			{
				targetDistance = Vector3.Magnitude(position - target.CachedCentre);
			}
			
			m_laserLogic.Update(m_active, position, direction, target, targetDistance);
		}

		public void LateUpdate()
		{
			// Effects update first, so beams and particles are handed an effect controller that is
			// already updated for this frame.
			m_laserFX.Update(m_laserLogic);

			int count = m_beams.Length;
			for(int i = 0; i < count; ++i)
			{
				m_beams[i].Plane.Update(m_laserLogic, m_laserFX);
			}

			count = m_particles.Length;
			for(int i = 0; i < count; ++i)
			{
				m_particles[i].Particles.Update(m_laserLogic, m_laserFX);
			}
		}

		public void SetPowerLevel(GDLaserPowerLevel powerLevel)
		{
			m_laserLogic.PowerLevel = powerLevel;
		}
	}
}
