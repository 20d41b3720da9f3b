/*
 * Spawns and despawns the session's vehicles and keeps all peers in step over network messages. A
 * non-host only sends a spawn request; the host replaces any existing vehicle for the entrant,
 * spawns the new one and sends the same spawn data to clients. Clients then spawn locally, finding
 * the entrant by its network id. Host-side despawns notify clients before the vehicle is removed.
 * Spawned vehicles live in m_vehicles, which Initialise creates and OnDestroy drops along with the
 * static instance. Console commands toggle AI and damage on every tracked vehicle.
 */
using Gameplay;
using GameDesign;
using Engine;
using UnityEngine;
using System.Collections.Generic;

namespace Gameplay
{
	public class VehicleSystem : GameSubsystem
	{
		// -------------------------------------------------------------------------------------------------
		public VehicleSystem()
		{
			// Each new instance overwrites the static instance, and OnDestroy clears it back to
			// null.
			s_instance = this;

			m_vehicleNameUID = 0;
			// The same command names and handler methods are passed to
			// UnregisterConsoleCommandHandler in OnDestroy, so the two lists must change together.
			Engine.Console.RegisterConsoleCommandHandler("aistop", ConsoleCommand_AIStop);
			Engine.Console.RegisterConsoleCommandHandler("aistart", ConsoleCommand_AIStart);
			Engine.Console.RegisterConsoleCommandHandler("aicontrol", ConsoleCommand_AIControl);
			Engine.Console.RegisterConsoleCommandHandler("damage_enable", ConsoleCommand_DamageEnable);
			Engine.Console.RegisterConsoleCommandHandler("damage_disable", ConsoleCommand_DamageDisable);
		}

		// -------------------------------------------------------------------------------------------------
		public static VehicleSystem Instance()
		{
			return s_instance;
		}

		// -------------------------------------------------------------------------------------------------
		public override void OnDestroy()
		{
			Engine.Console.UnregisterConsoleCommandHandler("aistop", ConsoleCommand_AIStop);
			Engine.Console.UnregisterConsoleCommandHandler("aistart", ConsoleCommand_AIStart);
			Engine.Console.UnregisterConsoleCommandHandler("aicontrol", ConsoleCommand_AIControl);
			Engine.Console.UnregisterConsoleCommandHandler("damage_enable", ConsoleCommand_DamageEnable);
			Engine.Console.UnregisterConsoleCommandHandler("damage_disable", ConsoleCommand_DamageDisable);
			// This must run before m_vehicles is set to null, because it iterates and clears that
			// list.
			DestroyAllGameVehicles();

			m_vehicles = null;
			s_instance = null;
		}

		// -------------------------------------------------------------------------------------------------
		public int GetVehicleCount()
		{
			// Returns 0 before Initialise has run and after OnDestroy, when the list is null.
			return m_vehicles == null ? (0) : (m_vehicles.Count);
		}

		// -------------------------------------------------------------------------------------------------
		public GDVehicleObject GetVehicle(int i)
		{
			// Returns null only when the list is absent; an index outside the list makes the List
			// indexer throw.
			return m_vehicles == null ? (null) : (m_vehicles[i]);
		}

		// -------------------------------------------------------------------------------------------------
		public void DestroyEntrantVehicle(GDEntrantObject entrant)
		{
			// Only the host removes vehicles; on a client this call does nothing.
			if (IsHost)
			{
				var vehicle = entrant.Vehicle;
				if (vehicle != null)
				{
					if (IsNetworkActive)
					{
						// The notify goes out before RemoveVehicle destroys the vehicle, while the
						// reference can still be written into the message.
						SendNotifyDespawnVehicle(vehicle);
					}
					RemoveVehicle(vehicle);
				}
			}
		}

