namespace Engine
{
    using UnityEngine;

    [ExecuteInEditMode]
    public class AICentralDronePlatformOffMeshLink : MonoBehaviour
    {
        #region Private Fields

        /// <summary>
        /// The OffMeshComponent of this platform.
        /// </summary>
        private OffMeshLink m_offMeshLink;

        /// <summary>
        /// The linked link to this link, normally in reference to the link across the central platform.
        /// </summary>
        [SerializeField, Header( "Indicated that this link should be linked with another for crossing the AI central drone.")]
        private OffMeshLink m_linkedOffMeshLink;

        #endregion Private Fields

        #region Public Properties

        /// <summary>
        /// Automatically set during AI awake, returns the linked link across the central drone.
        /// </summary>
        public OffMeshLink LinkedLink { get { return m_linkedOffMeshLink; } set { m_linkedOffMeshLink = value; } }
        /// <summary>
        /// Automatically set during AI awake, returns this platforms off mesh link.
        /// </summary>
        public OffMeshLink Link { get { return m_offMeshLink; } }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Pairing runs both ways. This object writes itself into the partner's LinkedLink, so the
        /// partner only needs a reference set on one side.
        /// </summary>
        public void Awake()
        {
            m_offMeshLink = GetComponent<OffMeshLink>();

            if ( m_linkedOffMeshLink != null )
            {
                // The linked object must also carry AICentralDronePlatformOffMeshLink, or this
                // line throws.
                m_linkedOffMeshLink.GetComponent<AICentralDronePlatformOffMeshLink>().LinkedLink = m_offMeshLink;
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Editor gizmo that draws the pairing. Nothing is drawn until Awake has filled in
        /// m_offMeshLink.
        /// </summary>
        private void OnDrawGizmos()
        {
            if ( m_offMeshLink != null && m_linkedOffMeshLink != null )
            {
                Gizmos.color = Color.yellow;

                Gizmos.DrawLine( m_offMeshLink.transform.position, m_linkedOffMeshLink.transform.position );
            }
        }

        #endregion Private Methods
    }
}
