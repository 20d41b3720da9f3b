using UnityEngine;

namespace GameDesign
{
    /// <summary>
    /// Shows the particles that run along a laser's beam. The laser hands it its data when it is
    /// created and updates it each frame; the particle mesh is built as it renders.
    /// </summary>
    public class GDLaserParticleComponent : MonoBehaviour
    {
        [SerializeField]
        private GDLaserBeamParticleData m_data = new GDLaserBeamParticleData();

        private GDLaserBeamParticlePool m_particles;

        public GDLaserBeamParticlePool Particles
        {
            get { return m_particles; }
        }

        public void Initialise(GDLaserGameplayData gameplayData, GDLaserRenderData renderData)
        {
            m_particles = new GDLaserBeamParticlePool(gameObject, gameplayData, renderData, m_data);
        }

        private void OnWillRenderObject()
        {
            if (m_particles != null)
            {
                m_particles.PrepareRender();
            }
        }

        private void OnDestroy()
        {
            if (m_particles != null)
            {
                m_particles.OnDestroy();
            }
        }
    }
}
