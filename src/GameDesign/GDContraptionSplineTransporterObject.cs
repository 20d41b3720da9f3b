/*
 * Binds a spline transporter asset to its scene data: the spline path and an optional node that
 * gives the exit transform, both exposed through read-only properties. The base transporter gets
 * the asset through GetTransporterAsset, and no entrant is reported as the network owner.
 */
using UnityEngine;


namespace GameDesign
{
    public class GDContraptionSplineTransporterObject : GDContraptionTransporterObject
    {
        #region Inspector

        [SerializeField]
        private GDContraptionSplineTransporter m_transporterAsset = null;

        [SerializeField]
        private Engine.SplineComponent m_pathSpline = null;

        [SerializeField]
        [Tooltip("(Optional) Node used to specify the exit transform of the transported object.")]
        private GameObject m_exitDirectionNode = null;

        #endregion


        #region Properties

        public GDContraptionSplineTransporter TransporterAsset { get { return m_transporterAsset; } }
        public Engine.SplineComponent PathSpline { get { return m_pathSpline; } }
        public GameObject ExitDirectionNode { get { return m_exitDirectionNode; } }

        #endregion


        #region GDContraptionTransporterObject implementation

        /// <summary>
        /// Overrides the base accessor so that the shared transporter logic reads this spline
        /// asset.
        /// </summary>
        public override GDContraptionTransporter GetTransporterAsset()
        {
            return m_transporterAsset;
        }

        #endregion


        #region GDObject implementation

        protected override GDEntrantObject GetNetworkOwnerEntrant()
        {
            return null;
        }

        #endregion
    }
}
