/*
 * Asset for the target side of a linked pair. It names the master state that instances remove from
 * their master when the link breaks, and it creates a GDStateLinkedSlaveInstance for each
 * activation.
 */
using UnityEngine;

using Engine;

namespace GameDesign
{
    public class GDStateLinkedSlave : GDState
    {
        [SerializeField] private GDStateLinkedMaster m_masterState;

        public GDStateLinkedMaster MasterState
        {
            get{return m_masterState;}
        }

        // ========= GDState =========
        public override GDStateInstance CreateInstance(GDObject owner)
        {
            return new GDStateLinkedSlaveInstance(this, owner);
        }
    }
}