		// -------------------------------------------------------------------------------------------------
		public void CreateVehicleForEntrant(GDEntrantObject entrant, Gameplay.Progression.VehicleChoice vehicleChoice, GDObjectStatus initialStatus = GDObjectStatus.Active, GenericTransform? transformOverride = null)
		{
			VehicleSpawnData spawnData = new VehicleSpawnData();
			var daoLobby = entrant.Persona.GetDAO<Player.DAOLobby>();

			int index;
			VehicleLoaderModule.Instance().GetVehicleIndex(vehicleChoice.VehicleName, out index);

			if (transformOverride.HasValue)
			{
				spawnData.SpawnTransformOverride = transformOverride.Value;
			}

			// The entrant's network id travels inside the spawn data, so a receiver can find the
			// entrant from that data alone.
			spawnData.EntrantNetId = entrant.Persona.NetworkInstanceId.Value;
			spawnData.VehicleChoiceSerialized = vehicleChoice.ToSerializedStruct();
			spawnData.SpawnPointIndex = daoLobby.SpawnIndex;
			spawnData.InitialStatus = initialStatus;

			// The counter is post-incremented, so the first spawn combines the net id with 0 and
			// the next with 1. Repeated spawns for the same entrant on this peer therefore get
			// different UIDs.
			spawnData.UID = Engine.HashUtils.CombineHashCodes((int)spawnData.EntrantNetId, m_vehicleSpawnCounter++); 

			// The host spawns right away; a non-host creates nothing until the host's notify comes
			// back.
			if (IsHost)
			{
				if (entrant.Vehicle != null)
				{
					// This replaces the entrant's existing vehicle, so each entrant keeps at most
					// one vehicle on the host.
					DestroyEntrantVehicle(entrant);
				}
				SpawnVehicleWithSpawnData(ref spawnData, entrant);

				// Bounce back to everyone
				if (IsNetworkActive)
				{
					// Clients receive the identical spawn data, including the UID and spawn index,
					// so they build a matching vehicle.
					SendNotifySpawnVehicle(ref spawnData, entrant);
				}
			}
			else
			{
				// The UID built above comes from this peer's counter, and the host spawns with it
				// unchanged.
				SendRequestSpawnVehicle(ref spawnData, entrant);
			}
		}

		// -------------------------------------------------------------------------------------------------
		public string ConsoleCommand_AIStop(string[] args)
		{
			// These commands expect Initialise to have run, because they read m_vehicles.Count
			// directly.
			int count = m_vehicles.Count;
			for (int i = 0; i < count; ++i)
			{
				m_vehicles[i].VehicleAI.SetAIActive(false);
			}

			return "AI Stopped.";
		}

		// -------------------------------------------------------------------------------------------------
		public string ConsoleCommand_AIStart(string[] args)
		{
			int count = m_vehicles.Count;
			for (int i = 0; i < count; ++i)
			{
				m_vehicles[i].VehicleAI.SetAIActive(true);
			}

			return "AI Started.";
		}

		// -------------------------------------------------------------------------------------------------
		public string ConsoleCommand_AIControl(string[] args)
		{
			if (args.Length < 1)
			{
				// The usage message shows the highest valid index, so three vehicles give "[0-2]".
				return string.Format("usage: aicontrol [0-{0}]", m_vehicles.Count - 1);
			}
			int index;
			// Input that is not an integer, or an index at or past the vehicle count, falls back
			// to the usage message.
			if (!System.Int32.TryParse(args[0], out index) || index >= m_vehicles.Count)
			{
				return string.Format("usage: aicontrol [0-{0}]", m_vehicles.Count - 1);
			}
			GDVehicleAIComponent vehicleAI = m_vehicles[index].VehicleAI;
			// Each call flips the vehicle between AI and non-AI control.
			if (vehicleAI.IsAIControlled)
			{
				vehicleAI.SetAIControlled(false);
				return string.Format("AI Control STOPPED for vehicle {0}", index);
			}
			else
			{
				vehicleAI.SetAIControlled(true);
				return string.Format("AI Control STARTED for vehicle {0}", index);
			}
		}

		// -------------------------------------------------------------------------------------------------
		public string ConsoleCommand_DamageEnable(string[] args)
		{
			int count = m_vehicles.Count;
			for (int i = 0; i < count; ++i)
			{
				GDVehicleObject vehicle = m_vehicles[i];
				// Only vehicles already tracked are affected; vehicles spawned later keep their
				// own default.
				vehicle.VehicleHealth.IsDamageDisabled = false;
			}
			return "Damage is now enabled.";
		}

