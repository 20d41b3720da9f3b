/*
 * Forwards a tick to the emotes component on the context's Self object, and does nothing when Self
 * has no such component.
 */
using UnityEngine;

namespace GameDesign
{
    public class GDActionEmoteTick : GDAction
    {       
        public override void Execute(ref GDContext context)
        {
            GDEmotesComponent emotesComponent = context.Self.GetGameplayComponent<GDEmotesComponent>();
            if(emotesComponent != null)
            {
                emotesComponent.OnTick(ref context);
            }
        }
    }
}
