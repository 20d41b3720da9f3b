/*
 * Keyboard keys that have custom UI icons, used to choose which icon to show for a key.
 */
using Engine;

namespace Engine.UI
{
    public enum UiCustomIconsKeyboardKeys
    {
        /// <summary>
        /// Unkown_Wildcard is 0, so an unset value reads as it; Blank is 1.
        /// </summary>
        Unkown_Wildcard,

        Blank,
        num_0,
        num_9,
        Backspace,
        LCtrl,
        Delete,
        Arrow_Down,
        End,
        Enter,
        Esc,
        F1,
        F2,
        F3,
        F4,
        F5,
        F6,
        F7,
        F8,
        F9,
        F10,
        F11,
        F12,
        Home,
        Arrow_Left,
        Arrow_Right,
        LShift,
        RShift,
        Spacebar,
        Tab,
        Arrow_Up,
        RCtrl,
        CapsLock,
        Alt,
        Ins,
        PageUp,
        PageDown,
        PrintScreen,
        ScrollLock,
        Break,
        NumberLock
    }
}
