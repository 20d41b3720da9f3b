/*
 * Holds the audio settings for physical surfaces as public fields that other code reads. They
 * cover sound events for surface changes, impacts and surface loops, switch group, switch and
 * parameter ids, and numeric thresholds. Every sound event starts with empty names in the Physics
 * category at Optional level.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using Engine;
using Engine.Audio;


namespace GameDesign
{
    [GameAsset( (int)GameAssetType.GameDesignAsset, Category = "GameDesignPhysicalSurfaceAudio", PrefixWithType = true, RemovePrefix = "GDPhysicalSurfaceAudio" )]
    public class GDPhysicalSurfaceAudio : GDElement
    {
        public SoundEventDescription SurfaceChangeEvent = new SoundEventDescription( String.Empty, String.Empty, CategoryType.Physics, CategoryLevel.Optional );
        public SoundSwitchGroupId GroundSurfaceSwitchGroup;
        public SoundSwitchGroupId WorldImpactSurfaceSwitchGroup;

        public SoundEventDescription WorldImpactEvent = new SoundEventDescription( String.Empty, String.Empty, CategoryType.Physics, CategoryLevel.Optional );
        public SoundEventDescription ObjectImpactEvent = new SoundEventDescription( String.Empty, String.Empty, CategoryType.Physics, CategoryLevel.Optional );
        public SoundEventDescription VehicleImpactEvent = new SoundEventDescription( String.Empty, String.Empty, CategoryType.Physics, CategoryLevel.Optional );
        public SoundEventDescription SurfaceLoopEvent = new SoundEventDescription( String.Empty, String.Empty, CategoryType.Physics, CategoryLevel.Optional );

        /// <summary>
        /// Lets Unity load values stored under the name SurfaceRollSpeed into SurfaceSpeed.
        /// </summary>
        [FormerlySerializedAs( "SurfaceRollSpeed" )]
        public SoundParameterId SurfaceSpeed;
        public SoundParameterId ImpactEnergy;

        public SoundSwitchId DefaultSurfaceSwitchID;

        /// <summary>
        /// Defaults are a speed of 5 for the surface loop and an energy of 100 for each kind of
        /// impact.
        /// </summary>
        public float MinVelocityForSurfaceLoop = 5.0f;
        public float MinEnergyForVehicleImpact = 100.0f;
        public float MinEnergyForWorldImpact = 100.0f;
    }
}
