using UnityEngine;

namespace GameDesign
{
    /// <summary>
    /// A scripting component class for connecting objects.
    /// </summary>
    [DisallowMultipleComponent]
    public class GDLinkedObjectsComponent : GDComponent
    {
        /// <summary>
        /// The collection of linked objects.
        /// </summary>
        [SerializeField]
        private GDObjectArray m_linkedObjects = new GDObjectArray(1);

        /// <summary>
        /// Collection of linked objects.
        /// </summary>
        public GDObjectArray LinkedObjects
        {
            get { return this.m_linkedObjects; }
        }

        /// <summary>
        /// Initialise the GDComponent, sub-classed components should override this to perform what they need to last after all initialisation is complete.
        /// </summary>
        /// <param name="self">GDObject we're being called to initialise as part of.</param>
        public override void InitialiseComponent(GDObject self)
        {
            base.InitialiseComponent(self);

            if (this.m_self != null && this.m_linkedObjects.Length > 0)
            {
                // The whole serialized array is passed, including any empty slots.
                this.m_self.AddLinkedObjects(this.m_linkedObjects.Array);
            }
        }
    }
}
