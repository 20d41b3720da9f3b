/*
 * Plays a hammer strike in front of its owner. Play casts a ray down to find the ground ahead,
 * sets the hammer behaviour's offset so the impact point lands there, and restarts the "hit" state
 * from its start. The animation then calls HammerHit, which reports the hit point to the linked
 * weapon component.
 */
using UnityEngine;
using Player;
using Engine;

namespace GameDesign
{
	public class GDHammerFX : GDFX
	{
		[SerializeField] GDWeapon m_hammerWeapon;

		[SerializeField] float m_distanceToObjectFront = 5.0f;
		[SerializeField] GameObject m_hammerBaseImpactLocation;
		[SerializeField] GameObject m_hammerHitPoint;

		private Animator m_animator;
		private GDAnimationBehaviourHammer m_hammerAnimBehaviour;
		private int m_hitStateNameHash;
		private Vector3 m_hitPointOffset;
		private GDWeaponComponent m_weapon;
		private RaycastHit[] m_raycastHit;

		public override bool IsPlaying { get { return false; } }

		public override void Awake()
		{
			base.Awake();

			m_hitStateNameHash = Animator.StringToHash("hit");
			m_animator = GetComponent<Animator>();
			m_hammerAnimBehaviour = m_animator.GetBehaviour<GDAnimationBehaviourHammer>();
			m_raycastHit = new RaycastHit[4];
		}

		public override void OnLinkWithObject(GDObject obj)
		{
			base.OnLinkWithObject(obj);
			// This is the impact point in the animator's local space, taken at link time as the
			// rest position that the strike offset is measured from.
			m_hitPointOffset = m_animator.transform.InverseTransformPoint(m_hammerBaseImpactLocation.transform.position);
			m_weapon = obj.GetWeaponComponent(m_hammerWeapon);
		}

		public override void Play()
		{
			// offset the hit point to match the ground position
			Vector3 rayStartPoint = m_ownerObject.CachedCentre + m_ownerObject.CachedForward * (m_ownerObject.Bounds.extents.z + m_distanceToObjectFront);
			// Mask 1 tests only layer 0. The ray starts 10 units above the aimed point and runs 20
			// down, so it finds ground up to 10 above or below that point; with no hit, the
			// unadjusted point is used.
			int mask = 1;
			int raycastCount = Physics.RaycastNonAlloc(rayStartPoint + Vector3.up * 10, -Vector3.up, m_raycastHit, 20.0f, mask, QueryTriggerInteraction.Ignore);
			if (raycastCount > 0)
			{
				int closestIndex = m_raycastHit.GetClosestIndex(raycastCount);
				rayStartPoint = m_raycastHit[closestIndex].point;
			}

			Vector3 hitPointLocal = m_animator.transform.InverseTransformPoint(rayStartPoint);
			Vector3 needOffset = hitPointLocal - m_hitPointOffset;


			m_hammerAnimBehaviour.Offset = needOffset;
			m_animator.Play(m_hitStateNameHash, 0, 0.0f);
		}
		
		// This function is called by the hammer animation.
		public void HammerHit()
		{
			if (m_weapon != null)
			{
				m_weapon.OnCustomHitEvent(m_hammerHitPoint.transform.position);
			}
		}
	}
}
