/*
 * Gathers into one static class the text identifiers of vehicles, weapons and a pickup state, each
 * paired with an int hash of that text, plus a table of each available vehicle's weapons and a few
 * numbers for CTF team roles. Every field is static readonly and set once during type
 * initialization, where C# runs the initializers in the order they appear, so each hash and the
 * table sit below the strings they read. Each *Hashed field is Engine.HashUtils.HashString of its
 * string twin, which keeps the two describing the same name. None of the fields can be reassigned
 * once initialization finishes.
 */
namespace AI
{
    /// <summary>
    /// Being static and internal, the class cannot be instantiated and is visible only within its
    /// own assembly. The fields are static readonly rather than const, so none of them, not even
    /// the plain strings, can serve as a switch case label or an attribute argument. Matching
    /// against them needs equality checks such as if/else chains.
    /// </summary>
    internal static class AIDefines
    {
        //These strings match the patterns within the scripts that could be used to identify game objects (game logic-wise) withing the scene
        // AVAILABLE VEHICLES
        public static readonly string s_vehicleSnowTracker = "SnowTracker";
        /// <summary>
        /// Comparing these with == in C# is ordinal and case-sensitive, so "HoverCraft" and
        /// "Hovercraft" are different values; the exact text, capitalisation included, is what
        /// counts.
        /// </summary>
        public static readonly string s_vehicleMonsterTruck = "MonsterTruck";
        public static readonly string s_vehicleDumpTruck = "DumpTruck";
        public static readonly string s_vehicleHotRod = "HotRod";
        public static readonly string s_vehicleAmbulance = "Ambulance";
        public static readonly string s_vehicleHoverCraft = "HoverCraft";
        public static readonly string s_vehicleFutureSportsCar = "FutureSportsCar";
        public static readonly string s_vehicleFireTruck = "FireTruck";
        public static readonly string s_vehicleGIJoeHiss = "GIJoeHiss";
        public static readonly string s_vehicleGIJoeMobat = "GIJoeMobat";
        public static readonly string s_vehicleSpyCar = "SpyCar";
        public static readonly string s_vehiclePoliceCar = "PoliceCar";

        /// <summary>
        /// Each value is HashString of the vehicle string declared above it. Keep every hash below
        /// its string: a static readonly string is null until its own initializer runs, so a hash
        /// line moved above its string would hash null instead of the name. The hash is computed
        /// rather than typed in, so editing a string's text updates its hash with it.
        /// </summary>
        public static readonly int s_vehicleSnowTrackerHashed = Engine.HashUtils.HashString(s_vehicleSnowTracker);
        /// <summary>
        /// Every hash is computed in the type initializer, so a HashString call that throws leaves
        /// AIDefines unusable: C# then throws TypeInitializationException on each later access to
        /// any of its fields.
        /// </summary>
        public static readonly int s_vehicleMonsterTruckHashed = Engine.HashUtils.HashString(s_vehicleMonsterTruck);
        public static readonly int s_vehicleDumpTruckHashed = Engine.HashUtils.HashString(s_vehicleDumpTruck);
        public static readonly int s_vehicleHotRodHashed = Engine.HashUtils.HashString(s_vehicleHotRod);
        public static readonly int s_vehicleAmbulanceHashed = Engine.HashUtils.HashString(s_vehicleAmbulance);
        public static readonly int s_vehicleHoverCraftHashed = Engine.HashUtils.HashString(s_vehicleHoverCraft);
        public static readonly int s_vehicleFutureSportsCarHashed = Engine.HashUtils.HashString(s_vehicleFutureSportsCar);
        public static readonly int s_vehicleFireTruckHashed = Engine.HashUtils.HashString(s_vehicleFireTruck);
        public static readonly int s_vehicleGIJoeHissHashed = Engine.HashUtils.HashString(s_vehicleGIJoeHiss);
        public static readonly int s_vehicleGIJoeMobatHashed = Engine.HashUtils.HashString(s_vehicleGIJoeMobat);
        public static readonly int s_vehicleSpyCarHashed = Engine.HashUtils.HashString(s_vehicleSpyCar);
        public static readonly int s_vehiclePoliceCarHashed = Engine.HashUtils.HashString(s_vehiclePoliceCar);

        // UNAVAILABLE VEHICLES
        public static readonly string s_vehicleDuneBuggy = "DuneBuggy";
        /// <summary>
        /// These seven vehicles, s_vehicleNotImplemented among them, get string and hash fields
        /// like the available twelve but have no entry in s_vehiclesWeaponsInfo, so the table holds
        /// no weapons for any of them.
        /// </summary>
        public static readonly string s_vehicleGolfBuggy = "GolfBuggy";
        public static readonly string s_vehicleHazmatTruck = "HazmatTruck";
        public static readonly string s_vehicleHummer = "Hummer";
        public static readonly string s_vehicleNotImplemented = "NotImplemented";
        public static readonly string s_vehicleSuperCar = "SuperCar";
        public static readonly string s_vehicleSuperMini = "SuperMini";

