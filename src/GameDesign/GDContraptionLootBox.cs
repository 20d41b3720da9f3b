/*
 * Plays post-process screen effects on the loot box camera of the current frontend scene. The
 * effect player is added to that camera's post-process logic while this object is valid and
 * removed when it becomes invalid. OnEnable and OnDisable keep this in step with the GameObject's
 * active state.
 */
using Engine.UI;
using Game;
using UnityEngine;
namespace GameDesign {
	public class GDContraptionLootBox : GDContraptionObject {
		private PostProcessScreenEffectPlayer m_postProcessScreenEffectPlayer;
		private Engine.Graphics.PostProcessLogic m_postProcessLogic;
		public override GDObjectCategory GetObjectCategory() {
			return GDObjectCategory.UI;
		}
		public override void Initialise() {
			// Both must exist before base.Initialise, because that call ends in
			// InitialiseValidity, which can call OnBecomeValid and add the player.
			this.m_postProcessScreenEffectPlayer = new PostProcessScreenEffectPlayer();
			this.m_postProcessLogic = FrontendWorldSceneSystem.Instance().GetCurrentScene().GetSceneCamera(UiFrontendWorldScene.ECamera.LootBox).m_postProcess;
			base.Initialise();
		}
		protected override void InitialiseValidity() {
			// The box becomes valid here only while its GameObject is active in the hierarchy. An
			// inactive box becomes valid later through OnEnable.
			if (base.gameObject.activeInHierarchy && !this.m_isValid) {
				this.OnBecomeValid();
			}
		}
		public override void OnBecomeValid() {
			base.OnBecomeValid();
			this.m_postProcessLogic.AddPostProcessEffect(this.m_postProcessScreenEffectPlayer);
		}
		public override void OnBecomeInvalid() {
			this.m_postProcessLogic.RemovePostProcessEffect(this.m_postProcessScreenEffectPlayer);
			base.OnBecomeInvalid();
		}
		public void OnEnable() {
			// The m_isInitialised check ignores enable and disable calls that arrive before
			// Initialise has set up the player.
			if (this.m_isInitialised && !this.m_isValid) {
				this.OnBecomeValid();
			}
		}
		public void OnDisable() {
			if (this.m_isInitialised && this.m_isValid) {
				this.OnBecomeInvalid();
			}
		}
		public override void LateUpdateObject() {
			base.LateUpdateObject();
			if (this.m_isValid) {
				this.m_postProcessScreenEffectPlayer.Update(base.gameObject.activeInHierarchy);
			}
		}
		public override void PlayPostProcessScreenEffect(PostProcessScreenEffect effect, float delay, float playSpeed, ref GDContext context) {
			if (this.m_isValid) {
				this.m_postProcessScreenEffectPlayer.Play(effect, delay, playSpeed);
			}
		}
	}
}
