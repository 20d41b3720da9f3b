/*
 * Links an entrant object to a PlayerFlow that LevelFlow creates when the component becomes valid.
 * It relays the object's update, level restart, custom event and destruction callbacks to that
 * flow. Vehicle events arrive through the public OnVehicle methods, which the proxy component on
 * the vehicle calls through the owner's PlayerFlow member. Each relay is skipped while no flow
 * exists. A state change travels as a component message: StartStartPlayerFlowStateChangeMessage
 * writes the state byte, the caller may append more data, and SendPlayerFlowStateChange sends it.
 * OnNetworkReceiveMessage reads the byte back and hands the rest of the reader to the flow.
 */
using Engine;
using Gameplay;
using Engine.Graphics;
namespace GameDesign
{
    public class GDPlayerFlowComponent : GDEntrantComponent
    {
        /// <summary>
        /// Values double as component network message types: StateChange is sent as message type 0
        /// and matched back in OnNetworkReceiveMessage.
        /// </summary>
        public enum ENetCommand
        {
            StateChange = 0
        }

        /// <summary>
        /// One step past the modification component's order, so this component is placed directly
        /// after it; both UpdateOrder and GetUpdateOrder report this value.
        /// </summary>
        static readonly int s_updateOrder = GDModificationComponent.UpdateOrder + 1;

        PlayerFlow m_playerFlow;

        public static int UpdateOrder { get { return s_updateOrder; } }

        public PlayerFlow PlayerFlow { get { return m_playerFlow; } }
        /// <summary>
        /// When no flow exists, these properties return Invalid and null instead of throwing.
        /// </summary>
        public EPlayerFlowState CurrentState { get { return ( m_playerFlow != null ) ? m_playerFlow.CurrentState : EPlayerFlowState.Invalid; } }
        public CameraLogic PlayerCameraLogic { get { return ( m_playerFlow != null ) ? m_playerFlow.PlayerCameraLogic : null; } }
        public PostProcessLogic PlayerPostProcessLogic { get { return ( m_playerFlow != null ) ? m_playerFlow.PlayerPostProcessLogic : null; } }

        //--------------------------------------------------------------------------------------------------------------
        public override int GetUpdateOrder()
        {
            return s_updateOrder;
        }

        //--------------------------------------------------------------------------------------------------------------
        public override void InitialiseComponent( GDObject self )
        {
            base.InitialiseComponent( self );
            // These subscriptions are made at initialisation, but the flow is only created later
            // in OnBecomeValid, so the handlers can run while m_playerFlow is still null.
            self.OnUpdateComponent += UpdateComponent;
            self.OnRestartLevelFlow += OnRestartLevelFlow;
            self.OnOnCustomEventTriggered += OnCustomEventTriggered;
            self.OnObjectDestroyed += OnDestroyObject;
        }

        //--------------------------------------------------------------------------------------------------------------
        public void UpdateComponent()
        {
            if( m_playerFlow != null )
            {
                m_playerFlow.Update();
            }
        }

        //--------------------------------------------------------------------------------------------------------------
        public void OnRestartLevelFlow()
        {
            if( m_playerFlow != null )
            {
                m_playerFlow.Restart();
            }
        }

        //--------------------------------------------------------------------------------------------------------------
        public void OnCustomEventTriggered( GDActionCustomEvent.ECustomEvent type, ref GDContext context )
        {
            if( m_playerFlow != null )
            {
                m_playerFlow.OnCustomEventTriggered( type, ref context );
            }
        }

        //--------------------------------------------------------------------------------------------------------------
        public override void OnBecomeValid()
        {
            // The flow may be null. Every forwarding method checks for null.
            m_playerFlow = LevelFlow.Instance().CreatePlayerFlow( this );
            if( m_playerFlow != null )
            {
                // Initialise is called before Start on each newly created flow.
                m_playerFlow.Initialise();
                m_playerFlow.Start();
            }
        }

        //--------------------------------------------------------------------------------------------------------------
        public void OnVehicleBecomesValid()
        {
            if( m_playerFlow != null )
            {
                m_playerFlow.OnVehicleBecomesValid();
            }
        }

