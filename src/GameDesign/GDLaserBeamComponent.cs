using UnityEngine;

namespace GameDesign
{
    /// <summary>
    /// Shows a laser's beam as a camera-facing plane along it. The laser hands it its data when
    /// it is created and updates it each frame; the plane is built for each camera as it renders.
    /// </summary>
    public class GDLaserBeamComponent : MonoBehaviour
    {
        [SerializeField]
        private GDLaserBillboardedPlaneData m_data = new GDLaserBillboardedPlaneData();

        private GDLaserBillboardedPlane m_plane;

        public GDLaserBillboardedPlane Plane
        {
            get { return m_plane; }
        }

        public void Initialise(GDLaserGameplayData gameplayData, GDLaserRenderData renderData)
        {
            m_plane = new GDLaserBillboardedPlane(gameObject, gameplayData, renderData, m_data);
        }

        private void OnWillRenderObject()
        {
            if (m_plane != null)
            {
                m_plane.PrepareRender();
            }
        }

        private void OnDestroy()
        {
            if (m_plane != null)
            {
                m_plane.OnDestroy();
            }
        }
    }
}
