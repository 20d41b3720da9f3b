using System.Collections.Generic;
using UnityEngine;

namespace GameDesign
{
    /// <summary>
    /// Drives one group of effects that a vehicle carries outside its own hierarchy: it links the
    /// group's FX to the vehicle, plays and stops them by name hash for it, and while the vehicle
    /// is out of sight of the cameras (at the group's radius) it holds back the looping FX that
    /// may be culled, playing them again once the vehicle is back in sight.
    /// </summary>
    public class GDVehicleFXController : MonoBehaviour
    {
        private GDVisibilityComponent m_visibility;
        private GDVisibilityComponent.ERadius m_radius;
        private GDFX[] m_fx;

        /// <summary>
        /// The FX played through this controller and not stopped since.
        /// </summary>
        private List<GDFX> m_playing;

        /// <summary>
        /// The looping FX held back while the vehicle is out of sight.
        /// </summary>
        private List<GDFX> m_culled;

        private bool m_visible = true;

        public void Initialise(GDVehicleObject vehicle, GDVisibilityComponent.ERadius radius)
        {
            m_radius = radius;
            m_playing = new List<GDFX>(8);
            m_culled = new List<GDFX>(8);

            m_fx = GetComponentsInChildren<GDFX>(true);
            for (int i = 0, count = m_fx.Length; i < count; ++i)
            {
                m_fx[i].OnLinkWithObject(vehicle);
            }

            m_visibility = vehicle.GetGameplayComponent<GDVisibilityComponent>();
            if (m_visibility != null)
            {
                m_visible = m_visibility.IsVisible(radius);
                m_visibility.Register(radius, OnEnterCameraRadius, OnLeaveCameraRadius, null);
            }
        }

        public void PlayFX(int nameHash)
        {
            for (int i = 0, count = m_fx.Length; i < count; ++i)
            {
                if (m_fx[i].NameHash == nameHash)
                {
                    Play(m_fx[i]);
                }
            }
        }

        public void PlayFX(HashSet<int> nameHashes)
        {
            for (int i = 0, count = m_fx.Length; i < count; ++i)
            {
                if (nameHashes.Contains(m_fx[i].NameHash))
                {
                    Play(m_fx[i]);
                }
            }
        }

        public void PlayFX(HashSet<int> nameHashes, float scale)
        {
            for (int i = 0, count = m_fx.Length; i < count; ++i)
            {
                if (nameHashes.Contains(m_fx[i].NameHash))
                {
                    m_fx[i].SetScale(scale);
                    Play(m_fx[i]);
                }
            }
        }

        public void StopFX(int nameHash, bool clear)
        {
            for (int i = 0, count = m_fx.Length; i < count; ++i)
            {
                if (m_fx[i].NameHash == nameHash)
                {
                    Stop(m_fx[i], clear);
                }
            }
        }

        public void StopFX(HashSet<int> nameHashes, bool clear)
        {
            for (int i = 0, count = m_fx.Length; i < count; ++i)
            {
                if (nameHashes.Contains(m_fx[i].NameHash))
                {
                    Stop(m_fx[i], clear);
                }
            }
        }

        /// <summary>
        /// Run now and then by the vehicle: forgets the FX that have finished playing.
        /// </summary>
        public void Cleanup()
        {
            m_playing.RemoveAll(fx => !fx.IsPlaying);
        }

        public void OnDestroy()
        {
            if (m_visibility != null)
            {
                m_visibility.Unregister(m_radius, OnEnterCameraRadius, OnLeaveCameraRadius, null);
                m_visibility = null;
            }
        }

        private void Play(GDFX fx)
        {
            if (!m_visible && fx.IsCullable && fx.IsALoop)
            {
                if (!m_culled.Contains(fx))
                {
                    m_culled.Add(fx);
                }
                return;
            }

            fx.Play();
            if (!m_playing.Contains(fx))
            {
                m_playing.Add(fx);
            }
        }

        private void Stop(GDFX fx, bool clear)
        {
            m_culled.Remove(fx);
            m_playing.Remove(fx);

            if (clear)
            {
                fx.Clear();
            }
            else
            {
                fx.Stop();
            }
        }

        private void OnEnterCameraRadius()
        {
            m_visible = true;

            for (int i = 0, count = m_culled.Count; i < count; ++i)
            {
                Play(m_culled[i]);
            }
            m_culled.Clear();
        }

        private void OnLeaveCameraRadius()
        {
            m_visible = false;

            for (int i = m_playing.Count - 1; i >= 0; --i)
            {
                GDFX fx = m_playing[i];
                if (fx.IsCullable && fx.IsALoop && fx.IsPlaying)
                {
                    fx.Stop();
                    m_playing.RemoveAt(i);
                    m_culled.Add(fx);
                }
            }
        }
    }
}
