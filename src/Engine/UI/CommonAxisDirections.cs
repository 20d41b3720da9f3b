/*
 * Sign of movement along a UI axis; Positive is 0 and so the default.
 */
namespace Engine.UI
{
    public enum CommonAxisDirections
    {
        Positive,
        Negative,
    }
}
