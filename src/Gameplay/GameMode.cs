/*
 * Translates between game modes and their string keys, archetypes and level types, and lists the
 * modes each level type allows. The per-mode tables are arrays indexed by the mode's integer
 * value, so their entry order must follow EGameMode's declaration order exactly. The compatibility
 * table is a jagged array indexed by the level type's integer value and is filled in by the static
 * constructor.
 */
using System;

namespace Gameplay
{
	public static class GameMode
	{
		// -----------------------------------
		public static EGameMode GetGameMode(string gameModeString)
		{
			// The scan covers one string per enum value, so s_gameModeStrings needs at least as
			// many entries as EGameMode has values.
			int count = Engine.EnumUtils.Count<EGameMode>();
			for (int i = 0; i < count; ++i)
			{
				// The first match wins, so "undefined", which sits at both index 3 and index 8,
				// always parses to index 3 and never to index 8.
				if (gameModeString == s_gameModeStrings[i])
				{
					// The position is cast straight to the enum, so "ctf" at position 4 becomes
					// (EGameMode)4; this relies on the enum values running 0, 1, 2 and so on.
					return (EGameMode)i;
				}
			}

			// Unknown strings, null and the empty string all fall back to Race rather than
			// failing.
			return EGameMode.Race;
		}

		// -----------------------------------
		public static string GetGameModeString(EGameMode rule)
		{
			return s_gameModeStrings[(int)rule];
		}

		// -----------------------------------
		public static EGameArchetype GetGameArchetype(EGameMode rule)
		{
			return s_gameArchetypes[(int)rule];
		}

		// -----------------------------------
		public static EGameMode[] GetCompatibleGameModes(ELevelType levelType)
		{
			// Returns the stored row itself rather than a copy, so writing into the result changes
			// what every later caller sees.
			return s_levelTypeCompatibleGameModes[(int)levelType];
		}

		// -----------------------------------
		public static ELevelType GetCompatibleLevelType(EGameMode id)
		{
			return s_gameLevelTypes[(int)id];
		}

		// -----------------------------------
		private static readonly string[] s_gameModeStrings =
		{
			"race",
			"elimination",
			"team_deathmatch",
			"undefined",
			"ctf",
			"bounty",
			"bomb",
			"territory",
			"undefined",
			"local_deathmatch",
			"tutorial_race",
			"tutorial_battle"
		};

		// -----------------------------------
		static readonly EGameArchetype[] s_gameArchetypes =
		{
			EGameArchetype.Racing,		//	Race
			EGameArchetype.Racing,		//	Elimination
			EGameArchetype.Battle,		//	TeamDeathmatch
			EGameArchetype.Battle,
			EGameArchetype.Battle,		//	CaptureTheFlag
			EGameArchetype.Battle,		//	BountyPresence
			EGameArchetype.Battle,		//	BombDelivery
			EGameArchetype.Battle,		//	Territory
			EGameArchetype.Debug,		//	Debug
			EGameArchetype.Battle,		//	LocalDeathmatch
			EGameArchetype.Racing,		//	TutorialRace
			EGameArchetype.Battle		//	TutorialBattle
		};

		// -----------------------------------
		static readonly ELevelType[] s_gameLevelTypes =
		{
			ELevelType.Track,			//	Race
			ELevelType.Track,			//	Elimination
			ELevelType.Arena,			//	TeamDeathmatch
			ELevelType.Arena,
			ELevelType.Arena,			//	CaptureTheFlag
			ELevelType.Arena,			//	BountyPresence
			ELevelType.Arena,			//	BombDelivery
			ELevelType.Arena,			//	Territory
			ELevelType.Debug,			//	Debug
			ELevelType.LocalArena,		//	LocalDeathmatch
			ELevelType.Track,			//	TutorialRace
			ELevelType.Arena			//	TutorialBattle
		};

		// ----------------------------------------------------------------
		static readonly EGameMode[][] s_levelTypeCompatibleGameModes;

		// ----------------------------------------------------------------
		static GameMode()
		{
			// There is one row per level type in integer order, with row lengths 6, 4, 5 and 1;
			// Debug appears in the first three rows but not the last.
			s_levelTypeCompatibleGameModes = new EGameMode[][]
			{
				new EGameMode[6] { EGameMode.Debug, EGameMode.Race, EGameMode.Elimination, EGameMode.CaptureTheFlag, EGameMode.BombDelivery, EGameMode.Territory },
				new EGameMode[4] { EGameMode.Debug, EGameMode.Race, EGameMode.Elimination, EGameMode.TutorialRace },
				new EGameMode[5] { EGameMode.Debug, EGameMode.CaptureTheFlag, EGameMode.BombDelivery, EGameMode.Territory, EGameMode.TutorialBattle },
				new EGameMode[1] { EGameMode.LocalDeathmatch }
			};
		}
	}
}
