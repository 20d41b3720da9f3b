/*
 * Lets a GDAudioComponent run without an owning GDObject. Initialise caches the transform and
 * initialises with a null owner, so no owner update is hooked; instead Unity's Update moves the
 * proxy each frame, and a pooled StandaloneAudio update drives UpdateActivity while enabled,
 * unsubscribing on disable and destroy before the base release.
 */
using UnityEngine;
using Engine.Audio;

namespace GameDesign
{
    public class GDStandaloneAudioComponent : GDAudioComponent
    {
        //------------------

        public void Initialise()
        {
            m_transform = transform;

            // The null owner makes positioning use this transform directly.
            InitialiseComponent(null);
        }

        //------------------

        private void Update()
        {
            UpdatePosition();
        }

        //------------------

        void OnEnable()
        {
            GDModule.SubscribeToPooledUpdates(GDModule.EPooledUpdates.StandaloneAudio, UpdateActivity);
        }

        //------------------

        override public void OnDisable()
        {
            GDModule.UnsubscribeFromPooledUpdates(GDModule.EPooledUpdates.StandaloneAudio, UpdateActivity);

            base.OnDisable();
        }

        //------------------

        override public void OnDestroy()
        {
            GDModule.UnsubscribeFromPooledUpdates(GDModule.EPooledUpdates.StandaloneAudio, UpdateActivity);

            base.OnDestroy();
        }
    }
}
