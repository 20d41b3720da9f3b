/*
 * Base class for one state of the level flow. Each hook is empty by default, transitions are
 * host-controlled unless a subclass overrides IsTransitionControlledByHost, and a finish request
 * moves the flow to Finishing only on the host.
 */
using GameDesign;
using Engine;

namespace Gameplay
{
    public class LevelFlowState
    {
        protected LevelFlow         m_levelFlow;

        public LevelFlowState(LevelFlow levelFlow)
        {
            m_levelFlow = levelFlow;
        }

        public bool IsHost
        {
            get { return m_levelFlow.System.IsHost; }
        }

        public bool IsNetworkActive
        {
            get { return m_levelFlow.System.IsNetworkActive; }
        }

        /// <summary>
        /// Returning false lets a client request leaving this state on its own, and LevelFlow does
        /// not broadcast such a change.
        /// </summary>
        public virtual bool IsTransitionControlledByHost()
        {
            return true;
        }

        public virtual void OnEnter(NetworkUtils.Reader activationParameters)
        {
        }

        public virtual void OnUpdate()
        {
        }

        public virtual void OnLeave()
        {
        }

        public virtual void OnCancelled()
        {
        }

        public virtual void OnRequestFinish()
        {
            if (IsHost)
            {
                m_levelFlow.RequestStateChange(ELevelFlowState.Finishing);
            }
        }

        public virtual void OnCustomEventTriggered(GDActionCustomEvent.ECustomEvent type, ref GDContext context)
        {
        }

        protected void ActivateOvertime()
        {
        }

        protected void ActivateOvertimeInternal()
        {
        }
    }
}
