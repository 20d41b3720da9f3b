/*
 * Post-process effect that is told when it is added to or removed from a PostProcessStack, and is
 * applied to that stack.
 */
using Engine.Graphics;
using UnityEngine;

namespace Game
{
    public interface IPostProcessEffect
    {
        void OnEffectAdded(PostProcessStack postProcessStack);
        void OnEffectRemoved(PostProcessStack postProcessStack);
        void Apply(PostProcessStack postProcessStack);
    }
}
