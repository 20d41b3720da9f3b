/*
 * Holds a constrained flag and tells subscribers when it changes. The constructor stores the
 * newest instance for Instance() to return. ConstrainedStatusChanged sets IsConstrained, then
 * raises OnConstrainedStatusChanged with that value if anything is subscribed.
 */
using UnityEngine;

namespace Engine
{
    public class ProcessLifetimeManager : GameModule
    {
        static ProcessLifetimeManager s_instance = null;

        public ProcessLifetimeManager ()
        {
            s_instance = this;
        }

        public static ProcessLifetimeManager Instance()
        {
            return s_instance;
        }
        
        public delegate void OnConstrainedStatusChangedDelegate(bool constrained);
        public event OnConstrainedStatusChangedDelegate OnConstrainedStatusChanged;
        public bool IsConstrained
        {
            get;
            private set;
        }

        void ConstrainedStatusChanged(bool isConstrained)
        {
            IsConstrained = isConstrained;

            if(OnConstrainedStatusChanged != null)
            {
                OnConstrainedStatusChanged( IsConstrained );
            }
        }

        public override void Initialise()
        {
        }
    }
}
