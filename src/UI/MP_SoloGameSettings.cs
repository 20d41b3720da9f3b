using Engine;
using Gameplay;

namespace UI
{
    /// <summary>
    /// Game settings page of a session with no lobby type of its own: the levels offered follow
    /// the archetype of the chosen mode, teams are off and computer players fill the session.
    /// </summary>
    public class MP_SoloGameSettings : MP_AbstractGameSettings
    {
        public static readonly int c_pageId = HashUtils.HashString("MP_SoloGameSettings");

        public override int GetPageId()
        {
            return c_pageId;
        }

        protected override ELevelType GetActiveLevelType()
        {
            return ELevelType.Debug;
        }

        protected override bool GetTeamsEnabled()
        {
            return false;
        }

        public override bool HasAi()
        {
            return true;
        }
    }
}
