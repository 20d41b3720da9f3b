using UnityEngine;

namespace GameDesign
{
    /// <summary>
    /// Triggers an emote for either the 'Announcer', or for emotes
    /// played on a GameObject. An announcer emote has no model associated,
    /// and is being displayed on the HUD, whereas as game object bound emote
    /// picks up a 3d model and gets rendered on screen.
    /// </summary>
    public class GDActionEmote : GDAction
    { 
        [SerializeField]
        private GDEmote m_emoteToPlay;

        [SerializeField]
        private GDObjectSelectorAny m_onObject;

        [SerializeField]
        private bool m_useOriginalContext;

        // We can pass in a conditional int (in this case numbers).
        // This is for example for the announcer emote for the elimination game mode,
        // which uses the amount of players remaining as a parameter in the notification
        // UI.
        [SerializeField]
        private int m_conditionalInt = -1;

        public int ConditionalInt
        {
            get { return m_conditionalInt; }
        }

        public bool UseOriginalContext
        {
            get { return m_useOriginalContext; }
        }

        /// <summary>
        /// Plays the emote once for each selected object, so an announcer emote can also repeat
        /// once per object.
        /// </summary>
        public override void Execute(ref GDContext context)
        {
            var objects = context.SelectObjects(m_onObject);
            for (int i = 0; i < objects.Count; ++i)
            {
                // Choose which context to use
                GDContext emoteContext = UseOriginalContext ? context : objects[i].Context;
                // Announcer emotes go to the global system and need no emotes component on the
                // object.
                if((m_emoteToPlay.Behaviour & EmoteBehaviour.Announcer) != 0)
                {
                    // Play announcer emote
                    EmoteSystem.Instance().Trigger(m_emoteToPlay, ref emoteContext);
                }
                else
                {
                    // Play emote, associated with GameObject
                    GDObject onObject = objects[i];
                    GDEmotesComponent emotesComponent = onObject.GetGameplayComponent<GDEmotesComponent>();
                    // An object without a GDEmotesComponent plays no object-bound emote.
                    if (emotesComponent != null)
                    {
                        emotesComponent.Trigger(m_emoteToPlay, 0, ref emoteContext, false);
                    }
                }
            }
            context.ReleaseSelectedObjects(objects);
        }
    }
}
