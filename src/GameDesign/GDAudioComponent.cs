/*
 * Keeps the sound state of one game object (parameters, switches and events) in three dictionaries
 * and applies it to an AudioObject proxy that can come and go. In permanent mode the proxy is
 * created on demand and kept; in dynamic mode a shared proxy is borrowed from the audio object
 * manager when the game camera comes within range and handed back when it moves away. Whenever a
 * proxy is gained, InitAudioObject relinks the stored entries and replays flagged loops, so
 * callers can set values and play events with or without a proxy. Each update moves the proxy to
 * follow the owner, and once nothing plays and no loop is flagged the component unhooks its update
 * and deactivates its GameObject until PlayEvent wakes it.
 */
using UnityEngine;
using System.Collections.Generic;
using Engine;
using Engine.Audio;

namespace GameDesign
{
    // --------------------------------------------------------------------------
    // GDAudioComponent
    // --------------------------------------------------------------------------

    [DebugLogOptions(0xC95BAE, typeof(GDAudioComponent), ShowLog=DebugEntryManager.ShowLogMode.On, ShowTimeStamp=false, ShowHierarchyIndicator=true, ShowPropertyLayout=true)]
    public class GDAudioComponent : GDComponent
    {
        /// <summary>
        /// Chooses how the proxy is obtained: PermanentAudioObject builds its own AudioObject on
        /// this GameObject and destroys it on release, while DynamicAudioObject borrows a shared
        /// one by camera distance and only frees it back.
        /// </summary>
        public enum EMode
        {
            PermanentAudioObject,
            DynamicAudioObject
        }

        // -----------------------------------------------------------------
        // Types

        public struct EventEntry
        {
            /// <summary>
            /// The wrapper outlives any proxy: it is linked to each new proxy and unlinked on
            /// release.
            /// </summary>
            public SoundEvent       SoundEvent;
            /// <summary>
            /// True while the event should loop; InitAudioObject replays only these entries on a
            /// new proxy, and StopEvent clears it.
            /// </summary>
            public bool             IsLoopPlaying;
            /// <summary>
            /// Optional gate: when set, a loop is resumed on a new proxy only if isAllowedToPlay
            /// returns true.
            /// </summary>
            public GDAudioFX        LinkedGDAudioFX;
        }

        /// <summary>
        /// Stored by value, so changing SoundSwitchId means writing the whole entry back into the
        /// dictionary.
        /// </summary>
        public struct SwitchEntry
        {
            public SoundSwitch         SoundSwitch;
            /// <summary>
            /// Last requested switch value, reapplied whenever a new proxy is linked.
            /// </summary>
            public SoundSwitchId       SoundSwitchId;
        }

        // -----------------------------------------------------------------
        // Variables

        public bool         NeverDisableGameobject;
        public EMode        Mode;
        /// <summary>
        /// Cached in InitialiseComponent; used for positioning when there is no owning GDObject.
        /// </summary>
        protected Transform m_transform;

        /// <summary>
        /// Null whenever no proxy is held; UpdatePositionInternal dereferences it directly and
        /// relies on its callers having checked.
        /// </summary>
        protected AudioObject           m_audioProxy;
        /// <summary>
        /// Set by PlayEvent for a looping event and recomputed by StopEvent; while true,
        /// UpdateActivity keeps trying to regain a proxy and never deactivates the GameObject.
        /// </summary>
        protected bool                  m_hasLoopPlaying;
        /// <summary>
        /// Position of this transform in the owner's local space, taken at initialisation, so the
        /// proxy follows the owner at a fixed offset.
        /// </summary>
        protected Vector3               m_offsetToSelf;
        /// <summary>
        /// Delegates are built once so the same instance is added, removed and handed to UseObject
        /// without creating a new delegate object on each call.
        /// </summary>
        private   AudioObject.OnFreeDelegate   m_cachedFreeDelegate;
        private   GDObject.UpdateDelegate      m_cachedUpdateComponentDelegate;

        /// <summary>
        /// Camera distance beyond which a dynamic proxy is released; reacquisition needs 0.9 of it,
        /// e.g. 50 releases past 50 units and reacquires within 45.
        /// </summary>
        public float        DynamicReleaseDistance = 50f;

        /// <summary>
        /// Entries are created lazily by GetParameter, SetSwitch and PlayEvent and nothing in this
        /// class removes them, so they survive proxy changes.
        /// </summary>
        protected Dictionary<SoundParameterId, SoundParameter>  m_soundParameters = new Dictionary<SoundParameterId, SoundParameter>();
        protected Dictionary<SoundSwitchGroupId, SwitchEntry>    m_soundSwitches   = new Dictionary<SoundSwitchGroupId, SwitchEntry>();
        protected Dictionary<SoundEventDescription, EventEntry>  m_soundEvents     = new Dictionary<SoundEventDescription, EventEntry>();

