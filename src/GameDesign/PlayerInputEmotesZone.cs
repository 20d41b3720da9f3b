/*
 * Four emote input zones, First through Fourth, valued 0 to 3.
 */
namespace GameDesign
{
    public enum PlayerInputEmotesZone
    {
        First,
        Second,
        Third,
        Fourth
    }
}
