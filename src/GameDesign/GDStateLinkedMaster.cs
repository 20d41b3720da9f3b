/*
 * Asset for the owner side of a linked pair. It names the slave state its instances place on their
 * target and creates a GDStateLinkedMasterInstance for each activation.
 */
using UnityEngine;

using Engine;

namespace GameDesign
{
    public class GDStateLinkedMaster : GDState
    {
        [SerializeField] private GDStateLinkedSlave m_slaveState;

        public GDStateLinkedSlave SlaveState
        {
            get{return m_slaveState;}
        }

        // ========= GDState =========
        public override GDStateInstance CreateInstance(GDObject owner)
        {
            return new GDStateLinkedMasterInstance(this, owner);
        }
    }
}