        // -----------------------------------------------------------------
        // Functions

        public AudioObject AudioObj
        {
            get
            {
                // In permanent mode this may create the proxy as a side effect; in dynamic mode it
                // returns null until one has been acquired.
                return RequestGameAudioObject();
            }
        }

        public Dictionary<SoundParameterId, SoundParameter> SoundParameters
        {
            // Returns the live dictionary itself, so changes made through it affect this
            // component.
            get { return m_soundParameters; }
        }

        //---------------

        public AudioObject RequestGameAudioObject()
        {
            // Only permanent mode creates on demand; CreateAudioObject does nothing while the
            // audio system isn't ready, so this can still return null.
            if (m_audioProxy == null && Mode == EMode.PermanentAudioObject)
            {
                CreateAudioObject();
            }

            return m_audioProxy;
        }

        //---------------

        override public void InitialiseComponent(GDObject self)
        {
            base.InitialiseComponent(self);

            m_transform = transform;

            // Cached here so the same delegate instances can later be unsubscribed and
            // resubscribed by UpdateActivity and PlayEvent.
            m_cachedFreeDelegate = OnAudioProxyReleased;
            m_cachedUpdateComponentDelegate = UpdateComponent;

            // A null owner, as in standalone use, skips the update subscription and offset, and
            // the caller must drive updates itself.
            if (self != null)
            {
                self.OnUpdateComponent += m_cachedUpdateComponentDelegate;

                // Taken once, so later changes of this transform relative to the owner are not
                // followed.
                m_offsetToSelf = m_self.CachedInverseTransformPoint(m_transform.position);
            }
        }

        //---------------

        override public void OnDestroyComponent()
        {
            // Goes through the virtual OnDestroy so overrides such as the standalone component's
            // also run.
            OnDestroy();
        }

        //---------------

        public virtual void OnDestroy()
        {
            ReleaseAudioObject();
        }

        //---------------

        public virtual void OnDisable()
        {
            // Only dynamic proxies are returned on disable; a permanent proxy survives the
            // GameObject being deactivated, which UpdateActivity does when idle.
            if (Mode == EMode.DynamicAudioObject)
                ReleaseAudioObject();
        }

        //---------------

        private void UpdatePositionInternal()
        {
            // With an owner, the position is rebuilt from the cached offset using the owner's
            // orientation; without one, this transform is used directly.
            if(m_self!=null)
            {
                m_audioProxy.SetPosition(m_self.CachedTransformPoint(m_offsetToSelf), m_self.CachedForward, m_self.CachedUp);
            }
            else
            {
                m_audioProxy.SetPosition(m_transform.position, m_transform.forward, m_transform.up);
            }
        }

        //---------------

        public void UpdateComponent()
        {
            // Hooked to the owner's OnUpdateComponent by InitialiseComponent and PlayEvent, and
            // unhooked by UpdateActivity when the component goes idle.
            UpdatePosition();
            UpdateActivity();
        }

        //---------------

        public void UpdatePosition()
        {
            if(gameObject.activeInHierarchy && m_audioProxy != null)
            {
                UpdatePositionInternal();
            }
        }

        //---------------

        public void UpdateActivity()
        {
            if(gameObject.activeInHierarchy)
            {
                // Release is checked before acquisition, so a dynamic proxy dropped this frame can
                // be reacquired only once the camera is within the closer acquisition distance.
                if (Mode == EMode.DynamicAudioObject)
                {
                    UpdateAudioObjectRelease();
                }
                
                // Only a flagged loop triggers reacquisition here; one-shot events get a proxy
                // only when PlayEvent asks for one.
                if (m_hasLoopPlaying)
                {
                    UpdateAudioObjectAcquisition();
                }
            }

            // Since the update functions don't update if the GameObject is inactive, we
            // can assume that if we aren't playing anything and the component isn't marked
            // to stay active, we can safely deactivate it

            if(gameObject.activeSelf && !NeverDisableGameobject)
            {
                // Deactivating also unsubscribes from the owner's update, so PlayEvent must
                // resubscribe when it reactivates the object.
                if (!IsPlayingAnySound() && !m_hasLoopPlaying)
                {
                    if (m_self != null)
                    {
                        m_self.OnUpdateComponent -= m_cachedUpdateComponentDelegate;
                    }
                    // Disabling the GameObject makes Unity call OnDisable, which releases a
                    // dynamic proxy.
                    gameObject.SetActive(false);
                }
            }
        }


