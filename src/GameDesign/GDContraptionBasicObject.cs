/*
 * Contraption that reports itself as an abstract object and has no owning entrant, since it
 * returns null as its network owner.
 */
using UnityEngine;
using Engine;
using Gameplay;

namespace GameDesign
{
    public class GDContraptionBasicObject : GDContraptionObject
    {
        // -----------------------------------------------------------

        //
        // Overridden GDObject Methods
        //
        public override GDObjectCategory GetObjectCategory()
        {
            return GDObjectCategory.AbstractObject;
        }

        protected override GDEntrantObject GetNetworkOwnerEntrant()
        {
            return null;
        }
    }
}