		// -------------------------------------------------------------------------------------------------
		public string ConsoleCommand_DamageDisable(string[] args)
		{
			int count = m_vehicles.Count;
			for (int i = 0; i < count; ++i)
			{
				GDVehicleObject vehicle = m_vehicles[i];
				vehicle.VehicleHealth.IsDamageDisabled = true;
			}
			return "Damage is now disabled.";
		}

		// -------------------------------------------------------------------------------------------------
		public override void Initialise()
		{
			if (m_vehicles == null)
			{
				// Creating the list only when it is absent means repeated Initialise calls keep
				// any vehicles already tracked.
				m_vehicles = new List<GDVehicleObject>();
			}
		}

		// -------------------------------------------------------------------------------------------------
		private void SendRequestSpawnVehicle(ref VehicleSpawnData spawnData, GDEntrantObject entrant)
		{
			// The message layout is the entrant followed by the spawn data; both receive handlers
			// read the fields back in that order.
			var writer = StartNetworkMessage();
			writer.Write(entrant);
			spawnData.Serialize(writer);
			SendNetworkMessageToHost((uint)ENetCommand.SendRequestSpawnVehicle, writer, 0);
		}

		// -------------------------------------------------------------------------------------------------
		private void SendNotifySpawnVehicle(ref VehicleSpawnData spawnData, GDEntrantObject entrant)
		{
			var writer = StartNetworkMessage();
			writer.Write(entrant);
			spawnData.Serialize(writer);
			SendNetworkMessageToClients((uint)ENetCommand.SendNotifySpawnVehicle, writer, 0);
		}

		// -------------------------------------------------------------------------------------------------
		private void SendNotifyDespawnVehicle(GDVehicleObject vehicle)
		{
			var writer = StartNetworkMessage();
			// A despawn carries only the vehicle reference, which the receiver resolves back to
			// its own object.
			writer.Write(vehicle);
			SendNetworkMessageToClients((uint)ENetCommand.SendNotifyDespawnVehicle, writer, 0);
		}

		// -------------------------------------------------------------------------------------------------
		private void OnReceiveRequestSpawnVehicle(NetworkUtils.Reader reader)
		{
			VehicleSpawnData spawnData = new VehicleSpawnData();
			var entrant = reader.ReadGDObject() as GDEntrantObject;
			// Spawn data is read before the null check, so the whole payload is read back even
			// when the entrant cannot be found.
			spawnData.Deserialize(reader);
			if (entrant == null)
			{
				return;
			}

			// This is the same replace-then-spawn order the host uses for its own spawns.
			if (entrant.Vehicle != null)
			{
				DestroyEntrantVehicle(entrant);
			}

			SpawnVehicleWithSpawnData(ref spawnData, entrant);

			// Bounce back to everyone
			SendNotifySpawnVehicle(ref spawnData, entrant);
		}

		// -------------------------------------------------------------------------------------------------
		private void OnReceiveNotifySpawnVehicle(NetworkUtils.Reader reader)
		{
			VehicleSpawnData spawnData = new VehicleSpawnData();
			var entrant = reader.ReadGDObject() as GDEntrantObject;
			spawnData.Deserialize(reader);
			if (entrant == null)
			{
				return;
			}

			// No entrant is passed, so SpawnVehicleWithSpawnData looks it up by EntrantNetId among
			// EntrantSystem's entrants.
			SpawnVehicleWithSpawnData(ref spawnData);
		}

		// -------------------------------------------------------------------------------------------------
		private void OnReceiveNotifyDespawnVehicle(NetworkUtils.Reader reader)
		{
			var vehicle = reader.ReadGDObject() as GDVehicleObject;
			if (vehicle == null)
			{
				return;
			}

			RemoveVehicle(vehicle);
		}