        //---------------

        private void InitAudioObject()
        {
            // Set all existing parameters' current values
            Dictionary<SoundParameterId, SoundParameter>.Enumerator enmParams = m_soundParameters.GetEnumerator();
            // Runs after every successful create or acquire so a new proxy picks up state set
            // while none existed.
            while(enmParams.MoveNext())
            {
                SoundParameter param = enmParams.Current.Value;
                param.Link(m_audioProxy);
            }
            
            // Prepare switches
            Dictionary<SoundSwitchGroupId, SwitchEntry>.Enumerator enmSwitches = m_soundSwitches.GetEnumerator();
            while(enmSwitches.MoveNext())
            {
                SoundSwitch soundSwitch = enmSwitches.Current.Value.SoundSwitch;
                soundSwitch.Link(m_audioProxy);
                // Set after linking so the stored value reaches the new proxy.
                soundSwitch.Set(enmSwitches.Current.Value.SoundSwitchId);
            }

            // Resume event loops
            Dictionary<SoundEventDescription, EventEntry>.Enumerator enmEvents = m_soundEvents.GetEnumerator();
            while (enmEvents.MoveNext())
            {
                SoundEvent evt = enmEvents.Current.Value.SoundEvent;
                evt.Link(m_audioProxy);

                if (enmEvents.Current.Value.IsLoopPlaying)
                {
                    // Sometimes (ex. footsteps)
                    // we don't want to play a looped sound event if associated GDAudioFX has been blacklisted (because it has
                    // reached the maximum number of active instances)
                    GDAudioFX linkedAudioFX = enmEvents.Current.Value.LinkedGDAudioFX;
                    // A loop refused here keeps IsLoopPlaying true, so it is tried again on the
                    // next proxy.
                    bool canPlay = linkedAudioFX == null || linkedAudioFX.isAllowedToPlay();

                    if (canPlay)
                        evt.Play();
                }
            }
        }

        //---------------

        public void OnAudioProxyReleased(AudioObject audioObject)
        {
            // Called by the manager when it takes a shared proxy back; the identity check ignores
            // a callback for a proxy already replaced, and external=true skips unlinking and Free.
            if (m_audioProxy == audioObject)
                ReleaseAudioObject(true);
        }

        //---------------

        public void AcquireAudioObject()
        {
            // Borrows from the Shared category and registers the free callback; a null result
            // leaves the component without a proxy until a later attempt.
            m_audioProxy = AudioSystem.Instance().m_audioObjectManager.UseObject(AudioObjectCategory.Shared, m_cachedFreeDelegate);

            if(m_audioProxy != null)
            {
                InitAudioObject();
            }
        }

        public void CreateAudioObject()
        {
            if(AudioSystem.IsReady())
            {
                // Permanent proxies are built on this GameObject and have no free callback, so
                // only this component releases them.
                m_audioProxy = new AudioObject(gameObject);
                InitAudioObject();
            }
        }

        //---------------

        public void ReleaseAudioObject(bool external = false)
        {
            // An external release skips unhooking because the manager has already taken the object
            // back.
            if(!external)
            {
                // Unhook everything
                Dictionary<SoundParameterId, SoundParameter>.Enumerator enmParams = m_soundParameters.GetEnumerator();
                while (enmParams.MoveNext())
                {
                    SoundParameter param = enmParams.Current.Value;
                    param.Unlink();
                }
                
                Dictionary<SoundSwitchGroupId, SwitchEntry>.Enumerator enmSwitches = m_soundSwitches.GetEnumerator();
                while (enmSwitches.MoveNext())
                {
                    SoundSwitch soundSwitch = enmSwitches.Current.Value.SoundSwitch;
                    soundSwitch.Unlink();
                }

                Dictionary<SoundEventDescription, EventEntry>.Enumerator enmEvents = m_soundEvents.GetEnumerator();
                while (enmEvents.MoveNext())
                {
                    SoundEvent evt = enmEvents.Current.Value.SoundEvent;
                    evt.Unlink();
                }
            }

            if (m_audioProxy != null)
            {
                // Free is skipped for an external release, since the manager initiated it.
                if (!external)
                    m_audioProxy.Free();

                // Only permanent proxies are destroyed; a dynamic one belongs to the manager and
                // is only freed.
                if (Mode == EMode.PermanentAudioObject)
                    m_audioProxy.OnDestroy();

                // Cleared in every case so the next acquisition or creation starts fresh.
                m_audioProxy = null;
            }
        }

        //---------------

