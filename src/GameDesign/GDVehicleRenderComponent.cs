/*
 * Drives the visual side of either a full vehicle object or an avatar vehicle. Initialisation
 * collects the ModelNodeVehicle children of the render object and deactivates the track wheel
 * variant that this kind of object does not use. It then centres the render offset object on the
 * body node and gathers the mesh renderers. Only objects that are not avatar vehicles subscribe to
 * updates: each late update rolls and steers the wheels from the simulator's control input, and a
 * staggered late update refreshes the model nodes. Both steps are skipped unless the visibility
 * component reports the object visible at the Small radius, and the HideVehicle modification
 * switches node rendering off and back on.
 */
using Engine;
using UnityEngine;

namespace GameDesign
{
    public class GDVehicleRenderComponent : GDComponent
    {
        /// <summary>
        /// A fixed order, set independently of the other components' orders; both UpdateOrder and
        /// GetUpdateOrder report it.
        /// </summary>
        static readonly int s_updateOrder = 750;
        
        private GDVehicleObject m_vehicle;
        private GDAvatarVehicleObject m_avatarVehicle;

        private ModelNodeVehicle[] m_vehicleModelNodes;

        private GameObject m_renderObject;
        private GameObject m_renderOffsetObject;
        private MeshRenderer[] m_meshRenderers;

        private GDVisibilityComponent m_visibilityComponent;

        private float m_rollingTimeScale;

        public Transform RenderObjectTranform
        {
            get
            {
                // Checks the full vehicle before the avatar and returns null if the object is
                // neither; the transform is read from the object on each call rather than from
                // m_renderObject.
                if( m_vehicle != null )
                {
                    return m_vehicle.VehicleRenderObject.transform;
                }
                if( m_avatarVehicle != null )
                {
                    return m_avatarVehicle.VehicleRenderObject.transform;
                }
                return null;
            }
        }

        public MeshRenderer[] MeshRenderers { get { return m_meshRenderers; } }

        public static int UpdateOrder { get { return s_updateOrder; } }
        public ModelNodeVehicle[] ModelNodes { get { return m_vehicleModelNodes; } }

        public ModelNodeVehicle GetModelNode( ModelNodeVehicle.VehicleNodeType nodeType )
        {
            // A linear search that returns the first node of the requested type, or null if none
            // matches; InitialiseComponent relies on a Body node being found.
            int numNodes = m_vehicleModelNodes.Length;
            for( int i = 0; i < numNodes; i++ )
            {
                if( m_vehicleModelNodes[ i ].m_nodeType == nodeType )
                {
                    return m_vehicleModelNodes[ i ];
                }
            }
            return null;
        }

        //--------------------------------------------------------------------------------------------------------------
        public override int GetUpdateOrder()
        {
            return s_updateOrder;
        }

        //--------------------------------------------------------------------------------------------------------------
        public override void InitialiseComponent( GDObject self )
        {
            base.InitialiseComponent( self );

            m_visibilityComponent = self.GetGameplayComponent<GDVisibilityComponent>();

            // The render object lookup below falls back to the avatar whenever the vehicle cast
            // gives null, so self has to be one of these two types.
            m_vehicle = self as GDVehicleObject;
            m_avatarVehicle = self as GDAvatarVehicleObject;

            if( m_avatarVehicle == null )
            {
                int rollingRate = 1;
                // The rolling time scale is the reciprocal of the stagger rate: a rate of 1 gives
                // 1.0, and a rate of 4 would give 0.25.
                m_rollingTimeScale = 1.0f / rollingRate;

                self.OnLateUpdateComponent += LateUpdateComponent;
                self.OnResetToTransform += OnResetToTransform;
                self.OnModificationEnabled += OnModificationEnabled;
                self.OnModificationDisabled += OnModificationDisabled;

                // Model node updates go through the staggered scheduler at rollingRate, while
                // wheel rolling is hooked to every late update above.
                self.RegisterStaggeredUpdate( StaggeredLateUpdate, GDStandardUpdateType.LateUpdate, typeof( GDVehicleRenderComponent ), rollingRate );
            }

            m_renderObject = (m_vehicle != null ) ? m_vehicle.VehicleRenderObject : m_avatarVehicle.VehicleRenderObject;
            m_renderOffsetObject = (m_vehicle != null) ? m_vehicle.VehicleRenderOffsetObject : m_avatarVehicle.VehicleRenderOffsetObject;
            
            m_vehicleModelNodes = m_renderObject.GetComponentsInChildren<ModelNodeVehicle>();
            int numModelNodes = m_vehicleModelNodes.Length;
            for( int i = 0; i < numModelNodes; i++ )
            {
                ModelNodeVehicle modelNode = m_vehicleModelNodes[ i ];
                // Avatars deactivate ScrollableTrack wheels and other objects deactivate
                // HiDetailTrack wheels, so each keeps only its own track variant; the deactivated
                // nodes still stay in m_vehicleModelNodes.
                if( modelNode is ModelNodeVerletWheel )
                {
                    ModelNodeVerletWheel trackWheel = (ModelNodeVerletWheel)modelNode;
                    if( m_avatarVehicle != null && trackWheel.WheelType == ModelNodeVerletWheel.EWheelType.ScrollableTrack )
                    {
                        trackWheel.gameObject.SetActive( false );
                    }
                    else if( m_avatarVehicle == null && trackWheel.WheelType == ModelNodeVerletWheel.EWheelType.HiDetailTrack )
                    {
                        trackWheel.gameObject.SetActive( false );
                    }
                }
            }

            ModelNodeVehicle bodyNode = GetModelNode( ModelNodeVehicle.VehicleNodeType.Body );
            // Moves the offset object to the negated local position of the body node: a body at
            // (0, 0.5, 1.2) gives an offset of (0, -0.5, -1.2).
            m_renderOffsetObject.transform.localPosition = -bodyNode.transform.localPosition;
            m_renderOffsetObject.transform.localRotation = Quaternion.identity;

            if( m_vehicle != null )
            {
                // Renderers are gathered from the whole object, so the array can include meshes
                // outside the render object.
                m_meshRenderers = m_vehicle.GetComponentsInChildren<MeshRenderer>();
            }
            else
            {
                m_meshRenderers = m_avatarVehicle.GetComponentsInChildren<MeshRenderer>();
            }
        }
        