        /// <summary>
        /// Same pairing and ordering rule as the available vehicle hashes.
        /// </summary>
        public static readonly int s_vehicleDuneBuggyHashed = Engine.HashUtils.HashString(s_vehicleDuneBuggy);
        public static readonly int s_vehicleGolfBuggyHashed = Engine.HashUtils.HashString(s_vehicleGolfBuggy);
        public static readonly int s_vehicleHazmatTruckHashed = Engine.HashUtils.HashString(s_vehicleHazmatTruck);
        public static readonly int s_vehicleHummerHashed = Engine.HashUtils.HashString(s_vehicleHummer);
        public static readonly int s_vehicleNotImplementedHashed = Engine.HashUtils.HashString(s_vehicleNotImplemented);
        public static readonly int s_vehicleSuperCarHashed = Engine.HashUtils.HashString(s_vehicleSuperCar);
        public static readonly int s_vehicleSuperMiniHashed = Engine.HashUtils.HashString(s_vehicleSuperMini);

        // WEAPONS
        public static readonly string s_weaponAirShove = "AirShove";
        /// <summary>
        /// Field names run roughly alphabetically rather than by vehicle; which vehicle carries
        /// which weapon is recorded only in s_vehiclesWeaponsInfo. Twelve of these strings appear
        /// in no vehicle entry there: APB_HelicopterWeapon, CobraTurretGun, DebuffPulse,
        /// DeployableBouyDrop, DropMine, first_helicopter_hazard_dynamite_drop, FlagDrop,
        /// helicopter_dynamite_drop, OperationSlash, SentryTurretGun, Simple_laserGate and
        /// YetiTurretGun. They are reachable only through their fields and hashes.
        /// </summary>
        public static readonly string s_weaponAirStrike = "AirStrike";
        public static readonly string s_weaponAllWeaponsFire = "AllWeaponsFire";
        public static readonly string s_weaponAoEShell = "AoEShell";
        public static readonly string s_weaponAPB = "APB";
        public static readonly string s_weaponAPB_HelicopterWeapon = "APB_HelicopterWeapon";
        public static readonly string s_weaponBlackHole = "BlackHole";
        public static readonly string s_weaponChaffMine = "ChaffMine";
        public static readonly string s_weaponCobraTurret = "CobraTurret";
        /// <summary>
        /// CobraTurretGun, SentryTurretGun and YetiTurretGun are separate names from CobraTurret,
        /// SentryTurret and YetiTurret; only the turret names are in the vehicle table, each with
        /// firing method Turret.
        /// </summary>
        public static readonly string s_weaponCobraTurretGun = "CobraTurretGun";
        public static readonly string s_weaponDebuffPulse = "DebuffPulse";
        public static readonly string s_weaponFlashbang = "Flashbang";
        public static readonly string s_weaponDefibrillator = "Defibrillator";
        public static readonly string s_weaponDeployableBouy = "DeployableBouy";
        public static readonly string s_weaponDeployableBouyDrop = "DeployableBouyDrop";
        public static readonly string s_weaponDiabloCannon = "DiabloCannon";
        public static readonly string s_weaponDoubleBarrelShotgun = "DoubleBarrelShotgun";
        public static readonly string s_weaponDropMine = "DropMine";
        public static readonly string s_weaponDynamiteLauncher = "DynamiteLauncher";
        public static readonly string s_weaponEnergyWall = "EnergyWall";
        public static readonly string s_weaponFireAxe = "FireAxe";
        public static readonly string s_weaponFireBird = "FireBird";
        /// <summary>
        /// The text differs from the field name here, as it does for s_weaponHealBeam
        /// ("HealBeam_LifeLeech") and s_weaponSirenHeal ("LinkedHeal"); comparisons and hashes use
        /// the text, so search scripts for the value, not the field name.
        /// </summary>
        public static readonly string s_weaponFireBoost = "FireBoost_Grapple";
        /// <summary>
        /// These lower-case, underscore-separated field names copy their strings exactly after the
        /// s_weapon prefix, unlike the CamelCase names around them; the same goes for
        /// s_weaponhelicopter_dynamite_drop.
        /// </summary>
        public static readonly string s_weaponfirst_helicopter_hazard_dynamite_drop = "first_helicopter_hazard_dynamite_drop";
        public static readonly string s_weaponFlagDrop = "FlagDrop";
        public static readonly string s_weaponFlameThrower = "FlameThrower";
        public static readonly string s_weaponFoamBlastPurge = "FoamBlastPurge";
        public static readonly string s_weaponFoamCannon = "FoamCannon";
        public static readonly string s_weaponFutureLaser = "FutureLaser";
        /// <summary>
        /// The prefix is s_weapo, not s_weapon, here and in s_weapoGrapplingHookHashed, and the
        /// MonsterTruck table entry refers to it by that spelling; a search for s_weaponGrappling
        /// finds neither.
        /// </summary>
        public static readonly string s_weapoGrapplingHook = "GrapplingHook";
        public static readonly string s_weaponHackerDeRes = "HackerDeRes";
        public static readonly string s_weaponHealBeam = "HealBeam_LifeLeech";
        public static readonly string s_weaponHeatSeekingMissile = "HeatSeekingMissile";
        public static readonly string s_weaponhelicopter_dynamite_drop = "helicopter_dynamite_drop";
        public static readonly string s_weaponIceAxe = "IceAxe";
        public static readonly string s_weaponIceGroundSpikes = "IceGroundSpikes";
        public static readonly string s_weaponLifeRing = "LifeRing";
        public static readonly string s_weaponMachineGun = "MachineGun";
        public static readonly string s_weaponMarkedTargets = "MarkedTargets";
        public static readonly string s_weaponNitrosTank = "NitrosTank";
        public static readonly string s_weaponOperationSlash = "OperationSlash";
        public static readonly string s_weaponRapidFireBuff = "RapidFireBuff";
        public static readonly string s_weaponResurrect = "Resurrect";
        public static readonly string s_weaponRockWall = "RockWall";
        public static readonly string s_weaponSentryTurret = "SentryTurret";
        public static readonly string s_weaponSentryTurretGun = "SentryTurretGun";
        public static readonly string s_weaponShockwaveDamageBuff = "ShockwaveDamageBuff";
        public static readonly string s_weaponShotgun = "Shotgun";
        public static readonly string s_weaponSimple_laserGate = "Simple_laserGate";
        public static readonly string s_weaponSirenBoost = "SirenBoost";
        public static readonly string s_weaponSirenHeal = "LinkedHeal";
        public static readonly string s_weaponSlowingEarthquake = "SlowingEarthquake";
        public static readonly string s_weaponSmokeTrailBoost = "SmokeTrailBoost";
        public static readonly string s_weaponSnowBallLauncher = "SnowBallLauncher";
        public static readonly string s_weaponStealth = "Stealth";
        public static readonly string s_weaponSuperWaterActivator = "SuperWaterActivator";
        public static readonly string s_weaponSuperWaterCannon = "SuperWaterCannon";
        public static readonly string s_weaponTidalWave = "TidalWave";
        public static readonly string s_weaponTornado = "Tornado";
        public static readonly string s_weaponYetiTurret = "YetiTurret";
        public static readonly string s_weaponYetiTurretGun = "YetiTurretGun";

