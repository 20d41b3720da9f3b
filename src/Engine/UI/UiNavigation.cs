using System;

namespace Engine.UI
{
    /// <summary>
    /// How a UiSelectable finds its neighbours: by direction among the page's selectables along the
    /// flagged axes, or through the four explicit neighbours.
    /// </summary>
    [Serializable]
    public struct UiNavigation
    {
        /// <summary>
        /// Horizontal and Vertical are bits tested with a mask; Automatic holds both.
        /// </summary>
        [Flags]
        public enum Mode
        {
            None = 0,
            Horizontal = 1,
            Vertical = 2,
            Automatic = 3,
            Explicit = 4,
        }

        public Mode mode;
        public UiSelectable selectOnUp;
        public UiSelectable selectOnDown;
        public UiSelectable selectOnLeft;
        public UiSelectable selectOnRight;

        public static UiNavigation defaultNavigation
        {
            get
            {
                UiNavigation navigation = new UiNavigation();
                navigation.mode = Mode.Automatic;
                return navigation;
            }
        }
    }
}
