/*
 * An abstract base for components that recolour something when the UiSelectable on the same
 * GameObject changes state. Awake registers with that selectable, and OnDestroy unregisters. Set
 * receives the selectable and its state; the base version does nothing.
 */
namespace Engine.UI
{
    using UnityEngine;
    using UnityEngine.UI;

    [RequireComponent(typeof(UiSelectable))]
    public abstract class UiColourTintTransition : UiControl
    {
        [SerializeField]
        protected ColorBlock m_colour = ColorBlock.defaultColorBlock;
        protected UiSelectable m_selectableComponent = null;

        public override void Awake()
        {
            base.Awake();
            m_selectableComponent = gameObject.GetComponent<UiSelectable>();
            if (m_selectableComponent != null)
            {
                m_selectableComponent.RegisterColourTintTransition(this);
            }
        }

        public override void OnDestroy()
        {
            if (m_selectableComponent != null)
            {
                m_selectableComponent.UnregisterColourTintTransition(this);
            }
            m_selectableComponent = null;
            base.OnDestroy();
        }

        public virtual void Set(UiSelectable item, UiSelectable.SelectionState state, bool instant)
        {
        }
    }
}
