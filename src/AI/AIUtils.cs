/*
 * Plain data holders passed around by the AI code: spline entry and exit points, a vehicle paired
 * with a distance, per-vehicle weapon tables whose names are hashed once at construction, and flag
 * records that pick out the waypoints of the flag's team. Only the intersection points have
 * setters.
 */
using UnityEngine;
using System.Collections.Generic;

namespace AI
{
	public class NavMeshSplineIntersections
	{
		public NavMeshSplineIntersections()
		{
		}

		public Vector3 Entry{ get; set; }
		public Vector3 Exit{ get; set; }
	}

	public struct VehicleWithDistance
	{
		/// <summary>
		/// Stored exactly as passed in; the constructor does no squaring, so callers must supply
		/// the squared value.
		/// </summary>
		public float distanceSquared;
		public GameDesign.GDVehicleObject vehicle;

		public VehicleWithDistance(GameDesign.GDVehicleObject inVehicle,float inDistance)
		{
			distanceSquared = inDistance;
			vehicle = inVehicle;
		}
	}

	public class VehicleWeaponInfo
	{
		/// <summary>
		/// Each member is a separate bit, so values can be combined with |; None is bit 1 rather
		/// than 0, so it must be tested with a bit mask like the others.
		/// </summary>
		[System.FlagsAttribute]
		public enum EFiringMethod
		{
			None =		1 << 0,
			Dumb =		1 << 1,
			Targeted =	1 << 2,
			Area =		1 << 3,
			Rear =		1 << 4,
			Turret =	1 << 5,
			Wall =		1 << 6,
			Effect =	1 << 7,
			Melee =		1 << 8,
		}

		[System.FlagsAttribute]
		public enum EWeaponAttackType
		{
			None =	1 << 0,
			Attack =1 << 1,
			Buff = 	1 << 2,
			Nerf = 	1 << 3,
		}

		public class Weapon
		{
			public Weapon(string name,float reactionTimeMin,float reactionTimeMax,EFiringMethod firingMethod, EWeaponAttackType attackTypes)
			{
				m_name = name;
				// The hash is computed once here and, with no setter on the name, always matches
				// it.
				m_hashedName = Engine.HashUtils.HashString(name);
				m_firingMethod = firingMethod;
				m_attackTypes = attackTypes;
				m_reactionTimeMin = reactionTimeMin;
				m_reactionTimeMax = reactionTimeMax;
			}

			private string m_name;
			private int m_hashedName;
			private EFiringMethod m_firingMethod;
			private EWeaponAttackType m_attackTypes;
			private float m_reactionTimeMin;
			private float m_reactionTimeMax;


			public string Name
			{
				get{return m_name;}
			}
			
			public int NameHashed
			{
				get{return m_hashedName;}
			}

			public float ReactionTimeMin
			{
				get{return m_reactionTimeMin;}
			}

			public float ReactionTimeMax
			{
				get{return m_reactionTimeMax;}
			}
			
			public EFiringMethod FiringMethod
			{
				get{return m_firingMethod;}
			}

			public EWeaponAttackType AttackTypes
			{
				get{return m_attackTypes;}
			}

			public bool IsValid
			{
				// Only the name is checked; reaction times and flags are not.
				get{return m_name != null;}
			}
		};

		public VehicleWeaponInfo(string vehicleName, Weapon[] weapons)
		{
			m_vehicleName = vehicleName;
			m_vehicleNameHashed = Engine.HashUtils.HashString(vehicleName);
			// The array is kept by reference, so later edits to the caller's array show through
			// Weapons.
			m_weapons = weapons;
		}

		private string m_vehicleName;
		private int m_vehicleNameHashed;
		private Weapon[] m_weapons;

		public string Name
		{
			get{return m_vehicleName;}
		}

		public int NameHash
		{
			get{return m_vehicleNameHashed;}
		}

		public Weapon[] Weapons
		{
			get{return m_weapons;}
		}

		public bool IsValid
		{
			get{return m_vehicleName != null;}
		}

	};

	public class FlagInformation
	{
		public FlagInformation(GameDesign.GDContraptionObjectiveFlag inFlag, List<Engine.AIWaypointComponent> inWaypoints)
		{
			m_flag = inFlag;

			List<Engine.AIWaypointComponent> foundSpawnWaypoints = new List<Engine.AIWaypointComponent>();
			int numWaypoints = inWaypoints.Count;
			// Keeps only waypoints whose ForTeam equals the flag's team; for example five
			// waypoints with two matching give a two-element array, and an empty list gives an
			// empty array.
			for(int i=0;i<numWaypoints;i++)
			{
				if(inWaypoints[i].ForTeam == inFlag.TeamId)
				{
					foundSpawnWaypoints.Add(inWaypoints[i]);
				}
			}

			m_defensiveWaypoints= foundSpawnWaypoints.ToArray();
		}

		private GameDesign.GDContraptionObjectiveFlag m_flag;
		private Engine.AIWaypointComponent[] m_defensiveWaypoints;

		public GameDesign.GDContraptionObjectiveFlag Flag
		{
			get{return m_flag;}
		}

		public Vector3 SpawnLocation
		{
			get{return m_flag.SpawnPosition;}
		}

		public GameObject RootObject
		{
			// Assumes the flag sits under a parent transform; with no parent this access throws.
			get{return m_flag.transform.parent.gameObject;}
		}

		public Engine.AIWaypointComponent[] DefensiveWaypoints
		{
			get{return m_defensiveWaypoints;}
		}

		public Gameplay.TeamManager.TeamID TeamId
		{
			get{return m_flag.TeamId;}
		}
	}
}
