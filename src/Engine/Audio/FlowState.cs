using GameDesign;

namespace Engine.Audio
{
	// State Events are the new way to go...
	// However, we may need to keep access to switch group only events for legacy purposes...
    public class FlowState
    {
        /// <summary>
        /// One flow state pairs its type with the sound event that plays for it.
        /// </summary>
        public FlowType                                             m_type = FlowType.None;
        public SoundEvent                                           m_soundEvent = new SoundEvent();
    }
}
