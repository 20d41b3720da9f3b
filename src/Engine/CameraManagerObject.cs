/*
 * Keeps the camera transitions for a config asset as one list that starts with five built-in
 * transitions. Unity's serialization callbacks convert between that list and two typed serialized
 * lists. Before saving, entries are sorted by exact runtime type into those lists. After loading,
 * the list is rebuilt as the defaults, then the simple-curve transitions, then the curve
 * transitions.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Engine
{
    public class CameraManagerObject : ConfigObject, ISerializationCallbackReceiver
    {
        #region Member Variables
        //List of camera transitions known to the manager
        private List<CameraTransition> m_cameraTransitionList;
        #endregion
        #region Serialized Variables

        [SerializeField]
        private List<SimpleCurveCameraTransition> m_simpleCurveTransitions;
        [SerializeField]
        private List<CurveCameraTransition> m_curveTransitions;
        #endregion
        #region Properties

        public List<CameraTransition> CameraTransitions
        {
            get
            {
                return m_cameraTransitionList;
            }
        }
        #endregion
        #region Public Methods

        public void OnEnable()
        {
            // Only need to setup the default transitions once 
            // the list will be null if we never setup the default or if the application is closed.
            if(m_cameraTransitionList == null)
            {
                // OnEnable only builds the defaults when no list exists yet. When
                // OnAfterDeserialize has already built the list, it is left as is, so the defaults
                // are not added twice.
                m_cameraTransitionList = new List<CameraTransition>();
                AddDefaultTransitions();
            }
        }

        public void OnBeforeSerialize()
        {
            m_simpleCurveTransitions = new List<SimpleCurveCameraTransition>();
            m_curveTransitions = new List<CurveCameraTransition>();

            // Sort the the FUNCTIONAL transitions into the correct lists for serialization
            for (int i = 0; i < m_cameraTransitionList.Count; i++)
            {
                var curTransition = m_cameraTransitionList[i];

                // The exact type is compared, so subclasses of these two types and the built-in
                // transitions are never written out. The built-in ones come back from
                // AddDefaultTransitions on load.
                if (curTransition.GetType() == typeof (SimpleCurveCameraTransition) )
                {
                    m_simpleCurveTransitions.Add(curTransition as SimpleCurveCameraTransition);
                }
                else if (curTransition.GetType() == typeof(CurveCameraTransition) )
                {
                    m_curveTransitions.Add(curTransition as CurveCameraTransition);
                }
            }
        }

        public void OnAfterDeserialize()
        {
            m_cameraTransitionList = new List<CameraTransition>();

            // The defaults go first so a loaded list always starts with the same five entries:
            // index 0 is Linear and index 4 is Faster.
            AddDefaultTransitions();

            // Add the deserialized simple curve transitions after the defaults
            for (int i = 0; i < m_simpleCurveTransitions.Count; i++)
            {
                var curTransition = m_simpleCurveTransitions[i];

                m_cameraTransitionList.Add(curTransition);
            }

            // Add the deserialized curve transitions
            for (int i = 0; i < m_curveTransitions.Count; i++)
            {
                var curCameraTransition = m_curveTransitions[i];

                m_cameraTransitionList.Add(curCameraTransition);
            }

            // The typed lists are only needed during a save or load, and OnBeforeSerialize
            // recreates both before filling them.
            m_simpleCurveTransitions = null;
            m_curveTransitions = null;
        }

        private void AddDefaultTransitions()
        {
		    m_cameraTransitionList.Add( new LinearCameraTransition("Linear" ) );
            m_cameraTransitionList.Add( new SmoothCameraTransition( "Smooth" ) );
            m_cameraTransitionList.Add( new SmootherCameraTransition( "Smoother" ) );
            m_cameraTransitionList.Add( new FastCameraTransition( "Fast" ) );
            m_cameraTransitionList.Add( new FasterCameraTransition( "Faster" ) );
		}
        #endregion
        #region Private Methods

        #endregion
    }
}
