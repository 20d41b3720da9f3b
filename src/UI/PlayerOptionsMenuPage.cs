using Engine.UI;
using Player;

namespace UI
{
    /// <summary>
    /// A settings page of the lead player's options, which are saved with the player's data on
    /// leaving.
    /// </summary>
    public abstract class PlayerOptionsMenuPage : SettingsMenuPage
    {
        public override void Close(UiPage causativePage, bool force = false)
        {
            PersonaManager.Instance().LocalLeadPersona.TriggerCloudSave();
            base.Close(causativePage, force);
        }

        protected static DAOPlayerOptions GetOptions()
        {
            return PersonaManager.Instance().LocalLeadPersona.GetDAO<DAOPlayerOptions>();
        }
    }
}
