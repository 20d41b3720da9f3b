/*
 * Plays and stops the effects on a spawned world-FX prefab as described by a GDWorldFX asset.
 * Initalise caches every GDFX under the prefab, including inactive ones; when the asset does not
 * play everything, it builds a set of name hashes from PlaySpecificGDFX. PlayFX and StopFX then
 * act either on all cached effects or only on those whose NameHash is in that set. With ForceStop,
 * Update counts down from ForceStopDuration and calls StopFX once the timer is used up. When
 * played on a moving platform, the object keeps its platform-relative pose each frame. Initalise
 * must run before any other member is used.
 */
using UnityEngine;
using Engine;
using System.Collections.Generic;

namespace GameDesign
{
    public class GDWorldFXComponent : MonoBehaviour
    {
        /// <summary>
        /// Filled by Initalise with this component's own transform and game object.
        /// </summary>
        public Transform Transform;
        public GameObject GameObject;


        private GDWorldFX m_worldFXAsset;
        private GDFX[] m_fx;                                        // cache of FX on spawned prefab
        private HashSet<int> m_specificFX; // set used to play specific FX on prefab     
        /// <summary>
        /// ForceStop countdown in seconds, reset by Initalise and each PlayFX.
        /// </summary>
        float m_coundownTimer;
        /// <summary>
        /// Platform followed by Update; null means the object stays where it is.
        /// </summary>
        GDMovingPlatform m_attachedToMovingPlatform;
        Vector3 m_movingPlatformLocalPosition;
        Quaternion m_movingPlatformLocalRotation;

        // -----------------------------------------------------------------------


        public bool IsPlaying
        {
            get

            {
                // True if any cached effect is playing, including ones outside the specific set;
                // false when the prefab has none.
                for (int i = 0, count = m_fx.Length; i < count; i++)
                {
                    if (m_fx[i].IsPlaying)
                    {
                        return true;
                    }
                }

                return false;
            }
        }


        public GDWorldFX WorldFXAsset
        {
            get
            {
                return m_worldFXAsset;
            }
        }



        // -----------------------------------------------------------------------

        public void Update()
        {
            if (m_worldFXAsset.ForceStop)
            {
                // After the timer runs out it is not reset here, so StopFX is called again every
                // frame until PlayFX restarts the countdown.
                if (m_coundownTimer <= 0.0f)
                {
                    StopFX();
                }
                else
                {
                    m_coundownTimer -= Time.deltaTime;
                }
            }

            if (m_attachedToMovingPlatform != null)
            {
                // The platform-relative pose captured in PlayFX is mapped back through the
                // platform's current pose and written to the local transform.
                Transform.localPosition = m_attachedToMovingPlatform.CachedTransformPoint(m_movingPlatformLocalPosition);
                Transform.localRotation = m_attachedToMovingPlatform.CachedRotation * m_movingPlatformLocalRotation;
            }
        }

        // -----------------------------------------------------------------------

        public void Initalise(GDWorldFX worldFXAsset)
        {
            m_worldFXAsset = worldFXAsset;
            this.Transform = transform;
            this.GameObject = gameObject;
            // Passing true includes effects on inactive children.
            m_fx = GetComponentsInChildren<GDFX>(true);

            if (false == m_worldFXAsset.PlayAllGDFXOnPrefab)
            {
                // create a set for the names of the specific FX on the prefab to play     
                m_specificFX = new HashSet<int>();


                for (int i = 0, count = m_worldFXAsset.PlaySpecificGDFX.Length; i < count; ++i)
                {
                    // Names are hashed with HashUtils.HashString and later compared with
                    // GDFX.NameHash, so both must hash the same way; duplicate names collapse to
                    // one entry.
                    m_specificFX.Add(HashUtils.HashString(m_worldFXAsset.PlaySpecificGDFX[i]));
                }
            }

            if (m_worldFXAsset.ForceStop)
            {
                m_coundownTimer = m_worldFXAsset.ForceStopDuration;
            }
        }

        // -----------------------------------------------------------------------

        public void PlayFX(GDMovingPlatform attachedToMovingPlatform)
        {
            m_attachedToMovingPlatform = attachedToMovingPlatform;
            if (m_attachedToMovingPlatform != null)
            {
                // The pose is captured relative to the platform at play time; passing null clears
                // the attachment, so Update stops following.
                m_movingPlatformLocalPosition = m_attachedToMovingPlatform.CachedInverseTransformPoint(Transform.localPosition);
                m_movingPlatformLocalRotation = Quaternion.Inverse(m_attachedToMovingPlatform.CachedRotation) * Transform.localRotation;
            }

            if (m_worldFXAsset.PlayAllGDFXOnPrefab)
            {
                int count = m_fx.Length;

                for (int i = 0; i < count; i++)
                {
                    // Every effect gets its scale before any of them starts playing.
                    m_fx[i].SetScale(m_worldFXAsset.Scale);
                }

                for (int i = 0; i < count; i++)
                {
                    m_fx[i].Play();
                }
            }
            else
            {
                // play just the specified FX on the prefab  
                for (int i = 0, count = m_fx.Length; i < count; i++)
                {
                    GDFX currentFX = m_fx[i];

                    if (m_specificFX.Contains(currentFX.NameHash))
                    {
                        currentFX.SetScale(m_worldFXAsset.Scale);
                        currentFX.Play();
                    }
                }
            }

            if (m_worldFXAsset.ForceStop)
            {
                // Each play restarts the full force-stop countdown.
                m_coundownTimer = m_worldFXAsset.ForceStopDuration;
            }
        }

        // -----------------------------------------------------------------------

        public void StopFX()
        {
            // m_specificFX only exists when PlayAllGDFXOnPrefab is false, which is exactly when
            // the second branch runs.
            if (m_worldFXAsset.PlayAllGDFXOnPrefab)
            {
                // stop entire FX on playing prefab     
                for (int i = 0, count = m_fx.Length; i < count; i++)
                {
                    m_fx[i].Stop();
                }
            }
            else
            {
                // stop just the specified FX from prefab where playing
                for (int i = 0, count = m_fx.Length; i < count; i++)
                {
                    GDFX currentFX = m_fx[i];

                    if (m_specificFX.Contains(currentFX.NameHash))
                    {
                        currentFX.Stop();
                    }
                }
            }
        }

        // -----------------------------------------------------------------------
    }
}
