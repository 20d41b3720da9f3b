namespace GameDesign {
    /// <summary>
    /// Call into UI system and trigger notifications/events.
    /// </summary>
    public class GDActionNotifyUi : GDAction {
        /// <summary>
        /// Notification types.
        /// </summary>
        public enum ENotificationType {
            /// <summary>
            /// The only value, and also the default of the field.
            /// </summary>
            eEliminationMissileDestroyed /* No Longer Called, Notification GUI across all PLATFORMS.*/
        };

        [UnityEngine.SerializeField]
        private ENotificationType m_notificationType;

        public ENotificationType NotificationType { get { return m_notificationType; } }

        /// <summary>
        /// Notify UI.
        /// </summary>
        /// <param name="context"></param>
        public override void Execute(ref GDContext context) {
            // Nothing happens when the UI module does not exist.
            var ui = Engine.UI.EngineUiModule.Instance();
            if (ui != null)
                ui.OnActionNotifyUi(ref context, m_notificationType);
        }
    }
}