        public void UpdateAudioObjectAcquisition()
        {
            // Nothing happens while a proxy is held or the audio system isn't ready.
            if (m_audioProxy == null && AudioSystem.IsReady())
            {
                if (Mode == EMode.DynamicAudioObject)
                {
                    // Without a camera manager or game camera logic, a dynamic proxy cannot be
                    // acquired this frame.
                    if (CameraManager.Instance() != null && CameraManager.Instance().GetCurrentCameraLogic(CameraID.GameCamera0) != null)
                    {
                        Vector3 cameraPosition = CameraManager.Instance().GetCurrentCameraLogic(CameraID.GameCamera0).AudioTransform.Position;
                        // Squared distances avoid a square root: with the default 50, acquisition
                        // needs a squared distance of at most 2500 × 0.81 = 2025, i.e. within 45
                        // units.
                        float sqrSoundDistance = Vector3.SqrMagnitude(cameraPosition - transform.position);
                        // Switch at a smaller distance than when releasing to avoid multiple switching in a short period
                        if (sqrSoundDistance <= DynamicReleaseDistance * DynamicReleaseDistance * 0.81f)
                        {
                            AcquireAudioObject();
                        }
                    }
                }
                else
                {
                    // Permanent mode creates rather than borrows, with no distance check.
                    CreateAudioObject();
                }
            }
        }

        //---------------

        public void UpdateAudioObjectRelease()
        {
            if(m_audioProxy != null && Mode == EMode.DynamicAudioObject)
            {
                CameraLogic doppelLogic = CameraManager.Instance().GetCurrentCameraLogic(CameraID.GameCamera0);
                if (doppelLogic != null)
                {
                    Vector3 cameraPosition = doppelLogic.AudioTransform.Position;
                    float sqrSoundDistance = Vector3.SqrMagnitude(cameraPosition - transform.position);
                    // Release uses the full distance, e.g. beyond 50 units (2500 squared) with the
                    // default, leaving a band between 45 and 50 where the state is kept.
                    if (sqrSoundDistance > DynamicReleaseDistance * DynamicReleaseDistance)
                    {
                        // A normal release unlinks entries and frees the object, while the
                        // IsLoopPlaying flags stay set so loops resume on reacquisition.
                        ReleaseAudioObject();
                    }
                }
            }
        }

        //---------------

        public SoundParameter GetParameter(SoundParameterId parameterId)
        {
            // Invalid ids yield null; otherwise a missing parameter is created, stored and linked
            // at once if a proxy exists, so repeated calls return the same instance.
            if (!parameterId.IsValid())
                return null;

            SoundParameter soundParameter;

            if (!m_soundParameters.TryGetValue(parameterId, out soundParameter))
            {
                soundParameter = new SoundParameter(parameterId);

                m_soundParameters.Add(parameterId, soundParameter);

                if (m_audioProxy != null)
                    soundParameter.Link(m_audioProxy);
            }

            return soundParameter;
        }

        public void SetParameter(SoundParameterId parameterId, float value)
        {
            SoundParameter soundParameter = GetParameter(parameterId);

            // Invalid ids are silently ignored because GetParameter returns null for them.
            if (soundParameter != null)
                soundParameter.Set(value);
        }

        //---------------

        public void SetSwitch(SoundSwitchGroupId switchGroupdId, SoundSwitchId soundSwitchId)
        {
            // Both ids must be valid, or the call is ignored.
            if (!switchGroupdId.IsValid())
                return;

            if (!soundSwitchId.IsValid())
                return;

            SwitchEntry switchEntry;
            bool switchChanged = false;

            // A new group counts as a change; an existing one only when the value differs, so
            // repeating the same switch sends nothing.
            if (!m_soundSwitches.TryGetValue(switchGroupdId, out switchEntry))
            {
                switchEntry.SoundSwitch                = new SoundSwitch(switchGroupdId);
                switchEntry.SoundSwitchId              = soundSwitchId;

                m_soundSwitches.Add(switchGroupdId, switchEntry);
                switchChanged                   = true;

                if (m_audioProxy != null)
                    switchEntry.SoundSwitch.Link(m_audioProxy);
            }
            else if (switchEntry.SoundSwitchId != soundSwitchId)
            {
                switchEntry.SoundSwitchId = soundSwitchId;
                // The write-back is needed because switchEntry is a struct copy of the stored
                // value.
                m_soundSwitches[switchGroupdId] = switchEntry;
                switchChanged = true;
            }

            // Without a proxy the value is only stored; InitAudioObject applies it later.
            if (switchChanged && m_audioProxy != null)
            {
                // Dispatch even in case of a reset
                switchEntry.SoundSwitch.Set(switchEntry.SoundSwitchId);
            }
        }

