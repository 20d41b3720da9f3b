/*
 * Abstract base for colour FX that never reports itself as playing.
 */
namespace GameDesign
{
    using UnityEngine;
    using Engine;

    public abstract class GDColourFX : GDFX
    {
        [SerializeField]
        GDObjectSelectorSingle m_useColourFromObjectType = GDObjectSelectorSingle.Owner;

        public override bool IsPlaying
        {
            get { return false; }
        }

        /// <summary>
        /// Selects an object through the owner's context, then returns that object's owning
        /// entrant. Returns null when there is no owner or the selection finds nothing.
        /// </summary>
        protected GDEntrantObject GetEntrantFromObjectSelector()
        {
            GDEntrantObject playerSource = null;
            if (m_ownerObject != null)
            {
                GDObject objSource = m_ownerObject.Context.SelectObject(m_useColourFromObjectType);
                if (objSource != null)
                {
                    playerSource = objSource.Context.Owner;
                }
            }
            return playerSource;
        }
    }
}
