/*
 * At load, Unity runs OnStartup, which hands RegisterModules to GameManager as a callback.
 * GameManager then calls it to register the engine's modules in the listed order.
 */
using UnityEngine;

using Engine.Graphics;
using Engine.Audio;
using Engine.UI;
using Engine.DataAccessSystem;

namespace Engine
{
	internal static class EngineModuleLoader
	{
		[RuntimeInitializeOnLoadMethod]
		public static void							OnStartup()
		{
			// This only stores the delegate; no module is registered until GameManager invokes it,
			// and assigning this property again would replace it.
			GameManager.EngineModuleRegistration = RegisterModules;
		}

		private static void							RegisterModules()
		{
			GameManager gameManager = GameManager.Instance();

			gameManager.Register(new GameTime());
			gameManager.Register(new GameAssetSystem());
			gameManager.Register(new LevelManager());
			gameManager.Register(new GameStateManager());
			gameManager.Register(new CameraManager());
			gameManager.Register(new QualityManager());
			gameManager.Register(new PostProcessManager());
			gameManager.Register(new LightManager());
			gameManager.Register(new EngineUiModule());
			gameManager.Register(new Localisation());
			gameManager.Register(new AudioSystem());
			gameManager.Register(new Console());
			gameManager.Register(new LiveLinkModule());

			gameManager.Register(new ConfigContext());
		}

	}
}
