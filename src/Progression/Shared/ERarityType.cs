/*
 * Ranks reward rarity from Common at zero up to Legendary at three.
 */
namespace Progression.Shared
{
    public enum ERarityType
    {
        Common = 0,
        Rare = 1,
        Epic = 2,
        Legendary = 3,
    }
}
