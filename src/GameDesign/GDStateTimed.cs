using UnityEngine;

namespace GameDesign
{
    /// <summary>
    /// Base timed state: the asset holds duration, refresh rule and expire/remove actions.
    /// </summary>
    public class GDStateTimed : GDState
    {
        public enum ERefreshMode
        {
            /// <summary>
            /// RefreshDuration restarts the timer on reactivation; KeepCurrentDuration leaves the
            /// remaining time.
            /// </summary>
            RefreshDuration = 0,
            KeepCurrentDuration
        }

        [SerializeField] private ERefreshMode m_refreshBehaviour = ERefreshMode.RefreshDuration; // What to do when ActivateState is called and the target state is already active and has a Timer set.

        /// <summary>
        /// Protected so subclasses can override it from their trigger, as the boost states do.
        /// </summary>
        [SerializeField] protected float m_duration = 5.0f; // Duration until removal. (0 == infinite).
        [SerializeField] private GDActionArray m_onExpire;
        [SerializeField] private GDActionArray m_onRemoved;

        // ========= Properties =========
        public ERefreshMode RefreshBehaviour { get { return m_refreshBehaviour; } }

        public float Duration { get { return m_duration; } }

        public GDActionArray OnExpire
        {
            get { return m_onExpire; }
        }

        public GDActionArray OnRemoved
        {
            get { return m_onRemoved; }
        }

        // ========= GDState ========= 
        public override GDStateInstance CreateInstance(GDObject owner)
        {
            return new GDStateTimedInstance(this, owner);
        }
    }
}
