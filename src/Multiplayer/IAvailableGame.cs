namespace Multiplayer
{
    /// <summary>
    /// This is a discovered game as reported by a server browser provider.
    /// </summary>
    public interface IAvailableGame
    {
        /// <summary>
        /// Gets the host string of this game
        /// </summary>
        string Host
        {
            get;
        }
        /// <summary>
        /// Gets the verbose description of this game
        /// </summary>
        string Description
        {
            get;
        }
    }
}
