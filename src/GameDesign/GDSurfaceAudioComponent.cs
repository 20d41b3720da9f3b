/*
 * Declares an empty GDComponent subclass that adds no behaviour of its own.
 */
using UnityEngine;
using Engine.Audio;

namespace GameDesign
{
    public class GDSurfaceAudioComponent : GDComponent
    {
    }
}
