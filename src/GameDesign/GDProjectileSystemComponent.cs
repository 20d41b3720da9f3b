using System.Collections.Generic;
using Engine;
using UnityEngine;

namespace GameDesign
{
    /// <summary>
    /// Base of the components that fire a weapon's projectile system (projectiles, shapes,
    /// lasers). It finds the muzzle and turret nodes that the asset names, works out where the
    /// weapon should aim, and turns the turret towards it.
    /// </summary>
    public abstract class GDProjectileSystemComponent : GDComponent
    {
        /// <summary>
        /// The weapon firing this system, set by the weapon when it initialises.
        /// </summary>
        protected GDWeaponComponent m_weapon;

        protected GDProjectileSystem m_projectileSystemAsset;

        /// <summary>
        /// The nodes the asset names as muzzles, in the asset's order.
        /// </summary>
        protected List<ModelNode> m_muzzleNodes = new List<ModelNode>(1);

        /// <summary>
        /// Whether the weapon has activated the system.
        /// </summary>
        protected bool m_isActive;

        private Transform m_horizontalNode;
        private Transform m_verticalNode;

        public GDWeaponComponent Weapon
        {
            get { return m_weapon; }
            set { m_weapon = value; }
        }

        public virtual GDProjectileSystem ProjectileSystemAsset
        {
            get { return m_projectileSystemAsset; }
            set { m_projectileSystemAsset = value; }
        }

        /// <summary>
        /// The speed of what the system fires, used to lead a moving target.
        /// </summary>
        public abstract float ProjectileSpeed { get; }

        /// <summary>
        /// After the weapon: the weapon hands the system its asset as it initialises, and activates
        /// it in its update, before the system's own initialisation and update read them.
        /// </summary>
        public override int GetUpdateOrder()
        {
            return GDWeaponComponent.UpdateOrder + 1;
        }

        public virtual void Activate()
        {
            m_isActive = true;
        }

        public virtual void Deactivate()
        {
            m_isActive = false;
        }

        protected virtual Vector3 GetMuzzlePosition()
        {
            return m_muzzleNodes.Count > 0 ? m_muzzleNodes[0].transform.position : transform.position;
        }

        /// <summary>
        /// Looks up the muzzle and turret nodes the asset names, on the owning object.
        /// </summary>
        protected void InitialiseNodes()
        {
            m_muzzleNodes.Clear();

            StringArray muzzleNames = m_projectileSystemAsset.MuzzleNodes;
            for (int i = 0, count = muzzleNames.Length; i < count; ++i)
            {
                ModelNode node = FindModelNode(muzzleNames[i]);
                if (node != null)
                {
                    m_muzzleNodes.Add(node);
                }
            }

            ModelNode horizontalNode = FindModelNode(m_projectileSystemAsset.HorizontallyRotatingNode);
            ModelNode verticalNode = FindModelNode(m_projectileSystemAsset.VerticallyRotatingNode);
            m_horizontalNode = horizontalNode != null ? horizontalNode.transform : null;
            m_verticalNode = verticalNode != null ? verticalNode.transform : null;
        }

        /// <summary>
        /// Puts the turret back as the model was made, such as after the object was disabled.
        /// </summary>
        protected void ResetDirections()
        {
            ResetNode(m_horizontalNode);
            ResetNode(m_verticalNode);
        }

        /// <summary>
        /// Works out where the weapon aims this frame. With a target to turn to (always, or while
        /// active, as the asset says) it is the direction to the target, led for the projectile
        /// speed and blended with the aim by the aim assist strength; otherwise it is the aim,
        /// tilted down by the default angle.
        /// </summary>
        protected void UpdateDirections(Vector3 currentForward, float projectileSpeed, out Vector3 direction, out Vector3 upDirection, out bool isTrackingTarget)
        {
            upDirection = m_self != null ? m_self.CachedUp : transform.up;
            direction = currentForward;
            isTrackingTarget = false;

            if (m_projectileSystemAsset == null)
            {
                return;
            }

            Vector3 aim = m_self != null ? m_self.CachedForward : currentForward;
            GDTargettingInstance targetting = m_weapon != null ? m_weapon.Targetting : null;
            if (targetting != null)
            {
                targetting.GetAimingDirection(out aim);

                if (m_isActive || m_projectileSystemAsset.AlwaysRotateToTarget)
                {
                    targetting.UpdateDirections(projectileSpeed);

                    Vector3 targetDirection;
                    if (targetting.GetTargetDirection(GetMuzzlePosition(), out targetDirection))
                    {
                        direction = Vector3.Slerp(aim, targetDirection, m_projectileSystemAsset.AimAssistStrength);
                        isTrackingTarget = true;
                        return;
                    }
                }
            }

            direction = aim;
            Vector3 right = Vector3.Cross(upDirection, aim);
            if (right.sqrMagnitude > 0.0f)
            {
                direction = Quaternion.AngleAxis(m_projectileSystemAsset.DefaultDownAngle, right.normalized) * aim;
            }
        }

