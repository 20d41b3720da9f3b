using GameDesign;
using UnityEngine;

namespace UI
{
    /// <summary>
    /// A marker on the mini map for one world object. It follows the object's state (one child
    /// shown per state, one per team), hides while the object should not be shown, turns with
    /// the object against the map's camera angle, and sits where the map places it.
    /// </summary>
    public class MiniMapComponent : MonoBehaviour
    {
        [Tooltip("Markers with a higher sort order are drawn over those with a lower one")]
        [SerializeField]
        private int m_sortOrder;

        [Tooltip("Whether the object moves, so the map places the marker again every frame")]
        [SerializeField]
        private bool m_hasDynamicPosition = true;

        [Tooltip("The child shown for each state of the object, by state")]
        [SerializeField]
        private GameObject[] m_stateObjects = new GameObject[0];

        [Tooltip("The child shown for each team the object belongs to, by team")]
        [SerializeField]
        private GameObject[] m_teamObjects = new GameObject[0];

        private GDMiniMapComponent m_registeredComponent;
        private float m_cameraAngleOffset;

        public int SortOrder
        {
            get { return m_sortOrder; }
        }

        public GDMiniMapComponent RegisteredComponent
        {
            get { return m_registeredComponent; }
        }

        /// <summary>
        /// The angle the map's camera looks along, in degrees, so markers turn as the map does.
        /// </summary>
        public float CameraAngleOffset
        {
            get { return m_cameraAngleOffset; }
            set { m_cameraAngleOffset = value; }
        }

        public void LinkWorldObjectComponent(GDMiniMapComponent component)
        {
            m_registeredComponent = component;
        }

        /// <summary>
        /// An unlinked marker shows nothing until it is linked again.
        /// </summary>
        public void UnlinkWorldObjectComponent()
        {
            m_registeredComponent = null;
            gameObject.SetActive(false);
        }

        public bool HasDynamicPosition()
        {
            return m_hasDynamicPosition;
        }

        public Vector3 GetWorldPosition()
        {
            return m_registeredComponent.GetWorldPosition();
        }

        public void SetMapPosition(Vector2 mapPosition)
        {
            transform.localPosition = new Vector3(mapPosition.x, mapPosition.y, 0.0f);
        }

        /// <summary>
        /// Brings the marker in line with its object, once a frame.
        /// </summary>
        public void MiniMapUpdate()
        {
            if (m_registeredComponent == null)
            {
                return;
            }

            bool active = m_registeredComponent.ShouldBeActive();
            if (gameObject.activeSelf != active)
            {
                gameObject.SetActive(active);
            }
            if (!active)
            {
                return;
            }

            ShowOnly(m_stateObjects, m_registeredComponent.GetMiniMapState());
            ShowOnly(m_teamObjects, (int)m_registeredComponent.GetTeamAffiliation());

            float heading = m_registeredComponent.GetRotation().eulerAngles.y;
            transform.localRotation = Quaternion.Euler(0.0f, 0.0f, m_cameraAngleOffset - heading);
        }

        private static void ShowOnly(GameObject[] objects, int index)
        {
            for (int i = 0; i < objects.Length; ++i)
            {
                if (objects[i] != null && objects[i].activeSelf != (i == index))
                {
                    objects[i].SetActive(i == index);
                }
            }
        }
    }
}