        //--------------------------------------------------------------------------------------------------------------
        public void RequestFinish( bool generateFakeScore = false )
        {
            if( m_playerFlow != null )
            {
                // generateFakeScore defaults to false, and the proxy component always passes
                // false.
                m_playerFlow.RequestFinish( generateFakeScore );
            }
        }

        //--------------------------------------------------------------------------------------------------------------
        public void OnVehicleDestroyed( GDStatusChangeType statusChangeType, ref GDContext context )
        {
            if( m_playerFlow != null )
            {
                m_playerFlow.OnVehicleDestroyed( statusChangeType, ref context );
            }
        }

        //--------------------------------------------------------------------------------------------------------------
        public void OnVehicleCustomEventTriggered( GDActionCustomEvent.ECustomEvent type, ref GDContext context )
        {
            if( m_playerFlow != null )
            {
                m_playerFlow.OnCustomEventTriggered( type, ref context );
            }

            // The event reaches this player's flow first and then the level flow, so both see
            // custom events raised on the vehicle; the level flow is fetched and null-checked on
            // its own.
            LevelFlow levelFlow = LevelFlow.Instance();
            if( levelFlow!=null )
            {
                levelFlow.OnCustomEventTriggered( type, ref context );
            }
        }

        //--------------------------------------------------------------------------------------------------------------
        public void OnDestroyObject( GDStatusChangeType statusChangeType, ref GDContext context )
        {
            if( m_playerFlow != null )
            {
                // This handler and OnDestroyComponent both end the flow, so the flow is shut down
                // whichever path destroys the object.
                m_playerFlow.OnDestroy();
            }
        }

        //--------------------------------------------------------------------------------------------------------------
        public override void OnDestroyComponent()
        {
            base.OnDestroyComponent();
            // A flow already destroyed with the object's Destroyed status is destroyed again
            // harmlessly: the camera manager no longer holds its logics.
            if( m_playerFlow != null )
            {
                m_playerFlow.OnDestroy();
            }
        }

        //--------------------------------------------------------------------------------------------------------------
        public override void OnNetworkReceiveMessage( uint messageType, NetworkUtils.Reader reader )
        {
            base.OnNetworkReceiveMessage( messageType, reader );
            // A message type other than StateChange matches no case and is ignored here, after the
            // base class has seen it.
            ENetCommand command = ( ENetCommand )( messageType );
            switch( command )
            {
                case ENetCommand.StateChange:
                {
                    // The state byte is read whether or not a flow exists; when there is a flow,
                    // it gets the reader positioned just after that byte, so it can read any extra
                    // payload.
                    EPlayerFlowState newState = ( EPlayerFlowState )( reader.ReadByte() );
                    if( m_playerFlow != null )
                    {
                        m_playerFlow.OnReceivePlayerFlowStateChange( newState, reader );
                    }
                }
                break;
            }
        }

        //--------------------------------------------------------------------------------------------------------------
        public NetworkUtils.Writer StartStartPlayerFlowStateChangeMessage( EPlayerFlowState newState )
        {
            // Returns null for objects without networking, so callers must check the writer before
            // appending to it or sending it.
            if( m_self.Networking != null )
            {
                NetworkUtils.Writer writer = m_self.Networking.StartComponentMessage( this, ( uint )ENetCommand.StateChange );
                // The state is written as a single byte, so EPlayerFlowState values must fit in 0
                // to 255 to survive the cast back in OnNetworkReceiveMessage.
                writer.Write( ( byte )( newState ) );
                return writer;
            }
            return null;
        }

        //--------------------------------------------------------------------------------------------------------------
        public void SendPlayerFlowStateChange( NetworkUtils.Writer writer )
        {
            // Does nothing for objects without networking; it pairs with the writer returned by
            // StartStartPlayerFlowStateChangeMessage.
            if( m_self.Networking != null )
            {
                m_self.Networking.SendToComponent( writer, 0 );
            }
        }
    }
}
