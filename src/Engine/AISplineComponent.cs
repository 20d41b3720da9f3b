/*
 * A spline component that keeps two per-vertex flags, no-switch zone and full-throttle zone, in a
 * serialized list parallel to the editable vertices of m_highPrecisionSpline. It also holds a
 * serialized route tag and a track-space mapping. Every getter and setter first calls
 * CheckMetaDataValid, which rebuilds the list whenever its length no longer matches the vertex
 * count.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Engine
{
    [ExecuteInEditMode]
    public class AISplineComponent : SplineComponent
    {
        [System.Serializable]
        public class AISplineMetaData
        {
            [SerializeField]
            private bool m_noSwitchZone;

            [SerializeField]
            private bool m_fullThrottleZone;

            public bool IsNoSwitchZone 
            { 
                get {return m_noSwitchZone;}
                set {m_noSwitchZone = value;}
            }

            public bool IsFullThrottleZone 
            { 
                get {return m_fullThrottleZone;}
                set {m_fullThrottleZone = value;}
            }
        }

        /// <summary>
        /// There is one entry per editable vertex, and index i holds the flags of vertex i.
        /// </summary>
        [SerializeField]
        private List<AISplineMetaData> m_splineMetaData;

        [SerializeField]
        private string m_routeTag;

        /// <summary>
        /// Unlike the other fields, this one is not marked for serialization, so Unity does not
        /// save it with the component. It only holds what was assigned through Mapping.
        /// </summary>
        TrackSpaceMapping m_mapping;

        public TrackSpaceMapping Mapping
        {
            get{return m_mapping;}
            set{m_mapping = value;}
        }

        public string RouteTag
        {
            get { return m_routeTag; }
            set { m_routeTag = value; }
        }

        /// <summary>
        /// ExecuteInEditMode makes Awake run in the editor too, so the list is sized as soon as the
        /// component loads.
        /// </summary>
        public override void Awake()
        {
            base.Awake();
            CheckMetaDataValid();
        }

        /// <summary>
        /// Every entry is replaced with a fresh default, so all flags go back to false. Flags of
        /// vertices that still exist are not carried over.
        /// </summary>
        private void RecreateMetaData()
        {
            if (m_splineMetaData == null)
            {
                m_splineMetaData = new List<AISplineMetaData>();
            }
            
            m_splineMetaData.Clear();

            for (int i=0;i<m_highPrecisionSpline.GetEditableVertexCount();++i)
            {
                m_splineMetaData.Add(new AISplineMetaData());
            }
        }

        /// <summary>
        /// Only a count mismatch triggers a rebuild. For example, 10 entries for 12 vertices reset
        /// all 12 flags to false, while a list of matching length is kept as it is.
        /// </summary>
        private void CheckMetaDataValid()
        {
            if (m_splineMetaData == null || m_splineMetaData.Count != m_highPrecisionSpline.GetEditableVertexCount())
            {
                RecreateMetaData();                
            }
        }

        public bool GetIsNoSwitchZone(int index)
        {
            CheckMetaDataValid();

            // Out-of-range indices, including negative ones, read as false instead of throwing.
            if (index < 0 || index >= m_splineMetaData.Count)
            {
                return false;
            }

            return m_splineMetaData[index].IsNoSwitchZone;
        }

        public void SetIsNoSwitchZone(int index, bool isNoSwitchZone)
        {
            CheckMetaDataValid();

            // Out-of-range writes are ignored without any error.
            if (index < 0 || index >= m_splineMetaData.Count)
            {
                return;
            }
            
            m_splineMetaData[index].IsNoSwitchZone = isNoSwitchZone;
        }

        public bool GetIsFullThrottleZone(int index)
        {
            CheckMetaDataValid();

            if (index < 0 || index >= m_splineMetaData.Count)
            {
                return false;
            }

            return m_splineMetaData[index].IsFullThrottleZone;
        }

        public void SetIsFullThrottleZone(int index, bool isFullThrottleZone)
        {
            CheckMetaDataValid();

            if (index < 0 || index >= m_splineMetaData.Count)
            {
                return;
            }

            m_splineMetaData[index].IsFullThrottleZone = isFullThrottleZone;
        }

        public override void AddVertex(int afterIndex, Spline.VertexType cornerType)
        {
        }

        public override void RemoveVertex(int index)
        {
        }
    }
}
