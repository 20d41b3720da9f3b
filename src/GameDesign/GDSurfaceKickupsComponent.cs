using UnityEngine;
using Engine;
using Gameplay;
using System.Collections.Generic;

namespace GameDesign
{
	/// <summary>
	/// Component used for playing kickup fx. Will check all child effects of the object to determine if the effect has finished
	/// playing.
	/// </summary>
	public class GDKickupsFXComponent : MonoBehaviour
	{
		public GDSurfaceKickups KickupsAsset;

		/// <summary>
		/// Gets a value indicating whether this <see cref="GameDesign.GDKickupsFXComponent"/> is playing. Used to determine
		/// when this component should be released back into the ObjectPool.
		/// </summary>
		public bool IsPlaying
		{
			// Playing while any child GDFX plays; an effect with no children reports not playing,
			// and so is released on the next cleanup.
			get
			{
				int gdFXCount = m_fx.Length; 
				for(int i = 0 ; i <gdFXCount ; ++i)
				{
					if(m_fx[i].IsPlaying)
					{
						return true;
					}
				}
				
				return false;
			}
		}
		
		public void Initalise(GDSurfaceKickups kickupsFXAsset)
		{
			// Find all child gd Fx objects that will be used to control playback of the kickups
			m_fx = GetComponentsInChildren<GDFX>(true);			
			
			GameObject = gameObject;
			Transform = transform;
		}
		
		public void PlayFX()
		{
			// For each child 
			int fxCount = m_fx.Length;
			for (int i = 0; i < fxCount; ++i)
			{
				m_fx[i].Play();
			}
		}
		
		public void StopFX()
		{
			int fxCount = m_fx.Length;
			for (int i = 0; i < fxCount; ++i)
			{
				m_fx[i].Stop();
			}
		}


		GDFX[] m_fx;
		
		public UnityEngine.Transform Transform;
		public UnityEngine.GameObject GameObject;
	}

	/// <summary>
	/// Management of the kickups fx pool.
	/// </summary>
	public class GDKickupsFXPool : GDObjectPool<GDKickupsFXComponent>
	{
		/// <summary>
		/// Pool size of the number of kickup fx objects that will be created.
		/// </summary>
		static private readonly int s_kickupsPoolSize = 32;
		
		/// <summary>
		/// Always 32 objects whatever the asset; GetKickupFX returns null when all of them are out.
		/// </summary>
		public GDKickupsFXPool(GDSurfaceKickups fx, GameObject parentObject): base(s_kickupsPoolSize)
		{
			m_scratchList = new List<GDKickupsFXComponent>(s_kickupsPoolSize);
			
			for (int i = 0; i < s_kickupsPoolSize; ++i)
			{
				// Create the geometry as a child of the pool's parent object
				GameObject fxObject = (GameObject)GameObject.Instantiate(fx.PfxPrefab, Vector3.zero, Quaternion.identity);
				fxObject.transform.SetParent(parentObject.transform, false);
				
				// Add GDKickupsFXComponent
				GDKickupsFXComponent GDKickupsFXComponent = fxObject.AddComponent<GDKickupsFXComponent>();
				
				GDKickupsFXComponent.KickupsAsset = fx;
				GDKickupsFXComponent.Initalise(fx);
				
				fxObject.SetActive(false);
				
				m_available.Add(GDKickupsFXComponent);
			}
		}
		
		/// <summary>
		/// Gets a GDKickupsFXComponent from the pool.
		/// </summary>
		/// <returns>GDKickupsFXComponent.</returns>
		public GDKickupsFXComponent GetKickupFX()
		{
			// Get the GDKickupsFXComponent from the pool
			GDKickupsFXComponent kickup = GetAvailableObject();
			if (kickup != null)
			{
				// Activate the FX object
				kickup.GameObject.SetActive(true);
				
				// Play FX
				kickup.PlayFX();
			}

			return kickup;
		}
		
		/// <summary>
		/// Releases the GDKickupsFXComponent back into the pool.
		/// </summary>
		public void ReleaseKickupFX(GDKickupsFXComponent kickup)
		{
			if (kickup != null)
			{
				// Stop the fx from playing
				kickup.StopFX();
			}
		}
			

		/// <summary>
		/// Cleanups all gameobjects that have finished playing their fx.
		/// </summary>
		public void CleanupFinishedFX()
		{
			// Collect then release, so m_used is not modified during its own enumeration.
			m_scratchList.Clear();
			
			HashSet<GDKickupsFXComponent>.Enumerator itr = m_used.GetEnumerator();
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
				GDKickupsFXComponent GDKickupsFX = m_scratchList[i];
				
				GDKickupsFX.GameObject.SetActive(false);
				ReleaseObject(GDKickupsFX);
			}
			
			m_scratchList.Clear();
		}
		

		/// <summary>
		/// Force all gameobject within the pool to stop and deactive.
		/// </summary>
		public void ClearAllFX()
		{
			HashSet<GDKickupsFXComponent>.Enumerator itr = m_used.GetEnumerator();
			while (itr.MoveNext())
			{	
				itr.Current.StopFX();
				itr.Current.GameObject.SetActive(false);
				m_available.Add(itr.Current);
			}
			
			m_used.Clear();	
		}

		List<GDKickupsFXComponent> m_scratchList;		
	}
}