        /// <summary>
        /// One hash per weapon string, in the same order as the strings and under the same rule
        /// that each comes after its string. A new weapon needs its string line above, its hash
        /// line here and, if a vehicle carries it, a Weapon entry in the table below.
        /// </summary>
        public static readonly int s_weaponAirShoveHashed = Engine.HashUtils.HashString(s_weaponAirShove);
        public static readonly int s_weaponAirStrikeHashed = Engine.HashUtils.HashString(s_weaponAirStrike);
        public static readonly int s_weaponAllWeaponsFireHashed = Engine.HashUtils.HashString(s_weaponAllWeaponsFire);
        public static readonly int s_weaponAoEShellHashed = Engine.HashUtils.HashString(s_weaponAoEShell);
        public static readonly int s_weaponAPBHashed = Engine.HashUtils.HashString(s_weaponAPB);
        public static readonly int s_weaponAPB_HelicopterWeaponHashed = Engine.HashUtils.HashString(s_weaponAPB_HelicopterWeapon);
        public static readonly int s_weaponBlackHoleHashed = Engine.HashUtils.HashString(s_weaponBlackHole);
        public static readonly int s_weaponChaffMineHashed = Engine.HashUtils.HashString(s_weaponChaffMine);
        public static readonly int s_weaponCobraTurretHashed = Engine.HashUtils.HashString(s_weaponCobraTurret);
        public static readonly int s_weaponCobraTurretGunHashed = Engine.HashUtils.HashString(s_weaponCobraTurretGun);
        public static readonly int s_weaponDebuffPulseHashed = Engine.HashUtils.HashString(s_weaponDebuffPulse);
        /// <summary>
        /// The hash field is spelled FlashBang while its string field is s_weaponFlashbang; the
        /// hashed text is "Flashbang".
        /// </summary>
        public static readonly int s_weaponFlashBangHashed = Engine.HashUtils.HashString(s_weaponFlashbang);
        public static readonly int s_weaponDefibrillatorHashed = Engine.HashUtils.HashString(s_weaponDefibrillator);
        public static readonly int s_weaponDeployableBouyHashed = Engine.HashUtils.HashString(s_weaponDeployableBouy);
        public static readonly int s_weaponDeployableBouyDropHashed = Engine.HashUtils.HashString(s_weaponDeployableBouyDrop);
        public static readonly int s_weaponDiabloCannonHashed = Engine.HashUtils.HashString(s_weaponDiabloCannon);
        public static readonly int s_weaponDoubleBarrelShotgunHashed = Engine.HashUtils.HashString(s_weaponDoubleBarrelShotgun);
        public static readonly int s_weaponDropMineHashed = Engine.HashUtils.HashString(s_weaponDropMine);
        public static readonly int s_weaponDynamiteLauncherHashed = Engine.HashUtils.HashString(s_weaponDynamiteLauncher);
        public static readonly int s_weaponEnergyWallHashed = Engine.HashUtils.HashString(s_weaponEnergyWall);
        public static readonly int s_weaponFireAxeHashed = Engine.HashUtils.HashString(s_weaponFireAxe);
        public static readonly int s_weaponFireBirdHashed = Engine.HashUtils.HashString(s_weaponFireBird);
        public static readonly int s_weaponFireBoostHashed = Engine.HashUtils.HashString(s_weaponFireBoost);
        public static readonly int s_weaponfirst_helicopter_hazard_dynamite_dropHashed = Engine.HashUtils.HashString(s_weaponfirst_helicopter_hazard_dynamite_drop);
        public static readonly int s_weaponFlagDropHashed = Engine.HashUtils.HashString(s_weaponFlagDrop);
        public static readonly int s_weaponFlameThrowerHashed = Engine.HashUtils.HashString(s_weaponFlameThrower);
        public static readonly int s_weaponFoamBlastPurgeHashed = Engine.HashUtils.HashString(s_weaponFoamBlastPurge);
        public static readonly int s_weaponFoamCannonHashed = Engine.HashUtils.HashString(s_weaponFoamCannon);
        public static readonly int s_weaponFutureLaserHashed = Engine.HashUtils.HashString(s_weaponFutureLaser);
        public static readonly int s_weapoGrapplingHookHashed = Engine.HashUtils.HashString(s_weapoGrapplingHook);
        public static readonly int s_weaponHackerDeResHashed = Engine.HashUtils.HashString(s_weaponHackerDeRes);
        /// <summary>
        /// This equals HashString("HealBeam_LifeLeech"), the full text; the FireBoost and SirenHeal
        /// hashes likewise cover "FireBoost_Grapple" and "LinkedHeal".
        /// </summary>
        public static readonly int s_weaponHealBeamHashed = Engine.HashUtils.HashString(s_weaponHealBeam);
        public static readonly int s_weaponHeatSeekingMissileHashed = Engine.HashUtils.HashString(s_weaponHeatSeekingMissile);
        public static readonly int s_weaponhelicopter_dynamite_dropHashed = Engine.HashUtils.HashString(s_weaponhelicopter_dynamite_drop);
        public static readonly int s_weaponIceAxeHashed = Engine.HashUtils.HashString(s_weaponIceAxe);
        public static readonly int s_weaponIceGroundSpikesHashed = Engine.HashUtils.HashString(s_weaponIceGroundSpikes);
        public static readonly int s_weaponLifeRingHashed = Engine.HashUtils.HashString(s_weaponLifeRing);
        public static readonly int s_weaponMachineGunHashed = Engine.HashUtils.HashString(s_weaponMachineGun);
        public static readonly int s_weaponMarkedTargetsHashed = Engine.HashUtils.HashString(s_weaponMarkedTargets);
        public static readonly int s_weaponNitrosTankHashed = Engine.HashUtils.HashString(s_weaponNitrosTank);
        public static readonly int s_weaponOperationSlashHashed = Engine.HashUtils.HashString(s_weaponOperationSlash);
        public static readonly int s_weaponRapidFireBuffHashed = Engine.HashUtils.HashString(s_weaponRapidFireBuff);
        public static readonly int s_weaponResurrectHashed = Engine.HashUtils.HashString(s_weaponResurrect);
        public static readonly int s_weaponRockWallHashed = Engine.HashUtils.HashString(s_weaponRockWall);
        public static readonly int s_weaponSentryTurretHashed = Engine.HashUtils.HashString(s_weaponSentryTurret);
        public static readonly int s_weaponSentryTurretGunHashed = Engine.HashUtils.HashString(s_weaponSentryTurretGun);
        public static readonly int s_weaponShockwaveDamageBuffHashed = Engine.HashUtils.HashString(s_weaponShockwaveDamageBuff);
        public static readonly int s_weaponShotgunHashed = Engine.HashUtils.HashString(s_weaponShotgun);
        public static readonly int s_weaponSimple_laserGateHashed = Engine.HashUtils.HashString(s_weaponSimple_laserGate);
        public static readonly int s_weaponSirenBoostHashed = Engine.HashUtils.HashString(s_weaponSirenBoost);
        public static readonly int s_weaponSirenHealHashed = Engine.HashUtils.HashString(s_weaponSirenHeal);
        public static readonly int s_weaponSlowingEarthquakeHashed = Engine.HashUtils.HashString(s_weaponSlowingEarthquake);
        public static readonly int s_weaponSmokeTrailBoostHashed = Engine.HashUtils.HashString(s_weaponSmokeTrailBoost);
        public static readonly int s_weaponSnowBallLauncherHashed = Engine.HashUtils.HashString(s_weaponSnowBallLauncher);
        public static readonly int s_weaponStealthHashed = Engine.HashUtils.HashString(s_weaponStealth);
        public static readonly int s_weaponSuperWaterActivatorHashed = Engine.HashUtils.HashString(s_weaponSuperWaterActivator);
        public static readonly int s_weaponSuperWaterCannonHashed = Engine.HashUtils.HashString(s_weaponSuperWaterCannon);
        public static readonly int s_weaponTidalWaveHashed = Engine.HashUtils.HashString(s_weaponTidalWave);
        public static readonly int s_weaponTornadoHashed = Engine.HashUtils.HashString(s_weaponTornado);
        public static readonly int s_weaponYetiTurretHashed = Engine.HashUtils.HashString(s_weaponYetiTurret);
        public static readonly int s_weaponYetiTurretGunHashed = Engine.HashUtils.HashString(s_weaponYetiTurretGun);
        
