/*
 * Declares which subsystem types belong to each group; it must run after
 * GameSubsystemManager.Initialise has built the group table.
 */
using UnityEngine;
using Player;
using Gameplay;
using Rendering;
using AI;
using GameDesign;

public class GameSubsystemsRegistration
{
    public static void Initialise()
    {
		GameSubsystemManager manager = GameSubsystemManager.Instance();
        // Order within a group matters: InitGroup constructs, initialises and updates in this
        // order, and DestroyGroup tears down in reverse.
        manager.Register<GDNetworkSubsystem>(GameSubsystemGroup.LevelIncludingLoading);
		manager.Register<GDSurfaceSubsystem>(GameSubsystemGroup.LevelIncludingLoading);
		manager.Register<GDKickupsSystem>(GameSubsystemGroup.LevelIncludingLoading);
        manager.Register<WorldLightManager>(GameSubsystemGroup.LevelIncludingLoading);

		// A type may appear only once across groups that can be active together, since live
		// instances are indexed by type hash.
		manager.Register<TrackSpaceSystem>(GameSubsystemGroup.VehicleSpawning);
		manager.Register<TeamManager>(GameSubsystemGroup.VehicleSpawning);
        manager.Register<EntrantSystem>(GameSubsystemGroup.VehicleSpawning);
        manager.Register<GDEventSystem>(GameSubsystemGroup.VehicleSpawning);
        manager.Register<SpawnPointSystem>(GameSubsystemGroup.VehicleSpawning);
        manager.Register<VehicleSystem>(GameSubsystemGroup.VehicleSpawning);
        manager.Register<LevelFlowSystem>(GameSubsystemGroup.VehicleSpawning);
        manager.Register<EmoteSystem>(GameSubsystemGroup.VehicleSpawning);
        manager.Register<AIManager>(GameSubsystemGroup.VehicleSpawning);
        manager.Register<GDSkidMarksSubsystem>(GameSubsystemGroup.VehicleSpawning);

		manager.Register<GDWorldFXSystem>(GameSubsystemGroup.Level);
		manager.Register<TargetTrackingSubsystem>(GameSubsystemGroup.Level);
        manager.Register<InactivityChecker>(GameSubsystemGroup.Level);
        manager.Register<FramerateMonitor>(GameSubsystemGroup.Level);
        manager.Register<DeserterTrackingSubsystem>(GameSubsystemGroup.Level);
        manager.Register<NetStatsLogger>(GameSubsystemGroup.NetworkedLevel);
    }
}
