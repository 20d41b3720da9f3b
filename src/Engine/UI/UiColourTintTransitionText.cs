/*
 * Tints a UiText by selection state, the same way the image variant tints a Graphic. Set chooses
 * the state colour, swaps in the selectable's text override colour when IsStateOverride is set,
 * applies colorMultiplier, and cross-fades over fadeDuration unless instant is true.
 */
namespace Engine.UI
{
    using UnityEngine;
    using UnityEngine.UI;
	
	public class UiColourTintTransitionText : UiColourTintTransition
	{
        [SerializeField]
        private UiText m_text = null;

        public UiColourTintTransitionText()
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
            // Stays black for any state the switch does not list.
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
                // The text override colour still goes through the multiplier below.
                tintColor = item.StateOverrideTextColour;
            }

            tintColor *= m_colour.colorMultiplier;
		    // The fade ignores time scale and also fades alpha; instant uses zero duration.
		    m_text.CrossFadeColor(tintColor, instant ? 0.0f : m_colour.fadeDuration, true, true);
        }
    }
}
