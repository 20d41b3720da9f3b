/*
 * Mutator kinds grouped by section, plus ParseLogic, which names whether a value parses as float,
 * int or bool. MutatorType values count up from XpModifier = 0 in declaration order, so inserting
 * a member renumbers every later one.
 */
namespace Gameplay.Mutator
{
    public enum MutatorType
    {
        //--------------------------------------------------------------  
        // GENERIC GAMEPLAY RULES

        XpModifier = 0,
        FriendlyFire,
        RandomSpawn,
        UltimateChargeModifier,
        Abilities,

        //--------------------------------------------------------------  
        // SHARED ABILITY MUTATORS

        PrimaryWeapon,
        VehicleHealthModifier,
        HealthPickups,

        //-------------------------------------------------------------  
        // TERRITORY MUTATORS

        TerritoryTimeLimit,
        TerritoryHealthDecay,
        TerritoryLifetime,
        TerritoryPointsLimit,

        //--------------------------------------------------------------
        // FLAG MUTATORS

        FlagTimeLimit,
        FlagPointsLimit,

        FlagCarrierSpeedModifier,
        FlagCarrierPrimaryWeapon,
        FlagCarrierAbilities,

        FlagCarrierUltimate,

        FlagHealthDecay,
        FlagFragile,
        FlagRegeneration,

        //--------------------------------------------------------------
        // BOMB MUTATORS

        BombTimeLimit,
        BombPointsLimit,

        /// <summary>
        /// Bomb entries sit nine places after their flag counterparts; for example,
        /// FlagCarrierSpeedModifier = 14 and BombCarrierSpeedModifier = 23.
        /// </summary>
        BombCarrierSpeedModifier,
        BombCarrierPrimaryWeapon,
        BombCarrierAbilities,
        BombCarrierUltimate,

        BombHealthDecay,
        BombFragile,
        BombRegeneration,

        //-------------------------------------------------------------- 
        // RACE MUTATORS

        RaceLapCount,
        RaceWeaponPickups,

        //-------------------------------------------------------------- 
        // ELIMINATION MUTATORS

        EliminationAirstrike,

        //-------------------------------------------------------------- 
        // RECOVERY MUTATORS

        BattleRecoveryRespawnDuration,
        BattleRecoveryFallsRespawnDuration,
        BattleRecoveryExplosionDuration,
        BattleRecoveryFallsDuration,

        /// <summary>
        /// The race recovery pair has explosion and falls durations but no respawn durations,
        /// unlike the battle group above.
        /// </summary>
        RaceRecoveryExplosionDuration,
        RaceRecoveryFallsDuration,

        //--------------------------------------------------------------
        // Vehicle selection

        ExclusiveVehicleSelection
    }

    /// <summary>
    /// Values are set explicitly (Float = 0, Int = 1, Bool = 2), so they stay fixed if the members
    /// are reordered.
    /// </summary>
    public enum ParseLogic
    {
        Float = 0,
        Int = 1,
        Bool = 2
    }
}
