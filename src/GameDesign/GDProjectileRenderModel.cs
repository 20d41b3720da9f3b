/*
 * Draws one projectile as its own instance of the data's model prefab, created hidden and inactive
 * at construction and destroyed in OnDestroy. Start places and orients the instance, picks a spin,
 * shows its mesh renderers and plays its GDFX effects. Update then follows the projectile logic
 * each frame, rotating and scaling the instance. When the logic stops being Alive, the meshes are
 * hidden and the effects stopped; the instance stays active until no effect is playing or five
 * seconds pass. OnProjectileBounced changes the spin for the roll and random-bounce modes.
 */
using Engine;
using System;
using UnityEngine;

namespace GameDesign
{
    public class GDProjectileRenderModel : GDProjectileRender
    {
        private GDProjectileRenderDataModel m_data;
        private GameObject m_model;
        private MeshRenderer[] m_meshRenderers;
        private GDFX[] m_fx;
        private Vector3 m_rotationAxis;
        private float m_rotationSpeed;
        private float m_dyingCountdownTimer;

        public GDProjectileRenderModel(GDProjectileGameplayData gameplayData, GDProjectileRenderDataBase data) : base(gameplayData, data)
        {
            m_data = data as GDProjectileRenderDataModel;
            m_model = GameObject.Instantiate(m_data.ModelPrefab);
            m_model.SetActive(false);
            // Keeps the instance out of the Hierarchy window while it exists.
            m_model.hideFlags = HideFlags.HideInHierarchy;

            m_meshRenderers = m_model.GetComponentsInChildren<MeshRenderer>();
            // Passing true also returns effects on inactive objects.
            m_fx = m_model.GetComponentsInChildren<GDFX>(true);
        }

        public GDProjectileRenderDataModel Data { get { return m_data; } }

        public override void OnDestroy()
        {
            GameObject.Destroy(m_model);
        }

        public override void Start(GDProjectileLogic projectileLogic)
        {
            m_state = EProjectileState.Alive;
            // The height offset is applied along world up, here and on every Alive update.
            m_model.transform.position = projectileLogic.Position + m_data.HeightOffset * Vector3.up;

            if (m_data.RotationMode == GDProjectileRenderDataModel.ERotationMode.AlignToVelocity)
            {
                m_model.transform.rotation = Quaternion.LookRotation(projectileLogic.Velocity);
            }
            else if (m_data.RotationMode == GDProjectileRenderDataModel.ERotationMode.RotateRandomly)
            {
                m_model.transform.rotation = UnityEngine.Random.rotationUniform;
                // RotateRandomly also picks a random world axis that Update spins the model
                // around.
                m_rotationAxis = UnityEngine.Random.rotationUniform * Vector3.up;
            }
            else
            {
                // Every other mode, including AlignHorizontallyToVelocity and the bounce modes,
                // starts with a random yaw and a vertical spin axis.
                m_model.transform.rotation = Quaternion.Euler(0.0f, UnityEngine.Random.Range(0.0f, 360.0f), 0.0f);
                m_rotationAxis = Vector3.up;
            }

            m_rotationSpeed = m_data.RotationSpeed;

            // Half the time, chosen at random, the spin runs the other way.
            if (m_rotationSpeed != 0.0f && UnityEngine.Random.Range(0, 2) == 0)
            {
                m_rotationSpeed = -m_rotationSpeed;
            }

            // Renderers are switched back on because the Alive-to-Dying step hides them.
            for (int i = 0, count = m_meshRenderers.Length; i < count; i++)
            {
                m_meshRenderers[i].enabled = true;
            }

            m_model.SetActive(true);

            for (int i = 0, count = m_fx.Length; i < count; i++)
            {
                m_fx[i].Play();
            }
        }

