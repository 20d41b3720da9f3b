/*
 * Timed state asset holding an animation curve, by default falling linearly from 1 at time 0 to 0
 * at time 1. Each activation gets a GDStateLingeringInstance.
 */
using UnityEngine;

namespace GameDesign
{
    public class GDStateLingering : GDStateTimed
    {
        [SerializeField] private AnimationCurve m_modificationTween = AnimationCurve.Linear(0.0f, 1.0f, 1.0f, 0.0f);

        public AnimationCurve ModificationTween
        {
            get { return m_modificationTween; }
        }

        // ========= GDState =========
        public override GDStateInstance CreateInstance(GDObject owner)
        {
            return new GDStateLingeringInstance(this, owner);
        }
    }
}
