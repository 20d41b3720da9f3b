using System;
using System.Collections.Generic;

namespace Multiplayer
{
    public interface IServerBrowserProvider
    {
        /// <summary>
        /// Polls on all of the available systems to find out if broadcasted games have been received
        /// </summary>
        void Update(float time);

        /// <summary>
        /// Starts Advertising that a game is running that a client can connect to on the default port with an optional description
        /// </summary>
        /// <returns>True if advertising is started, False otherwise</returns>
        bool StartAdvertisingGame(string host, string description, string gameType);

        /// <summary>
        /// Stop Advertising that a game is being run
        /// </summary>
        void StopAdvertisingGame();

        /// <summary>
        /// Starts searching for games of the specific type
        /// </summary>
        /// <param name="gameType">Type of game to search for</param>
        /// <returns>True if searching is started, False otherwise</returns>
        bool StartGameSearch(string gameType);

        /// <summary>
        /// Stops searching for games
        /// </summary>
        void StopGameSearch();

        /// <summary>
        /// Updates the advertising data being sent out. Should be called at least once every minute
        /// </summary>
        /// <param name="gameInfo">The information to send out</param>
        void UpdateBroadcastData(string gameInfo);

        /// <summary>
        /// Returns true if the server browser providers are running (advertising or searching), false otherwise.
        /// </summary>
        /// <returns>True if advertising or searching, false otherwise</returns>
        bool IsRunning();

        /// <summary>
        /// Returns the games that have been advertised for clients to connect to.
        /// </summary>
        /// <returns>List of IAvailableGames</returns>
        List<IAvailableGame> GetAvailableGames();
    }
}
