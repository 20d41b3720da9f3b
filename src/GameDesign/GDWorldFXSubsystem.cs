using System;
using System.Collections.Generic;
using UnityEngine;
using Engine;
using Gameplay;

namespace GameDesign
{
	/// <summary>
	/// Pool of a fixed size, PoolSize objects, created once up front; Play returns null when all of
	/// them are in use.
	/// </summary>
	public class GDWorldFXPool : GDObjectPool<GDWorldFXComponent>
	{
		List<GDWorldFXComponent> m_scratchList;
		GDWorldFX m_worldFX;
		
		public GDWorldFXPool(GDWorldFX fx, GameObject parentObject): base(fx.PoolSize)
		{
			m_worldFX = fx;
			m_scratchList = new List<GDWorldFXComponent>(fx.PoolSize);
			int poolSize = fx.PoolSize;
			for (int i = 0; i < poolSize; ++i)
			{
				// Create the geometry as a child of the pool's parent object
				GameObject fxObject = (GameObject)GameObject.Instantiate(fx.FXPrefab, Vector3.zero, Quaternion.identity);
				fxObject.transform.SetParent(parentObject.transform, false);
				
				// Add GDWorldFXComponent
				GDWorldFXComponent wfx = fxObject.AddComponent<GDWorldFXComponent>();
				wfx.Initalise(fx);
				
				fxObject.SetActive(false);
				
				m_available.Add(wfx);
			}
		}
		
		public GDWorldFXComponent Play(ref GenericTransform transform, GDMovingPlatform attachedToMovingPlatform)
		{
			// Get the GDWorldFXComponent from the pool
			GDWorldFXComponent GDWorldFX = GetAvailableObject();
			if (GDWorldFX != null)
			{
				GDWorldFX.Transform.localPosition = transform.Position;
				GDWorldFX.Transform.localRotation = transform.Rotation;
				
				// Activate the FX object
				GDWorldFX.GameObject.SetActive(true);
				
				// Play FX
				GDWorldFX.PlayFX(attachedToMovingPlatform);
			}

			return GDWorldFX;
		}		

		/// <summary>
		/// Finished effects are collected first and released afterwards, because releasing changes
		/// m_used while it is being enumerated.
		/// </summary>
		public void CleanupFinishedFX()
		{
			m_scratchList.Clear();
			
			HashSet<GDWorldFXComponent>.Enumerator itr = m_used.GetEnumerator();
			while (itr.MoveNext())
			{
				// If the wxf has finished playing
				if (itr.Current.IsPlaying==false)
				{
					// Add the fx to the list for removal from the hashset
					m_scratchList.Add(itr.Current);
				}
			}
			
			int listCount = m_scratchList.Count;
			for (int i = 0; i < listCount; ++i)
			{
				GDWorldFXComponent GDWorldFX = m_scratchList[i];
				
				GDWorldFX.GameObject.SetActive(false);
				ReleaseObject(GDWorldFX);
			}
			
			m_scratchList.Clear();
		}		

		public void ClearAllFX()
		{
			// Moves each entry into m_available directly and empties m_used afterwards, which
			// avoids changing the set during enumeration.
			HashSet<GDWorldFXComponent>.Enumerator itr = m_used.GetEnumerator();
			while (itr.MoveNext())
			{	
				itr.Current.StopFX();
				itr.Current.GameObject.SetActive(false);
				m_available.Add(itr.Current);
			}
			
			m_used.Clear();	
		}
	}

	public class GDWorldFXSystem : GameSubsystem
	{
		// World FX play system.
		// Usage:
		//  * Call Play to emit FX at a specified world location
		//  * A pool of FX is also created and managed by the WorldFXSystem on registration of each GD_WorldFX
		//    that is created via the GD_WorldFX editor.
		
		private static GDWorldFXSystem s_instance;
		
		private Dictionary<GDWorldFX, GDWorldFXPool> m_fxPool;
		private GameObject m_worldFXObject;


		// ***********************************************************************
		//	PUBLIC FUNCTIONS
		// ***********************************************************************
		
		public GDWorldFXSystem()
		{
			s_instance = this;
		}

		public static GDWorldFXSystem Instance()
		{
			return s_instance;
		}
		
		public override void OnDestroy()
		{
			// Must match the subscriptions made in Initialise, or the events keep references to
			// this destroyed system.
			LevelFlowSystem.Instance().OnRestartFlow -= this.OnRestartLevelFlow;
			ClearAllFX();
			
			GDElementRegistry.OnWorldFXRegistered -= RegisterWorldFX;
			
			m_fxPool = null;
			UnityEngine.Object.Destroy(m_worldFXObject);
			
			s_instance = null;
		}
		
		
		// Called once by world on game startup
		public override void Initialise()
		{
			base.Initialise();
			m_fxPool = new Dictionary<GDWorldFX, GDWorldFXPool>();
			
			// Register to restart level
			LevelFlowSystem.Instance().OnRestartFlow += this.OnRestartLevelFlow;
			
			m_worldFXObject = new GameObject("WorldFX");
			
			// Initialise any GDWorldFX that have already been registered to create their pool of prefabbed GameObjects
			HashSet<GDWorldFX>.Enumerator itr = GDElementRegistry.WorldFX.GetEnumerator();
			while (itr.MoveNext())
			{
				GDWorldFX fx = itr.Current;
				RegisterWorldFX(fx);
			}
			
			GDElementRegistry.OnWorldFXRegistered += RegisterWorldFX;
		}
		
		public override void LateUpdate()
		{
			base.LateUpdate();
			// Cleanup fx that have stopped playing
			Dictionary<GDWorldFX, GDWorldFXPool>.Enumerator itr = m_fxPool.GetEnumerator();
			while (itr.MoveNext())
			{
				itr.Current.Value.CleanupFinishedFX();
			}
		}
		
		// Inform that in this system we need to know about LateUpdate changes
		public override GDUpdateType GetRequiredUpdates()
		{
			return GDUpdateType.LateUpdate;
		}
		
		/// <summary>
		/// Play the specified fx.
		/// </summary>
		/// <param name="fx">Fx Asset to play.</param>
		/// <param name="location">World location at which to play the FX.</param>
		public void Play(GDWorldFX fx, GenericTransform location, GDMovingPlatform attachedToPlatform = null)
		{
			// There is a subset of times that this can be called (before initialisation,
			// by some event calls like NPC looking around, which are still handled 
			// on this run through). Until all events are switched off at this point
			// ignore this call
			if (m_fxPool != null)
			{
				m_fxPool[fx].Play(ref location, attachedToPlatform);
			}
		}
		
		public void ClearAllFX()
		{
			Dictionary<GDWorldFX, GDWorldFXPool>.Enumerator itr = m_fxPool.GetEnumerator();
			while (itr.MoveNext())
			{
				itr.Current.Value.ClearAllFX();
			}
		}
		
		// ***********************************************************************
		//	PRIVATE FUNCTIONS
		// ***********************************************************************
		
		private void RegisterWorldFX(GDWorldFX fx)
		{
			GameObject parentObj = new GameObject(fx.name);
			parentObj.transform.SetParent(m_worldFXObject.transform);
			// The pool adds a GDWorldFXComponent to each created object
			m_fxPool.Add(fx, new GDWorldFXPool(fx, parentObj));
		}
		
		public void OnRestartLevelFlow()
		{
			ClearAllFX();
		}
	}
}
