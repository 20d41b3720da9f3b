/*
 * Builds lists of the drone platform off-mesh links when it wakes, in edit mode as well as play
 * mode. It finds every AICentralDronePlatformOffMeshLink in the scene and stores each one's
 * OffMeshLink in OffMeshLinks, replacing the list that was serialized in the inspector. It gathers
 * into LinkedOffMeshLinks those platform components that have a partner link across the central
 * drone. TraversingCentralDroneOffMeshLink is a public flag; this class only resets it to false.
 */
namespace Engine
{
    using System.Collections.Generic;
    using UnityEngine;

    [ExecuteInEditMode]
    public class AICentralDroneInformation : MonoBehaviour
    {
        #region Public Fields

        public bool TraversingCentralDroneOffMeshLink = false;

        #endregion Public Fields

        #region Private Fields

        [SerializeField, Header("The OffMeshLinks associated to this platform")]
        private List<OffMeshLink> m_offMeshLinks = new List<OffMeshLink>();

        /// <summary>
        /// Holds only platform components whose LinkedLink was non-null when Awake ran. It is
        /// appended to and is never cleared here.
        /// </summary>
        private List<AICentralDronePlatformOffMeshLink> m_linkedOffMeshLinks = new List<AICentralDronePlatformOffMeshLink>();
        #endregion Private Fields
        #region Public Properties

        public List<OffMeshLink> OffMeshLinks { get { return m_offMeshLinks; } }

        public List<AICentralDronePlatformOffMeshLink> LinkedOffMeshLinks { get { return m_linkedOffMeshLinks; } }
        #endregion Public Properties

        #region Public Methods

        public void Awake()
        {
            // FindObjectsOfType returns only active objects, so platforms that are disabled at
            // this point are left out of both lists.
            AICentralDronePlatformOffMeshLink[] offMeshLinks = FindObjectsOfType<AICentralDronePlatformOffMeshLink>();

            int offMeshLinkCount = offMeshLinks.Length;
            m_offMeshLinks = new List<OffMeshLink>( offMeshLinkCount );
            for ( int link = 0; link < offMeshLinkCount; link++ )
            {
                m_offMeshLinks.Add( offMeshLinks[link].Link );

                // This reads each platform's Link, which the platform assigns in its own Awake,
                // and the platform's LinkedLink, which its partner's Awake may also set. The
                // result therefore depends on those Awake calls having run before this one.
                AICentralDronePlatformOffMeshLink platformComponent = m_offMeshLinks[link].GetComponent<AICentralDronePlatformOffMeshLink>();
                if ( platformComponent != null && platformComponent.LinkedLink != null )
                {
                    m_linkedOffMeshLinks.Add( platformComponent );
                }
            }

            // Reset on every Awake, so a value carried over from serialized data does not survive.
            TraversingCentralDroneOffMeshLink = false;
        }

        #endregion Public Methods
    }
}
