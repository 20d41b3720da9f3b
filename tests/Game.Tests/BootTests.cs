using System.Collections.Generic;
using Engine;
using Steamworks;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The boot, from the start as the engine player runs it: BootController's store check, then
    /// the root scene and the game manager with every module registered.
    /// </summary>
    [Collection("Engine")]
    public class BootTests
    {
        /// <summary>
        /// True makes the store check ask for a relaunch from the store, so the boot must stop in
        /// its first frame before any game manager exists.
        /// </summary>
        [Fact]
        public void BootQuitsAtTheStoreCheckWhenTheGameMustBeRelaunchedFromTheStore()
        {
            EngineLoop.Reset();
            SteamAPI.StandInStoreCheck(true);

            // Boot runs at most the given number of frames; a result of 1 shows the store check
            // ended the loop at once.
            int frames = EnginePlayer.Boot(100);

            Assert.Equal(1, frames);
            Assert.False(EngineLoop.IsRunning);
            Assert.Null(GameManager.Instance());
        }

        [Fact]
        public void BootPastTheStoreCheckStartsTheGameManagerWithItsModules()
        {
            EngineLoop.Reset();
            SteamAPI.StandInStoreCheck(false);
            List<string> errors = new List<string>();
            Application.LogCallback onLog = (condition, stackTrace, type) =>
            {
                if (type == LogType.Exception || type == LogType.Error)
                    errors.Add(condition);
            };
            Application.logMessageReceived += onLog;
            try
            {
                EnginePlayer.Boot(30);
            }
            finally
            {
                Application.logMessageReceived -= onLog;
                // Put back to true, as StartGame also leaves it, so a later boot only gets past
                // the check when it asks to.
                SteamAPI.StandInStoreCheck(true);
            }

            Assert.True(EngineLoop.IsRunning);
            Assert.NotNull(GameManager.Instance());
            Assert.NotNull(GameManager.Instance().GetGameModule<Steam.SteamModule>());
            Assert.IsType<GameStateBoot>(GameStateManager.Instance().GetCurrentGameState());
            Assert.Empty(errors);
            // Quitting takes effect on the next frame, which destroys the game manager.
            Application.Quit();
            EngineLoop.RunFrame();
            Assert.Null(GameManager.Instance());
        }
    }
}