        public override void Update(GDProjectileLogic projectileLogic)
        {
            switch (m_state)
            {
                case EProjectileState.Dead:
                    break;
                case EProjectileState.Alive:

                    m_model.transform.position = projectileLogic.Position + m_data.HeightOffset * Vector3.up;

                    if (m_data.RotationMode == GDProjectileRenderDataModel.ERotationMode.AlignToVelocity ||
                        m_data.RotationMode == GDProjectileRenderDataModel.ERotationMode.AlignHorizontallyToVelocity)
                    {
                        Vector3 forward = projectileLogic.Velocity;

                        if (m_data.RotationMode == GDProjectileRenderDataModel.ERotationMode.AlignHorizontallyToVelocity)
                        {
                            forward.y = 0.0f;
                        }

                        // Using the model's current up as the hint keeps the roll from earlier
                        // frames, and the next step adds to that roll about the local forward
                        // axis. With velocity's y removed, the model stays level while facing its
                        // direction of travel.
                        m_model.transform.rotation = Quaternion.LookRotation(forward, m_model.transform.up);

                        if (m_rotationSpeed != 0.0f)
                        {
                            Quaternion additiveRotation = Quaternion.Euler(0f, 0f, (m_rotationSpeed * Time.deltaTime));

                            m_model.transform.rotation = m_model.transform.rotation * additiveRotation;
                        }
                    }
                    else
                    {
                        // Multiplying on the left turns the model about m_rotationAxis in world
                        // space. For example, 90 deg/s over a 0.02 s frame turns it 1.8 degrees.
                        Quaternion additiveRotation = Quaternion.AngleAxis(m_rotationSpeed * Time.deltaTime, m_rotationAxis);

                        m_model.transform.rotation = additiveRotation * m_model.transform.rotation;
                    }

                    // Size follows the projectile logic's lifetime, not a timer of its own; 2 s
                    // left of 8 s gives a ratio of 0.75.
                    float lifeRatio = 1.0f - (projectileLogic.Lifetime / projectileLogic.InitialLifetime);
                    float sizeOverLifetimeMultiplier = m_data.SizeOverLifetime.Evaluate(lifeRatio);
                    m_model.transform.localScale = Vector3.one * sizeOverLifetimeMultiplier;

                    // The model vanishes at once, while the instance stays active so the Dying
                    // step can wait for the effects.
                    if (projectileLogic.State != EProjectileState.Alive)
                    {
                        for (int i = 0, count = m_meshRenderers.Length; i < count; i++)
                        {
                            m_meshRenderers[i].enabled = false;
                        }

                        for (int i = 0, count = m_fx.Length; i < count; i++)
                        {
                            m_fx[i].Stop();
                        }

                        m_state = EProjectileState.Dying;
                        // Upper bound, in seconds, on the wait for effects.
                        m_dyingCountdownTimer = 5.0f;
                    }
                    break;
                case EProjectileState.Dying:
                    bool dying = true;
                    // The instance goes Dead as soon as no effect reports IsPlaying or the five
                    // seconds are used up, whichever comes first. It is then deactivated but kept,
                    // and Start activates it again.
                    m_dyingCountdownTimer -= Time.deltaTime;

                    if (m_dyingCountdownTimer > 0.0f)
                    {
                        for (int i = 0, count = m_fx.Length; i < count; i++)
                        {
                            if (m_fx[i].IsPlaying)
                            {
                                dying = false;
                                break;
                            }
                        }
                    }

                    if (dying)
                    {
                        m_model.SetActive(false);
                        m_state = EProjectileState.Dead;
                    }

                    break;
                default:
                    break;
            }
        }

        public override void OnProjectileBounced(GDProjectileLogic projectileLogic, Collider collider, Vector3 impactPosition, Vector3 hitNormal)
        {
            if (m_state == EProjectileState.Alive)
            {
                // Rolling needs a positive radius to turn speed into angular speed.
                if (projectileLogic.Radius > 0.0f && m_data.RotationMode == GDProjectileRenderDataModel.ERotationMode.RotateIntoRoll)
                {
                    // The velocity's part along the surface and an axis perpendicular to it and to
                    // the normal give rolling without slipping. For example, 2 m/s on a 0.5 m
                    // radius is 4 rad/s, about 229 deg/s.
                    Vector3 rollVelocity = VectorUtils.ProjectVectorOnPlane(projectileLogic.Velocity, hitNormal);
                    Vector3 rotationAxis = Vector3.Normalize(Vector3.Cross(hitNormal, rollVelocity));
                    float rotationSpeed = Mathf.Rad2Deg * (rollVelocity.magnitude / projectileLogic.Radius);

                    // Smooth out the sudden transition that occur if bounces are too abrupt
                    m_rotationAxis = Vector3.Slerp(m_rotationAxis, rotationAxis, 0.5f);
                    m_rotationSpeed = Mathf.Lerp(m_rotationSpeed, rotationSpeed, 0.5f);
                }
                else if (m_data.RotationMode == GDProjectileRenderDataModel.ERotationMode.RotateRandomBounce)
                {
                    m_rotationAxis = UnityEngine.Random.rotationUniform * Vector3.up;
                    // Each bounce rescales the current speed by a random factor from 0.5 to 1.5,
                    // so the changes compound across bounces.
                    m_rotationSpeed = UnityEngine.Random.Range(m_rotationSpeed * 0.5f, m_rotationSpeed * 1.5f);
                }
            }
        }
    }
}
