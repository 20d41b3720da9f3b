/*
 * Projectile life states, plus the callbacks a listener gets from GDProjectileLogic: bounces,
 * target and non-target hits with impact point and normal, expiry, and the start and end of a
 * return trip.
 */
using UnityEngine;

namespace GameDesign
{
    /// <summary>
    /// Dead is 0, so an unset state reads as Dead.
    /// </summary>
    public enum EProjectileState
    {
        Dead,
        Alive,
        Dying
    }

    public interface IGDProjectileEventReceiver
    {
        void OnProjectileBounced(GDProjectileLogic projectileLogic, Collider collider, Vector3 impactPosition, Vector3 hitNormal);
        void OnProjectileHitTarget(GDProjectileLogic projectileLogic, GDObject obj, Vector3 impactPosition, Vector3 hitNormal, bool critical);
        void OnProjectileHitNonTarget(GDProjectileLogic projectileLogic, Collider collider, Vector3 impactPosition, Vector3 hitNormal);
        void OnProjectileExpired(GDProjectileLogic projectileLogic, Vector3 position);

        void OnProjectileStartsReturning(GDProjectileLogic projectileLogic, Vector3 position);
        void OnProjectileReturned(GDProjectileLogic projectileLogic, Vector3 position);
    }
}