		// -------------------------------------------------------------------------------------------------
		public override void OnReceiveNetworkMessage(uint commandID, NetworkUtils.Reader reader)
		{
			// The base handler sees every message first; command ids not listed below are ignored
			// here.
			base.OnReceiveNetworkMessage(commandID, reader);
			var command = (ENetCommand)commandID;
			switch (command)
			{
				case ENetCommand.SendRequestSpawnVehicle:
					OnReceiveRequestSpawnVehicle(reader);
					break;

				case ENetCommand.SendNotifySpawnVehicle:
					OnReceiveNotifySpawnVehicle(reader);
					break;

				case ENetCommand.SendNotifyDespawnVehicle:
					OnReceiveNotifyDespawnVehicle(reader);
					break;
			}
		}

		// -------------------------------------------------------------------------------------------------
		private GDVehicleObject SpawnVehicle(ref VehicleSpawnData spawnData, GenericTransform spawnTransform, GDEntrantObject entrant)
		{
			VehicleLoaderModule vehicleLoader = VehicleLoaderModule.Instance();
			GameObject rootPrefab = vehicleLoader.GetVehicleRootPrefab();
			// The counter gives each spawn a distinct name, so the third spawn since construction
			// is named "Vehicle2 (" plus the entrant's name plus ")".
			string vehicleName = string.Format("Vehicle{0} ({1})", m_vehicleNameUID++, entrant.name);
			GameObject physicalVehicle = CreatePhysicalVehicle(vehicleName, rootPrefab, spawnTransform);
			GDVehicleObject gdObject = physicalVehicle.GetComponent<GDVehicleObject>();
			// OnSpawn receives the spawn data before deployable networking is set up with the same
			// UID.
			gdObject.OnSpawn(ref spawnData, entrant);
			var deployNet = physicalVehicle.GetComponent<GDVehicleAndDeployableNetworking>();
			deployNet.InitialiseSpawnedDeployableNetworking(spawnData.UID);
			return gdObject;
		}

		// -------------------------------------------------------------------------------------------------
		public void DestroyAllGameVehicles()
		{
			// Unlike RemoveVehicle, this path destroys the game objects without calling OnDespawn.
			for (int i = 0; i < m_vehicles.Count; ++i)
			{
				UnityEngine.GameObject.Destroy(m_vehicles[i].GameObject);
				m_vehicles[i] = null;
			}
			m_vehicles.Clear();
		}

		// -------------------------------------------------------------------------------------------------
		public UnityEngine.GameObject CreatePhysicalVehicle(string vehicleName, UnityEngine.GameObject rootPrefab, GenericTransform transform)
		{
			var levelMgr = LevelManager.Instance();
			// Instantiate runs between the level manager's begin and end calls, so the new object
			// is added as part of the level.
			levelMgr.BeginAddGameObjectsToLevel();
			GameObject physicalVehicle = (UnityEngine.GameObject)UnityEngine.GameObject.Instantiate(rootPrefab, transform.Position, transform.Rotation);
			physicalVehicle.name = vehicleName;
			levelMgr.EndAddGameObjectsToLevel();
			return physicalVehicle;
		}

		// -------------------------------------------------------------------------------------------------
		private void RemoveVehicle(GDVehicleObject vehicle)
		{
			// OnDespawn runs while the object still exists. Destroy is called even if the vehicle
			// was not in the list.
			vehicle.OnDespawn();
			m_vehicles.Remove(vehicle);
			GameObject.Destroy(vehicle.GameObject);
		}

		// -------------------------------------------------------------------------------------------------
		private GDVehicleObject SpawnVehicleWithSpawnData(ref VehicleSpawnData spawnData, GDEntrantObject entrant = null)
		{
			EntrantSystem entrantSystem = EntrantSystem.Instance();
			if (entrant == null)
			{
				// If no entrant has a matching net id, entrant stays null.
				var netId = spawnData.EntrantNetId;
				int entrantCount = entrantSystem.GetEntrantCount();
	 			for (int i = 0; i < entrantCount; ++i)
	 			{
	 				var e = entrantSystem.GetEntrant(i);
	 				if (e.Persona.NetworkInstanceId.Value == netId)
	 				{
	 					entrant = e;
						break;
	 				}
	 			}
			}

			GDVehicleObject vehicleObj = null;

			// Transform override has been provided, use it.
			if (spawnData.OverrideSpawnTransform)
			{
				// With an override, the vehicle is placed at the given transform and no spawn
				// point is consulted.
				vehicleObj = SpawnVehicle(ref spawnData, spawnData.SpawnTransformOverride, entrant);
				m_vehicles.Add(vehicleObj);
			}
			else
			{
				// The grid path reads the entrant's team, so this path needs an entrant.
				VehicleSpawnPoint point = GetStartingGridSpawnPoint(spawnData.SpawnPointIndex, entrant.Team);

				// Without a spawn point, nothing is spawned or tracked and null is returned.
				if (point != null)
				{
					vehicleObj = SpawnVehicle(ref spawnData, (GenericTransform)point.transform, entrant);
					m_vehicles.Add(vehicleObj);
				}
			}
			return vehicleObj;
		}

