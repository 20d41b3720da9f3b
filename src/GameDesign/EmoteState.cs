using System;
using Engine;

namespace GameDesign
{
    /// <summary>
    /// Bits combine; an emote can use both 2D and 3D audio, or show on the minimap and in chat
    /// together.
    /// </summary>
    [Flags]
    public enum EmoteBehaviour
    {
        None = 0,
        CanInterrupt = 1 << 0, // Emote can interrupt current emote
        CanBeInterrupted = 1 << 1,  // Emote is interruptible
        Audio2D = 1 << 2,   // Emote has 2D audio playback
        Audio3D = 1 << 3,   // Emote has 3D audio playback
        Minimap = 1 << 4,   // Emote displays on minimap
        Chat = 1 << 5,      // Emote can appear as text in chat
        Announcer = 1 << 6  // Emote has queued message for announcer
    }

    /// <summary>
    /// Reference points to another behaviour, so a chain of references has to end at a behaviour
    /// that is not a Reference.
    /// </summary>
    public enum EmoteBespokeBehaviour
    {
        SoundId,            // Behaviour for playing a Wwise event
        Reference,          // Behaviour that references another Behaviour
        UltimateCharging,   // Bespoke behaviour for ultimate building
        Finish,             // Bespoke behaviour for finish taunt
        Custom              // Custom bespoke behaviour for things like Wacky Wobbler & Sushi Slide shenanigans
    }
}
