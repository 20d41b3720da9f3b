/*
 * Plays screen effect assets on a post-process stack by pooling effect instances and merging their
 * output each frame. OnEffectAdded snapshots the stack's white-out intensity and vignette settings
 * as defaults. Update resets the working values to those defaults, lets every active instance add
 * to them and releases instances that finished. Apply then writes the working values to the stack,
 * and OnEffectRemoved writes the defaults back. Play uses the asset's superposition rule to decide
 * whether to reuse a running instance or take one from the pool.
 */
using Engine;
using Engine.Graphics;
using System.Collections.Generic;
using UnityEngine;

namespace Game
{
    public class PostProcessScreenEffectPlayer : IPostProcessEffect
    {
        public PostProcessScreenEffectPlayer()
        {
            // kCount is passed to the pool and used as the removal list's capacity.
            m_instances = new ClassPool<PostProcessScreenEffectInstance>( kCount );
            m_toRemove = new List<PostProcessScreenEffectInstance>( kCount );
        }

        public void OnEffectAdded( PostProcessStack postProcessStack )
        {
            // Defaults are captured when the player is added, so Apply and OnEffectRemoved
            // overwrite any later change to these stack settings.
            m_defaultValues.WhiteOutValue = postProcessStack.WhiteOut.intensity;
            PostProcessSetting_LensAberrations.VignetteSettings settings = postProcessStack.LensAbberations.Vignette;
            m_defaultValues.VignetteColour = settings.Colour;
            m_defaultValues.VignetteEnabled = settings.Enabled;
            m_defaultValues.VignetteRadius = settings.Radius;
            m_defaultValues.VignetteSpread = settings.Spread;
            m_defaultValues.VignetteFalloff = settings.Falloff;
        }

        public void OnEffectRemoved( PostProcessStack postProcessStack )
        {
            postProcessStack.WhiteOut.intensity = m_defaultValues.WhiteOutValue;
            PostProcessSetting_LensAberrations.VignetteSettings settings = postProcessStack.LensAbberations.Vignette;
            settings.Colour = m_defaultValues.VignetteColour;
            settings.Enabled = m_defaultValues.VignetteEnabled;
            settings.Radius = m_defaultValues.VignetteRadius;
            settings.Spread = m_defaultValues.VignetteSpread;
            settings.Falloff = m_defaultValues.VignetteFalloff;
        }

        public void Play(PostProcessScreenEffect effect, float delay, float playSpeed )
        {
            switch( effect.Superposition )
            {
                case PostProcessScreenEffect.ESuperposition.Add:
                    PlayNewEffect( effect, delay, playSpeed );
                    break;
                case PostProcessScreenEffect.ESuperposition.Restart:
                {
                    // Restart re-plays the first active instance of this asset found in the pool,
                    // resetting its timers in place instead of starting a second copy.
                    foreach( var instance in m_instances.Used )
                    {
                        if( instance.Effect == effect && instance.IsActive )
                        {
                            instance.Play( effect, delay, playSpeed );
                            return; // early exit
                        }
                    }
                    PlayNewEffect( effect, delay, playSpeed );
                }
                    break;
                case PostProcessScreenEffect.ESuperposition.Ignore:
                {
                    // Ignore leaves a running copy untouched and drops the new request along with
                    // its delay and speed.
                    foreach( var instance in m_instances.Used )
                    {
                        if( instance.Effect == effect && instance.IsActive )
                        {
                            return; // early exit
                        }
                    }
                    PlayNewEffect( effect, delay, playSpeed );
                }
                    break;
            }
        }

        public void Stop( PostProcessScreenEffect effect )
        {
            m_toRemove.Clear();
            // Because the values are reset here, an Apply before the next Update writes only the
            // defaults, dropping the contribution of every instance for that frame, not just this
            // asset's.
            m_currentValues = m_defaultValues;

            foreach( var instance in m_instances.Used )
            {
                // Matches instances of this asset whether or not they are still active.
                if( instance.Effect == effect )
                {
                    instance.Stop();
                    m_toRemove.Add( instance );
                }
            }

            // actually remove them now
            for( int i = 0, count = m_toRemove.Count; i < count; ++i )
            {
                m_instances.ReleaseObject( m_toRemove[i] );
            }
        }

        public void Update( bool isActive )
        {
            // Instances advance whatever isActive is; the flag only gates Apply.
            m_isActive = isActive;

            m_toRemove.Clear();
            // Starting from the defaults every frame stops contributions from piling up across
            // frames: with a default white-out of 0 and two instances adding 0.6 and 0.7, the sum
            // is 1.3, which Apply clamps to 1.
            m_currentValues = m_defaultValues;

            foreach( var instance in m_instances.Used )
            {
                if( instance.IsActive )
                {
                    instance.Update( ref m_currentValues );

                    // An instance ends itself inside Update once a non-looping run has elapsed.
                    if( !instance.IsActive )
                    {
                        m_toRemove.Add( instance );
                    }
                }
            }

            // actually remove them now
            for( int i = 0, count = m_toRemove.Count; i < count; ++i )
            {
                m_instances.ReleaseObject( m_toRemove[i] );
            }
        }

        public void StopAll()
        {
            foreach( var instance in m_instances.Used )
            {
                instance.Stop();
            }
            // The working values are left as they are, so Apply keeps showing the last frame's
            // result until the next Update.
            m_instances.ReleaseAllObjects();
        }

        public void Apply( PostProcessStack postProcessStack )
        {
            if( m_isActive )
            {
                postProcessStack.WhiteOut.intensity = Mathf.Clamp01( m_currentValues.WhiteOutValue );
                // Intensity is clamped, but the on/off test uses the raw sum, so a residue at or
                // below 0.001 switches white-out off.
                postProcessStack.WhiteOut.m_settingEnabled = m_currentValues.WhiteOutValue > 0.001f;

                PostProcessSetting_LensAberrations.VignetteSettings settings = postProcessStack.LensAbberations.Vignette;
                settings.Colour = m_currentValues.VignetteColour;
                settings.Enabled = m_currentValues.VignetteEnabled;
                settings.Radius = m_currentValues.VignetteRadius;
                settings.Spread = m_currentValues.VignetteSpread;
                settings.Falloff = m_currentValues.VignetteFalloff;
            }
        }

        public void PlayNewEffect(PostProcessScreenEffect effect, float delay, float playSpeed)
        {
            // The pool grows by one instance whenever all are in use, so the number of concurrent
            // effects has no fixed limit.
            if( m_instances.AvailableCount == 0 )
            {
                m_instances.Add( new PostProcessScreenEffectInstance() );
            }

            PostProcessScreenEffectInstance instance = m_instances.GetAvailableObject();
            instance.Play( effect, delay, playSpeed );
        }

        private int kCount = 10;
        private ClassPool<PostProcessScreenEffectInstance> m_instances;
        private List<PostProcessScreenEffectInstance> m_toRemove;

        private bool m_isActive = false;
        private PostProcessScreenEffectValues m_defaultValues;
        private PostProcessScreenEffectValues m_currentValues;
    }
}
