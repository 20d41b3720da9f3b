/*
 * Plays a vehicle engine UI sound event for an avatar vehicle object through the owner's audio
 * component proxy. InitialiseComponent takes the audio asset from the vehicle model, falling back
 * to the vehicle asset, builds the SoundEvent and links it once to AudioObj. Object status changes
 * toggle the sound: it starts when the object becomes Active while idle and stops on any later
 * status change while playing, and OnBecomeInvalid also stops it.
 */
using UnityEngine;
using Engine;
using Engine.Audio;

namespace GameDesign
{
    [DebugLogOptions(0xC95BAE, typeof(GDAvatarVehicleAudioComponent), ShowLog = DebugEntryManager.ShowLogMode.On, ShowTimeStamp = false, ShowHierarchyIndicator = true, ShowPropertyLayout = true)]
    public class GDAvatarVehicleAudioComponent : GDComponent
    {
        /// <summary>
        /// Stays null when the owner is not a GDAvatarVehicleObject.
        /// </summary>
        private GDVehicleAudio  m_vehicleAudioAsset;
        private SoundEvent      m_vehicleSoundEvent;

        /// <summary>
        /// Tracks whether Activate last ran, so status changes toggle the sound rather than replay
        /// it.
        /// </summary>
        private bool m_active;

        public SoundEvent VehicleSoundEvent
        {
            get { return m_vehicleSoundEvent; }
        }

        public GDVehicleAudio VehicleAudioAsset
        {
            get { return m_vehicleAudioAsset; }
        }

        //--------------

        override public void InitialiseComponent(GDObject self)
        {
            base.InitialiseComponent(self);

            self.OnUpdateComponent += UpdateComponent;
            self.OnObjectStatusChanged += OnObjectStatusChanged;

            // Vehicle audio 

            GDAvatarVehicleObject avatarVehicle = self as GDAvatarVehicleObject;

            if(avatarVehicle != null)
            {
                if(avatarVehicle.VehicleModel.VehicleAudio != null)
                {
                    m_vehicleAudioAsset = avatarVehicle.VehicleModel.VehicleAudio;
                }
                else
                {
                    m_vehicleAudioAsset = avatarVehicle.VehicleAsset.VehicleAudio;
                }

                
            }

            // Created even when no asset was found; Description is then left unset.
            m_vehicleSoundEvent = new SoundEvent();

            if(m_vehicleAudioAsset != null)
            {
                m_vehicleSoundEvent.Description = m_vehicleAudioAsset.EngineUiSoundEvent;
            }

            // The event stays tied to the object AudioObj returns now; this class does not relink
            // it if the audio component later changes proxy.
            m_vehicleSoundEvent.Link(m_self.AudioComponent.AudioObj);
        }

        //--------------

        public void OnDestroy()
        {
            // Unlinks only; the event is not stopped here.
            if (m_vehicleSoundEvent != null)
            {
                m_vehicleSoundEvent.Unlink();
            }
        }

        //---------------
        override public void OnBecomeValid()
        {
            base.OnBecomeValid();
        }

        //---------------

        override public void OnBecomeInvalid()
        {
            // Stopped before the base handling runs, so the sound ends when the object becomes
            // invalid.
            Deactivate();

            base.OnBecomeInvalid();
        }

        //---------------

        public void UpdateComponent()
        {
            if (!m_active)
            {
                return;
            }
        }

        //---------------

        public void Activate()
        {
            m_vehicleSoundEvent.Play();

            m_active = true;
        }

        //---------------

        public void Deactivate()
        {
            m_vehicleSoundEvent.Stop(true);

            m_active = false;
        }

        public void OnObjectStatusChanged(GDObjectStatus previousStatus, GDObjectStatus newStatus, GDStatusChangeType statusChangeType, ref GDContext context)
        {
            // Starts only on a transition into Active while not already playing.
            if(!m_active && newStatus == GDObjectStatus.Active)
            {
                Activate();
            }

            else if(m_active)
            {
                // Any status change while playing stops the sound, even one whose new status is
                // also Active.
                Deactivate();
            }
        }
    }
}