        /// <summary>
        /// Twelve entries, one per available vehicle and none for the seven unavailable ones, each
        /// naming the vehicle's weapons by string with two floats, a firing method and an attack
        /// type. Firing methods and attack types are combined with |, so one weapon can carry
        /// several: FireAxe is Dumb | Melee, ShockwaveDamageBuff is Buff | Nerf, and RockWall alone
        /// has attack type None. FireTruck has five weapons, every other vehicle four. The floats
        /// follow slots 1.6/1.3, 2.2/1.2, 2/1.5, 2/1, except that SnowTracker and SpyCar swap their
        /// last two pairs and FireTruck's fifth is 2/1. ReadOnlyCollection blocks adding, removing
        /// or replacing entries.
        /// </summary>
        public static readonly System.Collections.ObjectModel.ReadOnlyCollection<VehicleWeaponInfo> s_vehiclesWeaponsInfo = new System.Collections.ObjectModel.ReadOnlyCollection<VehicleWeaponInfo>
            (
                new VehicleWeaponInfo[]
                {
                    new VehicleWeaponInfo(s_vehicleAmbulance,
                        new VehicleWeaponInfo.Weapon[]
                        {
                            new VehicleWeaponInfo.Weapon(s_weaponHealBeam, 1.6f, 1.3f, VehicleWeaponInfo.EFiringMethod.Targeted, VehicleWeaponInfo.EWeaponAttackType.Buff),
                            new VehicleWeaponInfo.Weapon(s_weaponDefibrillator, 2.2f, 1.2f, VehicleWeaponInfo.EFiringMethod.Area, VehicleWeaponInfo.EWeaponAttackType.Attack),
                            new VehicleWeaponInfo.Weapon(s_weaponSirenHeal, 2, 1.5f, VehicleWeaponInfo.EFiringMethod.Area, VehicleWeaponInfo.EWeaponAttackType.Buff),
                            new VehicleWeaponInfo.Weapon(s_weaponResurrect, 2, 1, VehicleWeaponInfo.EFiringMethod.Area, VehicleWeaponInfo.EWeaponAttackType.Buff),
                        }
                    ),
                    new VehicleWeaponInfo(s_vehicleDumpTruck,
                        new VehicleWeaponInfo.Weapon[]
                        {
                            new VehicleWeaponInfo.Weapon(s_weaponDynamiteLauncher, 1.6f, 1.3f, VehicleWeaponInfo.EFiringMethod.Targeted, VehicleWeaponInfo.EWeaponAttackType.Attack),
                            new VehicleWeaponInfo.Weapon(s_weaponSentryTurret, 2.2f, 1.2f, VehicleWeaponInfo.EFiringMethod.Turret, VehicleWeaponInfo.EWeaponAttackType.Attack),
                            new VehicleWeaponInfo.Weapon(s_weaponRockWall, 2, 1.5f, VehicleWeaponInfo.EFiringMethod.Wall, VehicleWeaponInfo.EWeaponAttackType.None),
                            new VehicleWeaponInfo.Weapon(s_weaponShockwaveDamageBuff, 2, 1, VehicleWeaponInfo.EFiringMethod.Area, VehicleWeaponInfo.EWeaponAttackType.Buff | VehicleWeaponInfo.EWeaponAttackType.Nerf),
                        }
                    ),
                    new VehicleWeaponInfo(s_vehicleFireTruck,
                        new VehicleWeaponInfo.Weapon[]
                        {
                            new VehicleWeaponInfo.Weapon(s_weaponFoamCannon, 1.6f, 1.3f, VehicleWeaponInfo.EFiringMethod.Targeted, VehicleWeaponInfo.EWeaponAttackType.Buff | VehicleWeaponInfo.EWeaponAttackType.Nerf),
                            new VehicleWeaponInfo.Weapon(s_weaponFireAxe, 2.2f, 1.2f, VehicleWeaponInfo.EFiringMethod.Dumb | VehicleWeaponInfo.EFiringMethod.Melee, VehicleWeaponInfo.EWeaponAttackType.Attack),
                            new VehicleWeaponInfo.Weapon(s_weaponFoamBlastPurge, 2, 1.5f, VehicleWeaponInfo.EFiringMethod.Area, VehicleWeaponInfo.EWeaponAttackType.Buff | VehicleWeaponInfo.EWeaponAttackType.Nerf),
                            new VehicleWeaponInfo.Weapon(s_weaponSuperWaterActivator, 2, 1, VehicleWeaponInfo.EFiringMethod.Dumb, VehicleWeaponInfo.EWeaponAttackType.Attack),
                            new VehicleWeaponInfo.Weapon(s_weaponSuperWaterCannon, 2, 1, VehicleWeaponInfo.EFiringMethod.Targeted, VehicleWeaponInfo.EWeaponAttackType.Attack),
                        }
                    ),
                    new VehicleWeaponInfo(s_vehicleFutureSportsCar,
                        new VehicleWeaponInfo.Weapon[]
                        {
                            new VehicleWeaponInfo.Weapon(s_weaponFutureLaser, 1.6f, 1.3f, VehicleWeaponInfo.EFiringMethod.Targeted, VehicleWeaponInfo.EWeaponAttackType.Attack),
                            new VehicleWeaponInfo.Weapon(s_weaponHackerDeRes, 2.2f, 1.2f, VehicleWeaponInfo.EFiringMethod.Targeted, VehicleWeaponInfo.EWeaponAttackType.Nerf),
                            new VehicleWeaponInfo.Weapon(s_weaponBlackHole, 2, 1.5f, VehicleWeaponInfo.EFiringMethod.Area, VehicleWeaponInfo.EWeaponAttackType.Attack),
                            new VehicleWeaponInfo.Weapon(s_weaponEnergyWall, 2, 1, VehicleWeaponInfo.EFiringMethod.Rear, VehicleWeaponInfo.EWeaponAttackType.Nerf),
                        }
                    ),
                    new VehicleWeaponInfo(s_vehicleGIJoeHiss,
                        new VehicleWeaponInfo.Weapon[]
                        {
                            new VehicleWeaponInfo.Weapon(s_weaponDiabloCannon, 1.6f, 1.3f, VehicleWeaponInfo.EFiringMethod.Targeted, VehicleWeaponInfo.EWeaponAttackType.Attack),
                            new VehicleWeaponInfo.Weapon(s_weaponHeatSeekingMissile, 2.2f, 1.2f, VehicleWeaponInfo.EFiringMethod.Dumb | VehicleWeaponInfo.EFiringMethod.Targeted, VehicleWeaponInfo.EWeaponAttackType.Attack),
                            new VehicleWeaponInfo.Weapon(s_weaponFireBoost, 2, 1.5f, VehicleWeaponInfo.EFiringMethod.Effect, VehicleWeaponInfo.EWeaponAttackType.Buff),
                            new VehicleWeaponInfo.Weapon(s_weaponCobraTurret, 2, 1, VehicleWeaponInfo.EFiringMethod.Turret, VehicleWeaponInfo.EWeaponAttackType.Attack),
                        }
                    ),
                    new VehicleWeaponInfo(s_vehicleGIJoeMobat,
                        new VehicleWeaponInfo.Weapon[]
                        {
                            new VehicleWeaponInfo.Weapon(s_weaponAoEShell, 1.6f, 1.3f, VehicleWeaponInfo.EFiringMethod.Targeted, VehicleWeaponInfo.EWeaponAttackType.Attack),
                            new VehicleWeaponInfo.Weapon(s_weaponChaffMine, 2.2f, 1.2f, VehicleWeaponInfo.EFiringMethod.Rear, VehicleWeaponInfo.EWeaponAttackType.Nerf),
                            new VehicleWeaponInfo.Weapon(s_weaponRapidFireBuff, 2, 1.5f, VehicleWeaponInfo.EFiringMethod.Effect, VehicleWeaponInfo.EWeaponAttackType.Buff),
                            new VehicleWeaponInfo.Weapon(s_weaponAirStrike, 2, 1, VehicleWeaponInfo.EFiringMethod.Dumb, VehicleWeaponInfo.EWeaponAttackType.Attack),
                        }
                    ),
                    new VehicleWeaponInfo(s_vehicleHotRod,
                        new VehicleWeaponInfo.Weapon[]
                        {
                            new VehicleWeaponInfo.Weapon(s_weaponFlameThrower, 1.6f, 1.3f, VehicleWeaponInfo.EFiringMethod.Targeted, VehicleWeaponInfo.EWeaponAttackType.Attack),
                            new VehicleWeaponInfo.Weapon(s_weaponNitrosTank, 2.2f, 1.2f, VehicleWeaponInfo.EFiringMethod.Dumb, VehicleWeaponInfo.EWeaponAttackType.Attack),
                            new VehicleWeaponInfo.Weapon(s_weaponSmokeTrailBoost, 2, 1.5f, VehicleWeaponInfo.EFiringMethod.Rear, VehicleWeaponInfo.EWeaponAttackType.Buff | VehicleWeaponInfo.EWeaponAttackType.Nerf),
                            new VehicleWeaponInfo.Weapon(s_weaponFireBird, 2, 1, VehicleWeaponInfo.EFiringMethod.Effect | VehicleWeaponInfo.EFiringMethod.Melee, VehicleWeaponInfo.EWeaponAttackType.Buff),
                        }
                    ),
                    new VehicleWeaponInfo(s_vehicleHoverCraft,
                        new VehicleWeaponInfo.Weapon[]
                        {
                            new VehicleWeaponInfo.Weapon(s_weaponLifeRing, 1.6f, 1.3f, VehicleWeaponInfo.EFiringMethod.Targeted, VehicleWeaponInfo.EWeaponAttackType.Attack),
                            new VehicleWeaponInfo.Weapon(s_weaponAirShove, 2.2f, 1.2f, VehicleWeaponInfo.EFiringMethod.Area | VehicleWeaponInfo.EFiringMethod.Melee, VehicleWeaponInfo.EWeaponAttackType.Attack),
                            new VehicleWeaponInfo.Weapon(s_weaponDeployableBouy, 2, 1.5f, VehicleWeaponInfo.EFiringMethod.Rear, VehicleWeaponInfo.EWeaponAttackType.Nerf),
                            new VehicleWeaponInfo.Weapon(s_weaponTidalWave, 2, 1, VehicleWeaponInfo.EFiringMethod.Area, VehicleWeaponInfo.EWeaponAttackType.Attack),
                        }
                    ),
                    new VehicleWeaponInfo(s_vehicleMonsterTruck,
                        new VehicleWeaponInfo.Weapon[]
                        {
                            new VehicleWeaponInfo.Weapon(s_weaponDoubleBarrelShotgun, 1.6f, 1.3f, VehicleWeaponInfo.EFiringMethod.Targeted, VehicleWeaponInfo.EWeaponAttackType.Attack),
                            new VehicleWeaponInfo.Weapon(s_weapoGrapplingHook, 2.2f, 1.2f, VehicleWeaponInfo.EFiringMethod.Targeted, VehicleWeaponInfo.EWeaponAttackType.Attack),
                            new VehicleWeaponInfo.Weapon(s_weaponSlowingEarthquake, 2, 1.5f, VehicleWeaponInfo.EFiringMethod.Area, VehicleWeaponInfo.EWeaponAttackType.Attack),
                            new VehicleWeaponInfo.Weapon(s_weaponTornado, 2, 1, VehicleWeaponInfo.EFiringMethod.Area | VehicleWeaponInfo.EFiringMethod.Melee, VehicleWeaponInfo.EWeaponAttackType.Attack),
                        }
                    ),
                    new VehicleWeaponInfo(s_vehiclePoliceCar,
                        new VehicleWeaponInfo.Weapon[]
                        {
                            new VehicleWeaponInfo.Weapon(s_weaponShotgun, 1.6f, 1.3f, VehicleWeaponInfo.EFiringMethod.Targeted, VehicleWeaponInfo.EWeaponAttackType.Attack),
                            new VehicleWeaponInfo.Weapon(s_weaponMarkedTargets, 2.2f, 1.2f, VehicleWeaponInfo.EFiringMethod.Targeted, VehicleWeaponInfo.EWeaponAttackType.Nerf),
                            new VehicleWeaponInfo.Weapon(s_weaponSirenBoost, 2, 1.5f, VehicleWeaponInfo.EFiringMethod.Area, VehicleWeaponInfo.EWeaponAttackType.Buff),
                            new VehicleWeaponInfo.Weapon(s_weaponAPB, 2, 1, VehicleWeaponInfo.EFiringMethod.Area, VehicleWeaponInfo.EWeaponAttackType.Attack),
                        }
                    ),
                    new VehicleWeaponInfo(s_vehicleSnowTracker,
                        new VehicleWeaponInfo.Weapon[]
                        {
                            new VehicleWeaponInfo.Weapon(s_weaponSnowBallLauncher, 1.6f, 1.3f, VehicleWeaponInfo.EFiringMethod.Targeted, VehicleWeaponInfo.EWeaponAttackType.Attack),
                            new VehicleWeaponInfo.Weapon(s_weaponIceAxe, 2.2f, 1.2f, VehicleWeaponInfo.EFiringMethod.Melee, VehicleWeaponInfo.EWeaponAttackType.Attack),
                            new VehicleWeaponInfo.Weapon(s_weaponIceGroundSpikes, 2, 1, VehicleWeaponInfo.EFiringMethod.Targeted, VehicleWeaponInfo.EWeaponAttackType.Attack),
                            new VehicleWeaponInfo.Weapon(s_weaponYetiTurret, 2, 1.5f, VehicleWeaponInfo.EFiringMethod.Turret, VehicleWeaponInfo.EWeaponAttackType.Attack),
                        }
                    ),
                    new VehicleWeaponInfo(s_vehicleSpyCar,
                        new VehicleWeaponInfo.Weapon[]
                        {
                            new VehicleWeaponInfo.Weapon(s_weaponMachineGun, 1.6f, 1.3f, VehicleWeaponInfo.EFiringMethod.Targeted, VehicleWeaponInfo.EWeaponAttackType.Attack),
                            new VehicleWeaponInfo.Weapon(s_weaponFlashbang, 2.2f, 1.2f, VehicleWeaponInfo.EFiringMethod.Area, VehicleWeaponInfo.EWeaponAttackType.Nerf),
                            new VehicleWeaponInfo.Weapon(s_weaponStealth, 2, 1, VehicleWeaponInfo.EFiringMethod.Effect, VehicleWeaponInfo.EWeaponAttackType.Buff),
                            new VehicleWeaponInfo.Weapon(s_weaponAllWeaponsFire, 2, 1.5f, VehicleWeaponInfo.EFiringMethod.Area, VehicleWeaponInfo.EWeaponAttackType.Attack),
                        }
                    ),
                }
            );
        /// <summary>
        /// Like the hashes, the table above reads string fields and so must stay below all of them.
        /// The pickup state name and its hash follow the table but do not depend on it; the hash
        /// still has to stay below its string.
        /// </summary>
        public static readonly string s_pickupAvailableState = "Available";
        public static readonly int s_pickupAvailableStateHashed = Engine.HashUtils.HashString(s_pickupAvailableState);

        // -- CTF Team defines --
        //---------------------------------
        public static readonly float c_minimumSupportRadius = 10;
        /// <summary>
        /// Although prefixed c_, these are static readonly floats, not const, so they cannot appear
        /// in constant expressions. c_minimumSupportRadius above and
        /// c_provideSupportRequestLifetime both hold 10, the int literal converted to float.
        /// </summary>
        public static readonly float c_provideSupportRequestLifetime = 10;
        /// <summary>
        /// The four CTF ranges ascend as written: support objective carrier 40, defend flag 45,
        /// change role to support 75, roam near enemy flag 100.
        /// </summary>
        public static readonly float c_ctfChangeRoleToSupportRange = 75.0f;
        public static readonly float c_ctfSupportObjectiveCarrierRange = 40.0f;
        public static readonly float c_ctfDefendFlagRange = 45.0f;
        public static readonly float c_ctfRoamNearEnemyFlagRange = 100.0f;
        //---------------------------------
    }
}
