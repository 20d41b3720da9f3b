/*
 * Timed track-boost asset whose duration can be overwritten at runtime; the change applies to
 * every instance holding this asset.
 */
using UnityEngine;

using Engine;

namespace GameDesign
{
    public class GDStateTrackBoosting : GDStateTimed
    {
        public override GDStateInstance CreateInstance(GDObject owner)
        {
            return new GDStateTrackBoostingInstance(this, owner);
        }

        public void OverrideStateDuration(float duration)
        {
            m_duration = duration;
        }
    }
}