        //---------------

        public virtual void PlayEvent(SoundEventDescription soundEventId, GDAudioFX linkedAudioFX = null)
        {
            // Invalid descriptions are ignored before any reactivation or acquisition happens.
            if (!soundEventId.IsValid())
                return;

            // Reactivate the gameobject if need be
            if(!gameObject.activeSelf && !NeverDisableGameobject)
            {
                // Reactivating resubscribes the update that UpdateActivity removed when it
                // disabled the object.
                gameObject.SetActive(true);
                if(m_self != null)
                {
                    m_self.OnUpdateComponent += m_cachedUpdateComponentDelegate;
                 }
            }

            // Gain an audio object if needed
            UpdateAudioObjectAcquisition();

            // The acquisition above runs before the loop flag is set, so a dynamic event gets a
            // proxy here only when the camera is close enough.
            EventEntry eventEntry;
            if (!m_soundEvents.TryGetValue(soundEventId, out eventEntry))
            {
                eventEntry.SoundEvent = new SoundEvent(soundEventId);
                eventEntry.IsLoopPlaying = soundEventId.IsALoop;
                // The GDAudioFX gate is recorded only when the entry is first created.
                eventEntry.LinkedGDAudioFX = linkedAudioFX;

                m_soundEvents.Add(soundEventId, eventEntry);

                if (m_audioProxy != null)
                    eventEntry.SoundEvent.Link(m_audioProxy);
            }
            else
            {
                // An existing entry keeps its original LinkedGDAudioFX; only the loop flag is
                // refreshed from the description.
                eventEntry.IsLoopPlaying = soundEventId.IsALoop;
                m_soundEvents[soundEventId] = eventEntry;
            }

            // The flag is only set here and never cleared, so a non-looping event leaves an
            // earlier loop's flag intact.
            if (soundEventId.IsALoop)
                m_hasLoopPlaying = true;

            // Positioned before Play so the sound starts at the owner's current location; without
            // a proxy, a loop is still recorded and starts once one is gained.
            if (m_audioProxy != null)
            {
                UpdatePositionInternal();
                eventEntry.SoundEvent.Play();
            }
        }

        //---------------

        public void StopEvent(SoundEventDescription soundEventId)
        {
            if (!soundEventId.IsValid())
                return;

            EventEntry eventEntry;
            if (m_soundEvents.TryGetValue(soundEventId, out eventEntry))
            {
                // Cleared so InitAudioObject won't restart this event on a later proxy.
                eventEntry.IsLoopPlaying = false;
                m_soundEvents[soundEventId] = eventEntry;

                if (m_audioProxy != null)
                    eventEntry.SoundEvent.Stop(true);

                // Recomputed from all entries because several loops may be flagged; any one that
                // remains keeps it true.
                m_hasLoopPlaying = false;

                Dictionary<SoundEventDescription, EventEntry>.Enumerator enmEvents = m_soundEvents.GetEnumerator();
                while (enmEvents.MoveNext())
                {
                    if (enmEvents.Current.Value.IsLoopPlaying)
                    {
                        m_hasLoopPlaying = true;
                        break;
                    }
                }
            }
        }

        //---------------

        public bool IsEventPlaying (SoundEventDescription soundEventId)
        {
            if (!soundEventId.IsValid())
                return false;

            EventEntry eventEntry;
            if (m_soundEvents.TryGetValue(soundEventId, out eventEntry))
            {
                // Asks the event wrapper; an id never played through this component gives false.
                return eventEntry.SoundEvent.IsEventPlaying();
            }

            return false;
        }

        //----------

        public bool IsLoopPlaying(SoundEventDescription soundEventId)
        {
            if (!soundEventId.IsValid())
                return false;

            EventEntry eventEntry;
            if (m_soundEvents.TryGetValue(soundEventId, out eventEntry))
            {
                // Same lookup as IsEventPlaying but asks the wrapper about its loop state.
                return eventEntry.SoundEvent.IsLoopPlaying();
            }

            return false;
        }

        //----------

        public bool IsPlayingAnySound()
        {
            // Checks each stored event, loops and one-shots alike; with no entries it returns
            // false, which lets UpdateActivity deactivate the object.
            Dictionary<SoundEventDescription, EventEntry>.Enumerator enmEvents = m_soundEvents.GetEnumerator();
            while (enmEvents.MoveNext())
            {
                if (enmEvents.Current.Value.SoundEvent.IsEventPlaying())
                {
                    return true;
                }
            }

            return false;
        }
    }
}
