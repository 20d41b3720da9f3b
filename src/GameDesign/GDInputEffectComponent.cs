/*
 * Drives controller rumble for a locally controlled, player-owned vehicle. It passes play and stop
 * requests from its object on to the owner's input collector, and after the object is destroyed it
 * fades the collector's effect volume down to silence. InitialiseComponent subscribes the handlers
 * only for such objects; for any other object m_inputCollector stays null and nothing is played.
 * The fade works by subscribing UpdateVolume to the object's per-frame update on destruction, and
 * unsubscribing it when the fade ends or the object is undestroyed. m_isUpdating records whether
 * that subscription currently exists.
 */
using Game;
using Engine;

namespace GameDesign
{
    public class GDInputEffectComponent : GDComponent
    {
        private PadRumbleEffectParams m_effectParams;
        private GDVehicleObject m_vehicle;
        private InputCollector m_inputCollector;
        private bool m_isUpdating = false;
        /// <summary>
        /// Seconds left in the post-destruction fade. It covers the stay time plus the fade time,
        /// and the volume only starts dropping once it falls below the fade duration.
        /// </summary>
        private float m_volumeSwitchCountdownTimer;
        private float m_volumeStayDuration;
        private float m_volumeSwitchDuration;

        public override void InitialiseComponent(GDObject self)
        {
            base.InitialiseComponent(self);
            this.m_vehicle = this.m_self as GDVehicleObject;

            var owner = m_self.Context.Owner;

            // Only locally controlled objects whose owner is not an NPC get rumble. For any other
            // object m_effectParams and m_inputCollector stay null, which the null checks in the
            // other handlers rely on.
            if (self.IsLocallyControlled && owner != null && !owner.Persona.IsNPC)
            {
                self.OnPlayPadRumble += new GDObject.PlayPadRumbleDelegate(OnPlayPadRumble);
                self.OnStopPadRumble += new GDObject.StopPadRumbleDelegate(OnStopPadRumble);
                self.OnObjectDestroyed += new GDObject.ObjectDestroyedDelegate(OnObjectDestroyed);
                self.OnObjectUndestroyed += new GDObject.ObjectUndestroyedDelegate(OnObjectUndestroyed);

                this.m_effectParams = new PadRumbleEffectParams();

                if (this.m_self.Context.Owner != null)
                {
                    Player.Persona persona = this.m_self.Context.Owner.Persona;
                    if (persona != null)
                    {
                        this.m_inputCollector = persona.InputCollector;
                    }
                }

                var vehicle = this.m_self as GDVehicleObject;
                var commonVehicleProperties = vehicle.CommonProperties;
                // The stay and fade durations come from the vehicle's common properties and set
                // the timing of the fade in UpdateVolume.
                this.m_volumeStayDuration = commonVehicleProperties.RumbleStayDurationAfterDestroyed;
                this.m_volumeSwitchDuration = commonVehicleProperties.RumbleFadeDurationAfterDestroyed;

                if (this.m_inputCollector != null)
                {
                    // Starts at full effect volume; only the fade in UpdateVolume lowers it, and
                    // undestroying restores it.
                    m_inputCollector.SetEffectsVolume(1.0f);
                }
            }
        }

        public void OnPlayPadRumble(PadRumbleEffect effect, float amplitude, float delay, float playSpeed, ref GDContext context)
        {
            // Rumble plays only while the object is player-controllable and its AI is not in
            // control. The one params object is refilled and reused for every call.
            if (this.m_inputCollector != null &&
                this.m_self.Modifications.IsEnabled(GDModification.PlayerControllable) &&
                !this.m_vehicle.VehicleAI.IsAIControlled)
            {
                this.m_effectParams.Amplitude = amplitude;
                this.m_effectParams.Delay = delay;
                this.m_effectParams.PlaySpeed = playSpeed;
                this.m_inputCollector.PlayEffect(effect, this.m_effectParams);
            }
        }

        public void OnStopPadRumble(PadRumbleEffect effect, ref GDContext context)
        {
            if (this.m_inputCollector != null)
            {
                this.m_inputCollector.StopEffect(effect);
            }
        }

        public override void OnBecomeInvalid()
        {
            base.OnBecomeInvalid();
            if (this.m_inputCollector != null)
            {
                this.m_inputCollector.StopAllEffects();
            }
        }

        public void OnObjectDestroyed(GDStatusChangeType statusChangeType, ref GDContext context)
        {
            // The flag stops UpdateVolume from being subscribed twice if destruction is signalled
            // again while a fade is already running.
            if (this.m_inputCollector != null && !this.m_isUpdating)
            {
                this.m_isUpdating = true;
                this.m_self.OnUpdateComponent += new GDObject.UpdateDelegate(this.UpdateVolume);
                // Example: a stay of 1 s and a fade of 2 s gives 3 s. The volume holds at full for
                // the first second, then falls from 1 toward 0 over the next two.
                this.m_volumeSwitchCountdownTimer = m_volumeSwitchDuration + m_volumeStayDuration;
            }
        }

        public void OnObjectUndestroyed(GDStatusChangeType statusChangeType, ref GenericTransform location, ref GDContext context)
        {
            if (this.m_inputCollector != null)
            {
                if (this.m_isUpdating)
                {
                    this.m_isUpdating = false;
                    // Removing a newly created delegate works here, because C# delegate removal
                    // matches on target and method.
                    this.m_self.OnUpdateComponent -= new GDObject.UpdateDelegate(this.UpdateVolume);
                }
                m_inputCollector.SetEffectsVolume(1.0f);
                this.m_volumeSwitchCountdownTimer = 0.0f;
            }
        }

        public void UpdateVolume()
        {
            if (this.m_volumeSwitchCountdownTimer <= 0.0f)
            {
                // When the timer runs out, the volume is forced to zero and the handler
                // unsubscribes itself, which ends the fade.
                m_inputCollector.SetEffectsVolume(0.0f);
                this.m_isUpdating = false;
                this.m_self.OnUpdateComponent -= new GDObject.UpdateDelegate(this.UpdateVolume);
            }
            else
            {
                // During the stay period the ratio is 1 or more, so no volume is set then.
                // Example: with a 2 s fade and 1 s left, the volume is 0.5.
                float volume = this.m_volumeSwitchCountdownTimer / this.m_volumeSwitchDuration;
                if (volume < 1.0f)
                {
                    m_inputCollector.SetEffectsVolume(volume);
                }
                this.m_volumeSwitchCountdownTimer -= GameTime.DeltaTime;
            }
        }
    }
}