		// -------------------------------------------------------------------------------------------------
		// Note: may return null if spawn group is empty or if there are not spawn points available
		private VehicleSpawnPoint GetStartingGridSpawnPoint(int spawnPointIndex, Team entranTTeam)
		{
			VehicleSpawnPoint spawnPoint = null;
			VehicleSpawnGroup spawnGroup = null;
			// The spawn group comes from the current mode: TutorialBattle, LocalDeathmatch, team
			// modes, or else the track logic. If the logic object is not the expected type, no
			// group is set.
			SpawnSystemLogic logic = SpawnPointSystem.Instance().GetCurrentLogic();
			if (logic != null)
			{
				if (LevelLoadingContext.Instance().GameMode == EGameMode.TutorialBattle)
				{
					SpawnSystemLogicLocalTutorialBattle logicTutorialBattle = logic as SpawnSystemLogicLocalTutorialBattle;
					if (logicTutorialBattle != null)
					{
		 				spawnGroup = logicTutorialBattle.GetInitialSpawnGroup();
					}
				}
				else if (LevelLoadingContext.Instance().GameMode == EGameMode.LocalDeathmatch)
				{
					SpawnSystemLogicLocalDeathmatch logicLocal = logic as SpawnSystemLogicLocalDeathmatch;
					if (logicLocal != null)
					{
						spawnGroup = logicLocal.GetInitialSpawnGroup();
					}
				}
				else if (LevelLoadingContext.Instance().TeamsEnabled)
				{
					SpawnSystemLogicBattle logicBattle = logic as SpawnSystemLogicBattle;
					if (logicBattle != null)
					{
						// The team's ID is cast straight to the spawn group's team affinity, so
						// the two numbering schemes must line up.
						spawnGroup = logicBattle.GetInitialSpawnGroup((VehicleSpawnGroupTeam.ETeamAffinity)entranTTeam.ID);
					}
				}
				else
				{
					SpawnSystemLogicTrack logicTrack = logic as SpawnSystemLogicTrack;
					if (logicTrack != null)
					{
		 				spawnGroup = logicTrack.GetInitialSpawnGroup();
					}
				}
			}

			if (spawnGroup != null)
			{
				// Try to find corresponding spawn point
				if (spawnGroup.SpawnPointCount > 0)
				{
					// It is wrapping, but should not be at this stage in normal situations
					int wrapIndex = spawnPointIndex % spawnGroup.SpawnPointCount;
					// For example, spawn index 5 in a group of 4 points picks point 1.
					spawnPoint = spawnGroup.GetSpawnPoint(wrapIndex);
				}
			}
			return spawnPoint;
		}

		// ---------------------------------------
		private enum ENetCommand
		{
			/// <summary>
			/// These values are sent as command ids, so every peer must use the same numbering.
			/// </summary>
			SendRequestSpawnVehicle = 0,
			SendNotifySpawnVehicle = 1,
			SendNotifyDespawnVehicle = 2,
		}

		// ---------------------------------------
		private static VehicleSystem s_instance;

		// ---------------------------------------
		private List<GDVehicleObject> m_vehicles;
		/// <summary>
		/// This counter is reset to 0 in the constructor and used only in vehicle names.
		/// </summary>
		private int m_vehicleNameUID;
		/// <summary>
		/// This counter starts at 0 and feeds spawn UIDs; it is never reset during the instance's
		/// life.
		/// </summary>
		private int m_vehicleSpawnCounter;
	}
}
