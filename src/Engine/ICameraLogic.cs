/*
 * Camera logic: CameraLogicData is the value passed between logics, transitions and render
 * cameras, and CameraLogic is the base each logic derives from. The base tracks activation and how
 * long a logic has been active, and keeps a target. It also applies a list of camera effects to
 * its data, in order. Subclasses write m_data in Update, and callers read it back through Data.
 */
using System.Collections.Generic;

using UnityEngine;

using Gameplay;
using GameDesign;
using Game;
using Engine.Audio;
using Engine.Graphics;


namespace Engine
{
    public struct CameraLogicData
    {
        /// <summary>
        /// These match a standard Unity camera: a 60 degree field of view, near clip 0.3 and far
        /// clip 1000. A plain new CameraLogicData() leaves all of them at 0.
        /// </summary>
        public static CameraLogicData Default
        {
            get
            {
                CameraLogicData d = new CameraLogicData();
                d.Transform = GenericTransform.Identity;
                d.AudioTransform = GenericTransform.Identity;
                d.FieldOfView = 60.0f;
                d.NearClip = 0.3f;
                d.FarClip = 1000.0f;
                return d;
            }
        }
        public GenericTransform Transform;
        /// <summary>
        /// The transform the audio listener uses; the logics shown here set it equal to Transform.
        /// </summary>
        public GenericTransform AudioTransform;
        public float FieldOfView;
        public float NearClip;
        public float FarClip;
    }


    public class CameraLogic
    {
        //-------------------
        // Public properties

        public CameraLogicData Data { get { return m_data; } }

        public GenericTransform Transform { get { return m_data.Transform; } }
        public GenericTransform AudioTransform { get { return m_data.AudioTransform; } }
        public float FieldOfView { get { return m_data.FieldOfView; } }

        public bool IsActive { get { return m_isActive; } }
        public float ActiveDuration { get { return m_activeDuration; } }

        public GDObject Target { get { return m_target; } set { m_target = value; } }

        public float AudioAttenuationScalingFactor { get { return m_listenerProperties.ScaleFactor; } }
        public SoundEventDescription AudioMixingSoundEventDescription { get { return m_listenerProperties.MixingEvent; } }

        public virtual bool InDebugCameraRotation { get { return false; } }


        //-------------------
        // Instance access

        public CameraLogic()
        {
            m_cameraEffects = new List<ICameraEffect>(1);
        }


        //-------------------
        // Interface

        public virtual string GetEditorName()
        {
            return GetType().Name;
        }


        public virtual void OnInitialise()
        {
        }


        public virtual void OnDestroy()
        {
        }


        /// <summary>
        /// The timer resets only on a change from inactive to active, so activating an already
        /// active logic keeps counting.
        /// </summary>
        public virtual void OnActivate(CameraLogic previousLogic)
        {
            if (!m_isActive)
            {
                m_activeDuration = 0.0f;
            }
            m_isActive = true;
        }


        public virtual void OnDeactivate(CameraLogic nextLogic)
        {
            m_isActive = false;
        }


        /// <summary>
        /// Overrides that do not call this leave ActiveDuration unchanged.
        /// </summary>
        public virtual void Update()
        {
            if (m_isActive)
            {
                m_activeDuration += Time.deltaTime;
            }
        }


        public virtual Vector3 GetFocusPosition()
        {
            return Vector3.zero;
        }


        public virtual Vector3 GetVelocity()
        {
            return Vector3.zero;
        }


        public virtual void Reset()
        {

        }

        public virtual void ApplyCameraEffects()
        {
            // Effects run in the order they were added, each receiving m_data by reference and
            // seeing the changes made by the ones before it.
            for (int i = 0, count = m_cameraEffects.Count; i < count; ++i)
            {
                m_cameraEffects[i].Apply(ref m_data);
            }
        }

        public void AddCameraEffect(ICameraEffect cameraEffect)
        {
            // The same effect may be added more than once; RemoveCameraEffect removes only its
            // first occurrence.
            m_cameraEffects.Add(cameraEffect);
        }

        public void RemoveCameraEffect(ICameraEffect cameraEffect)
        {
            m_cameraEffects.Remove(cameraEffect);
        }


        public virtual void PlayZoomEffect(CameraZoomEffect effect)
        {

        }

        public virtual bool BypassCameraHighlights()
        {
            return false;
        }


        //-------------------
        // Members

        protected bool m_isActive = false;
        protected float m_activeDuration = 0.0f;

        protected GDObject m_target = null;

        protected List<ICameraEffect> m_cameraEffects = null;

        /// <summary>
        /// Starting from Default gives every logic usable lens values before its first Update.
        /// </summary>
        protected CameraLogicData m_data = CameraLogicData.Default;

        protected ListenerProperties m_listenerProperties = new ListenerProperties();
    }
}
