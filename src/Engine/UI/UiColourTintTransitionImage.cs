/*
 * Tints a UI Graphic by selection state using the inherited colour block. Set picks the colour for
 * the state, replaces it with the selectable's image override colour when IsStateOverride is set,
 * multiplies by colorMultiplier, and cross-fades over fadeDuration, or instantly when asked.
 */
namespace Engine.UI
{
    using UnityEngine;
    using UnityEngine.UI;
	
	public class UiColourTintTransitionImage : UiColourTintTransition
	{
        [SerializeField]
        private Graphic m_image = null;

        public UiColourTintTransitionImage()
        {
        }

        public override void Awake()
        {
            base.Awake();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
        }

        public override void Set(UiSelectable item, UiSelectable.SelectionState state, bool instant)
        {
            // Black is left for any state the switch does not list.
            var tintColor = Color.black;
            switch (state)
            {
                case UiSelectable.SelectionState.Normal:
			        tintColor = m_colour.normalColor;
                    break;
                case UiSelectable.SelectionState.Highlighted:
			        tintColor = m_colour.highlightedColor;
                    break;
                case UiSelectable.SelectionState.Pressed:
			        tintColor = m_colour.pressedColor;
                    break;
                case UiSelectable.SelectionState.Disabled:
			        tintColor = m_colour.disabledColor;
                    break;
            }

            if (item.IsStateOverride)
            {
                // The override replaces the state colour before the multiplier, so the multiplier
                // still applies to it.
                tintColor = item.StateOverrideImageColour;
            }

            tintColor *= m_colour.colorMultiplier;
		    // The two true arguments make the fade ignore time scale and include alpha.
		    m_image.CrossFadeColor(tintColor, instant ? 0.0f : m_colour.fadeDuration, true, true);
        }
    }
}
