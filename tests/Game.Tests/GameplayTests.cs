using System;
using System.Reflection;
using Engine;
using Gameplay;
using Gameplay.Progression;
using Player;
using Progression;
using Progression.Shared;
using Tutorials;
using UI;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The gameplay's own jobs (src/Gameplay, src/Player, src/Progression, src/Tutorials): a
    /// player's progression through levels, coins, unlocks and boxes, and the tutorial's stages,
    /// run on the game assets as the asset scene hands them in.
    /// </summary>
    [Collection("Engine")]
    public class GameplayTests
    {
        private const int c_unlockPrice = 40;
        private const int c_duplicateValue = 5;

        private readonly ProgressionProperties m_progressionProperties;
        private readonly PlayerTitleDescription m_title;
        private readonly ProgressionSystem m_progression;

        public GameplayTests()
        {
            EngineLoop.Reset();

            // The progression asset: three levels of 100, 200 and 300 XP, a box holds one prize,
            // a common unlock costs 40 coins and is worth 5 when drawn again.
            m_progressionProperties = ScriptableObject.CreateInstance<ProgressionProperties>();
            IntArray xpRequired = new IntArray(3);
            xpRequired[0] = 100;
            xpRequired[1] = 200;
            xpRequired[2] = 300;
            SetSerializedField(m_progressionProperties, "m_xpRequiredArray", xpRequired);
            int rarityCount = Enum.GetValues(typeof(ERarityType)).Length;
            int[] prices = new int[rarityCount];
            int[] duplicateValues = new int[rarityCount];
            prices[(int)ERarityType.Common] = c_unlockPrice;
            duplicateValues[(int)ERarityType.Common] = c_duplicateValue;
            SetSerializedField(m_progressionProperties.RewardData, "m_unlockCostPerRarity", prices);
            SetSerializedField(m_progressionProperties.RewardData, "m_duplicateValuePerRarity", duplicateValues);
            m_progressionProperties.RewardData.PrizesPerBox = 1;

            m_title = ScriptableObject.CreateInstance<PlayerTitleDescription>();
            m_title.name = "UnlockDescriptionTitleChampion";
            m_title.m_rarityType = ERarityType.Common;
            m_title.m_valid = true;
            m_title.m_nameLocTag = "lng_title_champion";
            m_title.m_titleLocTag = "lng_title_champion";

            LoadGameAssets(m_progressionProperties, m_title,
                ScriptableObject.CreateInstance<AIProperties>(),
                ScriptableObject.CreateInstance<CommonVehicleProperties>());

            m_progression = new ProgressionSystem();
            m_progression.Initialise();
            new VehicleLoaderModule().Initialise();
        }

        /// <summary>
        /// Sets a serialized field, as the engine does when it loads an asset.
        /// </summary>
        private static void SetSerializedField(object target, string name, object value)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null)
                {
                    field.SetValue(target, value);
                    return;
                }
            }
            throw new ArgumentException("no field " + name);
        }

        /// <summary>
        /// The game asset scene with its loader holding these assets, loaded.
        /// </summary>
        private static void LoadGameAssets(params ScriptableObject[] assets)
        {
            GameAssetSystem assetSystem = new GameAssetSystem();
            assetSystem.Initialise();
            GameAssetSystem.SetGameAssetsScene("GameAssets");
            GameAssetLoaderComponent loader = new GameObject("GameAssetLoader").AddComponent<GameAssetLoaderComponent>();
            SetSerializedField(loader, "m_assets", assets);
            assetSystem.OnSceneLoaded("GameAssets");
        }

        /// <summary>
        /// A local player besides the lead, with its starting progression.
        /// </summary>
        private static Persona NewLocalPlayer()
        {
            return new Persona(new Player.PlatformID("76561190000000001"), true, -1, false);
        }

        [Fact]
        public void XpAwardedTakesThePlayerUpTheLevelsAndPastTheLastIntoPrestige()
        {
            Persona player = NewLocalPlayer();
            DAOPlayerProgression progression = player.GetDAO<DAOPlayerProgression>();

            m_progression.Award(player, new ProgressionSystem.AwardDescription(ProgressionSystem.AwardType.XP, 650, ProgressionSystem.AwardReason.Match), true);

            Assert.Equal(1, (int)progression.Prestige);
            Assert.Equal(1, (int)progression.Level);
            Assert.Equal(50, (int)progression.XP);
            Assert.Equal(3, (int)progression.Boxes);
        }

        [Fact]
        public void BuyingAnUnlockPaysItsPriceAndGivesIt()
        {
            Persona player = NewLocalPlayer();
            DAOPlayerProgression progression = player.GetDAO<DAOPlayerProgression>();
            progression.Duplicates = 100;

            Assert.True(m_progression.BuyUnlock(player, m_title));

            Assert.Equal(100 - c_unlockPrice, (int)progression.Duplicates);
            Assert.True(player.GetDAO<DAOPlayerUnlocks>().HasUnlock(m_title));
        }

        [Fact]
        public void AnUnlockCostingMoreThanTheCoinsHeldIsNotSold()
        {
            Persona player = NewLocalPlayer();
            DAOPlayerProgression progression = player.GetDAO<DAOPlayerProgression>();
            progression.Duplicates = c_unlockPrice - 1;

            Assert.False(m_progression.BuyUnlock(player, m_title));

            Assert.Equal(c_unlockPrice - 1, (int)progression.Duplicates);
            Assert.False(player.GetDAO<DAOPlayerUnlocks>().HasUnlock(m_title));
        }

        [Fact]
        public void ABoxGivesItsPrizeAndAPrizeAlreadyOwnedAsItsValueInCoins()
        {
            Persona player = NewLocalPlayer();
            DAOPlayerProgression progression = player.GetDAO<DAOPlayerProgression>();
            progression.Boxes = 2;

            m_progression.GenerateAndConsumeABox(player);
            Assert.True(player.GetDAO<DAOPlayerUnlocks>().HasUnlock(m_title));
            Assert.Equal(0, (int)progression.Duplicates);

            m_progression.GenerateAndConsumeABox(player);
            Assert.Equal(0, (int)progression.Boxes);
            Assert.Equal(c_duplicateValue, (int)progression.Duplicates);
        }

        private static TutorialModule StartTutorialWithLeadPlayer(bool tutorialComplete)
        {
            new Steam.SteamModule();
            PersonaManager personaManager = new PersonaManager();
            personaManager.Initialise();
            Persona lead = personaManager.NewLeadPersona(new Player.PlatformID("76561190000000002"), null);
            lead.GetDAO<DAOPlayerProgression>().TutorialComplete = tutorialComplete;

            TutorialModule tutorial = new TutorialModule();
            tutorial.Initialise();
            return tutorial;
        }

        [Fact]
        public void TheTutorialWaitsForTheLeadPlayerThenOpensWithTheRaceSetup()
        {
            TutorialModule tutorial = StartTutorialWithLeadPlayer(false);

            tutorial.Update();
            Assert.Equal(TutorialModule.ETutorialStage.PlayerInitialised, tutorial.GetCurrentTutorialStageId());
            tutorial.Update();
            tutorial.Update();
            Assert.Equal(TutorialModule.ETutorialStage.RaceSetup, tutorial.GetCurrentTutorialStageId());
        }

        [Fact]
        public void APlayerWhoFinishedTheTutorialSkipsStraightToItsEnd()
        {
            TutorialModule tutorial = StartTutorialWithLeadPlayer(true);

            tutorial.Update();
            tutorial.Update();

            Assert.Equal(TutorialModule.ETutorialStage.Complete, tutorial.GetCurrentTutorialStageId());
        }
    }
}
