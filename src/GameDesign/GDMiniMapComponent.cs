/*
 * Supplies a minimap marker with a world object's position, rotation, state and team, and creates
 * the marker prefab linked back to this component. The default getters report Active or Inactive
 * from the object's status, identity rotation and a Neutral team, and subclasses override the
 * state and team getters.
 */
namespace GameDesign
{
	using Engine.UI;
	using UI;
	using UnityEngine;
	using Gameplay;

	public class GDMiniMapComponent : GDOsdComponent
	{
		public enum EMiniMapState
		{
			Inactive = 0,
			Active,
			Last
		};
		public enum ETeamAffiliation
		{
			Neutral = 0,
			TeamA,
			TeamB
		};

		[SerializeField]
		protected MiniMapComponent m_prefab;
		/// <summary>
		/// -1 means the prefab's instance ID has not been fetched yet; it is filled on the first
		/// call once a prefab is set, and stays -1 while no prefab is assigned.
		/// </summary>
		private int						m_prefabInstanceId = -1;

		public override void InitialiseComponent(GDObject self)
		{
			base.InitialiseComponent(self);
		}

		public virtual int GetPrefabInstanceID()
		{
			if(m_prefabInstanceId == -1 && m_prefab != null)
			{
				m_prefabInstanceId = m_prefab.GetInstanceID();
			}
			return m_prefabInstanceId;
		}

		public virtual MiniMapComponent InstantiatePrefab()
		{
			MiniMapComponent minimapInstance = UnityEngine.Object.Instantiate(m_prefab);
			if (minimapInstance != null)
			{
				// The link lets the new marker query this component for position, state and team.
				minimapInstance.LinkWorldObjectComponent(this);
			}
			
			return minimapInstance;
		}

		public virtual bool ShouldBeActive()
		{
			// The marker is hidden when the object is not Active, or when its modifications enable
			// InvisibleOnMiniMap; a null modification set counts as not hidden.
			return m_self.Status == GDObjectStatus.Active 
				&& (m_self.Modifications == null || !m_self.Modifications.IsEnabled(GDModification.InvisibleOnMiniMap))
				;
		}

		public virtual Vector3 GetWorldPosition()
		{
			return m_self.CachedPosition;
		}

		public virtual Quaternion GetRotation()
		{
			return Quaternion.identity;
		}

		public virtual int GetMiniMapState()
		{
			return (m_self.Status == GDObjectStatus.Active) ? (int)EMiniMapState.Active : (int)EMiniMapState.Inactive;
		}

		public virtual ETeamAffiliation GetTeamAffiliation()
		{
			return ETeamAffiliation.Neutral;
		}

	};
}