        /// <summary>
        /// Turns the turret nodes towards the direction: at the turret's top speed while it tracks
        /// a target (at once when the asset sets none), at the recentring speed otherwise. The
        /// shooting angle is valid once the muzzle points within the asset's threshold of the
        /// direction, or always when the turret turns at once.
        /// </summary>
        protected void UpdateNodesRotation(Vector3 direction, Vector3 upDirection, bool isTrackingTarget, out bool isShootingAngleValid)
        {
            isShootingAngleValid = true;
            if (m_projectileSystemAsset == null || direction.sqrMagnitude == 0.0f)
            {
                return;
            }

            float deltaTime = GameTime.DeltaTime;
            float maxSpeed = m_projectileSystemAsset.MaxTurretRotationSpeed;
            GDProjectileSystem.ERotationSpeedLimit limit = m_projectileSystemAsset.LimitRotation;

            if (m_horizontalNode != null)
            {
                Vector3 flatDirection = Vector3.ProjectOnPlane(direction, upDirection);
                if (flatDirection.sqrMagnitude > 0.0f)
                {
                    Quaternion yaw = Quaternion.LookRotation(flatDirection, upDirection);
                    // A node that also turns vertically takes the full direction below.
                    if (m_horizontalNode != m_verticalNode)
                    {
                        TurnNode(m_horizontalNode, yaw, isTrackingTarget, maxSpeed, (limit & GDProjectileSystem.ERotationSpeedLimit.Horizontal) != 0, deltaTime);
                    }
                }
            }

            if (m_verticalNode != null)
            {
                bool limited = (limit & GDProjectileSystem.ERotationSpeedLimit.Vertical) != 0
                    || (m_verticalNode == m_horizontalNode && (limit & GDProjectileSystem.ERotationSpeedLimit.Horizontal) != 0);
                TurnNode(m_verticalNode, Quaternion.LookRotation(direction, upDirection), isTrackingTarget, maxSpeed, limited, deltaTime);
            }

            if (maxSpeed > 0.0f && m_muzzleNodes.Count > 0)
            {
                float angle = Vector3.Angle(m_muzzleNodes[0].transform.forward, direction);
                isShootingAngleValid = angle <= m_projectileSystemAsset.RotationShootingThresholdAngle;
            }
        }

        private void TurnNode(Transform node, Quaternion rotation, bool isTrackingTarget, float maxSpeed, bool limited, float deltaTime)
        {
            if (!isTrackingTarget)
            {
                node.rotation = Quaternion.Slerp(node.rotation, rotation, Mathf.Clamp01(m_projectileSystemAsset.RecentreSpeed * deltaTime));
            }
            else if (limited && maxSpeed > 0.0f)
            {
                node.rotation = Quaternion.RotateTowards(node.rotation, rotation, maxSpeed * deltaTime);
            }
            else
            {
                node.rotation = rotation;
            }
        }

        private ModelNode FindModelNode(string nodeName)
        {
            if (string.IsNullOrEmpty(nodeName))
            {
                return null;
            }

            if (m_self != null)
            {
                return m_self.GetModelNode(nodeName);
            }

            ModelNode[] nodes = GetComponentsInChildren<ModelNode>(true);
            for (int i = 0; i < nodes.Length; ++i)
            {
                if (nodes[i].Name == nodeName)
                {
                    return nodes[i];
                }
            }
            return null;
        }

        private static void ResetNode(Transform node)
        {
            if (node != null)
            {
                ModelNode modelNode = node.GetComponent<ModelNode>();
                if (modelNode != null)
                {
                    modelNode.ResetTransform();
                }
            }
        }
    }
}
