using System.Collections.Generic;
using System.Linq;
using Engine;
using Gameplay;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// A level played from the start: a local game launched from the frontend's lobby, through
    /// the game's loading and spawning states into play, and what play does on the way.
    /// </summary>
    [Collection("Engine")]
    public class LevelPlayTests
    {
        [Fact]
        public void ALocalGameLaunchedFromTheLobbysChoiceLoadsSpawnsTheVehiclesOnTheirGridAndPlays()
        {
            using (TestLevel level = new TestLevel())
            {
                level.WithVehicle().Start();
                List<string> states = new List<string>();
                foreach (GameState state in new GameState[] { GameStateLoadingLevel.Instance(), GameStateSpawnVehicles.Instance(), GameStateLevel.Instance() })
                {
                    state.OnAfterFinishedActivating += () => states.Add(state.GetName());
                }

                level.Launch(EGameMode.Race, false, 4);
                TestLevel.RunUntilLevelFlowIn(ELevelFlowState.Playing);

                Assert.Equal(new[] { "GameStateLoadingLevel", "GameStateSpawnVehicles", "GameStateLevel" }, states);
                EntrantSystem entrants = EntrantSystem.Instance();
                Assert.Equal(4, entrants.GetEntrantCount());
                Assert.Equal(new[] { 0f, 10f, 20f, 30f }, Enumerable.Range(0, 4).Select(i => entrants.GetEntrant(i).Vehicle.transform.position.x).OrderBy(x => x));
                Assert.All(Enumerable.Range(0, 4), i => Assert.Equal(0f, entrants.GetEntrant(i).Vehicle.transform.position.z));
                Assert.Same(Player.PersonaManager.Instance().LocalLeadPersona, entrants.LocalLeadEntrant.Persona);
                Assert.Empty(level.Game.Errors);
            }
        }
    }
}
