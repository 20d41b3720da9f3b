/*
 * Adds a second post-process logic for arena modes: a fade-to-blur effect created next to the
 * top-down one, aimed at the same entrant, exposed through OutroPostProcessLogic and released in
 * OnDestroy. Concrete arena flows then only register their states.
 */
using UnityEngine;

namespace GameDesign
{
    public abstract class PlayerFlowArena : PlayerFlow
    {
        public PlayerFlowArena(GDPlayerFlowComponent component)
            : base(component)
        {
        }

        public PostProcessLogicFadeToBlur OutroPostProcessLogic
        {
            get { return m_outroPostProcessLogic; }
        }

        /// <summary>
        /// Skipped when Initialise never created the blur logic.
        /// </summary>
        public override void OnDestroy()
        {
            base.OnDestroy();

            if (m_outroPostProcessLogic != null)
            {
                Engine.CameraManager.Instance().DestroyPostProcessLogic(m_outroPostProcessLogic);
            }
        }

        protected override void CreatePlayerPostProcessLogic()
        {
            // The base top-down logic is created first and both are kept, and both are destroyed
            // in OnDestroy.
            base.CreatePlayerPostProcessLogic();

            Engine.CameraManager cameraManager = Engine.CameraManager.Instance();
            PostProcessLogicFadeToBlur postProcessLogic = cameraManager.CreatePostProcessLogic<PostProcessLogicFadeToBlur>(
                Gameplay.LevelFlow.Instance().PostProcesLogicTemplate);

            postProcessLogic.SetTargetEntrant(this.PlayerFlowComponent.Object.Context.Owner);
            m_outroPostProcessLogic = postProcessLogic;
        }

        protected PostProcessLogicFadeToBlur m_outroPostProcessLogic;
    }
}
