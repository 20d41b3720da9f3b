/*
 * Takes over the previous camera's data and velocity on activation, then drifts the camera along
 * that velocity every frame while damping it toward zero.
 */
using Engine;
using UnityEngine;

namespace Gameplay
{
  public class CameraLogicExtrapolate : CameraLogic
  {
    private float m_dampening;
    private Vector3 m_velocity;

    public CameraLogicExtrapolate()
    {
    }

    public float Dampening
    {
      get
      {
        return m_dampening;
      }
      set
      {
        m_dampening = value;
      }
    }

    public override void OnActivate(CameraLogic previousLogic)
    {
      m_data = previousLogic.Data;
      m_velocity = previousLogic.GetVelocity();
    }

    public override void Update()
    {
      // Keeps the fraction 1 - Dampening*dt, clamped to the range 0 to 1; for example, Dampening 2
      // at dt 0.1 keeps 80% of the velocity.
      float velocityScale = Mathf.Clamp01(1f - Dampening * Time.deltaTime);
      m_velocity = m_velocity * velocityScale;
      var transform = m_data.Transform;
      transform.Position = transform.Position + m_velocity * Time.deltaTime;
      m_data.Transform = transform;
    }

    public override Vector3 GetVelocity()
    {
      return m_velocity;
    }
  }
}
