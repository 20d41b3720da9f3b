/*
 * Routes elimination air-strike targeting to one target widget per player, with up to four slots.
 * Registering or unregistering a controller looks up its entrant's slot and initialises or shuts
 * down the widget there. UI notifications go to every slot that currently holds a controller, and
 * each widget then decides whether the notification concerns it.
 */
using UnityEngine;
using GameDesign;

namespace UI
{
    public class EliminationAirStrikeManager : Engine.UI.UiControl
    {
        [SerializeField]
        private EliminationAirStrikeTarget[] m_targets = new EliminationAirStrikeTarget[c_maxTargets];

        private const int c_maxTargets = 4;

        public void RegisterTargetController(GDOsdEliminationTargetController controller)
        {
            // Controllers whose object is not an entrant are ignored, because the slot index comes
            // from the entrant's persona.
            GDEntrantObject object_ = controller.Object as GDEntrantObject;
            if (object_ != null)
            {
                int targetIndex = GetControllerIndex(object_);
                // Only the upper bound is checked; the index comes straight from the lobby data.
                if (targetIndex < m_targets.Length)
                {
                    m_targets[targetIndex].Initialise(controller);
                }
            }
        }

        public void UnregisterTargetController(GDOsdEliminationTargetController controller)
        {
            GDEntrantObject object_ = controller.Object as GDEntrantObject;
            if (object_ != null)
            {
                int targetIndex = GetControllerIndex(object_);
                if (targetIndex < m_targets.Length)
                {
                    m_targets[targetIndex].Shutdown();
                }
            }
        }

        public void OnActionNotifyUi(ref GameDesign.GDContext context, GameDesign.GDActionNotifyUi.ENotificationType notificationType)
        {
            for (int i = 0; i < c_maxTargets; ++i)
            {
                if (m_targets[i] != null && m_targets[i].TargetController != null)
                {
                    m_targets[i].OnActionNotifyUi(ref context, notificationType);
                }
            }
        }

        public override void Awake()
        {
            base.Awake();
        }

        /// <summary>
        /// Outside a skirmish every entrant maps to slot 0, so only the first widget is used.
        /// </summary>
        private int GetControllerIndex(GDEntrantObject entrant)
        {
            int index = 0;
            if (LevelLoadingContext.Instance().IsSkirmishActive())
            {
                Player.DAOLobby dao = entrant.Persona.GetDAO<Player.DAOLobby>();
                index = dao.LobbyIndex;
            }

            return index;
        }
    };
}
