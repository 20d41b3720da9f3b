/*
 * Controller button and stick icons. Unknown is 0 and the default, and the D-pad, L3 and R3 each
 * come as a whole, as an axis and as single directions.
 */
namespace Engine.UI
{
    public enum UiInputIcons
    {
        Unknown,
        A,
        B,
        X,
        Y,
        LB,
        RB,
        LT,
        RT,  
        Start,
        Back,
        Dpad,
        Dpad_Horizontal,
        Dpad_Left,
        Dpad_Right,
        Dpad_Vertical,
        Dpad_Up,
        Dpad_Down,
        L3,
        L3_Horizontal,
        L3_Left,
        L3_Right,
        L3_Vertical,
        L3_Up,
        L3_Down,
        R3,
        R3_Horizontal,
        R3_Left,
        R3_Right,
        R3_Vertical,
        R3_Up,
        R3_Down,
    }
}
