/*
 * Timed pad-boost asset whose duration can be overwritten at runtime; the change applies to every
 * instance holding this asset.
 */
using UnityEngine;

using Engine;

namespace GameDesign
{
    public class GDStatePadBoosting : GDStateTimed
    {
        public override GDStateInstance CreateInstance(GDObject owner)
        {
            return new GDStatePadBoostingInstance(this, owner);
        }

        public void OverrideStateDuration(float duration)
        {
            m_duration = duration;
        }
    }
}