        public void LateUpdateComponent()
        {
            // Wheel rolling and steering run every late update, but only while the object is
            // visible at the Small radius.
            if( m_visibilityComponent.IsVisible( GDVisibilityComponent.ERadius.Small ) )
            {
	            UpdateWheelRollingAndSteering( m_rollingTimeScale );
            }
        }
        
        //--------------------------------------------------------------------------------------------------------------
        public void StaggeredLateUpdate()
        {
            // The model node refresh uses the same Small-radius visibility gate, but on the
            // staggered schedule.
            if( m_visibilityComponent.IsVisible( GDVisibilityComponent.ERadius.Small ) )
            {
                UpdateModelNodes( false );
            }
        }

        //--------------------------------------------------------------------------------------------------------------
        public void OnResetToTransform( ref GenericTransform genTransform, ref GDContext context )
        {
            // The transform is copied first, so that UpdateModelNodes( true ) works from the new
            // pose.
            genTransform.CopyTo( transform );
            UpdateModelNodes( true );
        }

        //--------------------------------------------------------------------------------------------------------------
        public void SetRenderEnabled( bool enabled )
        {
            int modelNodeCount = m_vehicleModelNodes.Length;
            for( int i = 0; i < modelNodeCount; i++ )
            {
                // This applies to every node, including track wheels that were deactivated at
                // initialisation.
                m_vehicleModelNodes[ i ].SetRenderEnabled( enabled );
            }
        }

        //--------------------------------------------------------------------------------------------------------------
        public void OnModificationEnabled( GDModification modification )
        {
            // Only HideVehicle affects rendering here; other modifications are ignored.
            if( modification == GDModification.HideVehicle )
            {
                SetRenderEnabled( false );
            }
        }

        //--------------------------------------------------------------------------------------------------------------
        public void OnModificationDisabled( GDModification modification )
        {
            if( modification == GDModification.HideVehicle )
            {
                SetRenderEnabled( true );
            }
        }

        //--------------------------------------------------------------------------------------------------------------
        private int ModelNodeVehicleSort( ModelNodeVehicle nodeA, ModelNodeVehicle nodeB )
        {
            return nodeA.m_nodeType.CompareTo( nodeB.m_nodeType );
        }        

        //--------------------------------------------------------------------------------------------------------------
        private void UpdateModelNodes( bool reset )
        {
            // Avatar vehicles keep their nodes as they were initialised, because only full
            // vehicles are refreshed.
            if( m_vehicle == null ) { return; }

            int modelNodeCount = m_vehicleModelNodes.Length;
            for( int i = 0; i < modelNodeCount; i++ )
            {
                m_vehicleModelNodes[ i ].UpdateNode( reset );
            }
        }

        //--------------------------------------------------------------------------------------------------------------
        private void UpdateWheelRollingAndSteering( float timeScale )
        {
			if( m_vehicle == null ) { return; }

			VehicleSimulator vehicleSimulator = null;
			vehicleSimulator = m_vehicle.VehiclePhysics.VehicleSimulator;

			// Without a simulator, no wheel is touched this frame.
			if( vehicleSimulator != null )
			{
				// Control steering is converted from radians to degrees with its sign flipped: 0.5
				// rad becomes about -28.65 degrees.
				float steering = vehicleSimulator.Context.m_controlInput.m_steering * -Mathf.Rad2Deg;
				Vector3 upVec = m_self.CachedForward;

				int numModelNodes = m_vehicleModelNodes.Length;
				for( int i = 0; i < numModelNodes; i++ )
				{
					m_vehicleModelNodes[ i ].UpdateWheelRollingAndSteering( upVec, steering, timeScale );
				}
			}
        }

        //--------------------------------------------------------------------------------------------------------------
        private void UpdateVisibility()
        {
            if( m_self.Modifications == null ) { return; }

            bool bHideVehicle = m_self.Modifications.IsEnabled( GDModification.HideVehicle );
            if( !bHideVehicle )
            {
                SetRenderEnabled( true ); 
            }
            else
            {
                SetRenderEnabled( false ); 
            }
        }
    }
}
