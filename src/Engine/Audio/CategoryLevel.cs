/*
 * Ordered levels from Off (0) up to Optional (3).
 */
namespace Engine.Audio
{
    public enum CategoryLevel : int
    {
        Off = 0,
        Vital = 1,
        Important = 2,
        Optional = 3,
    }
}
