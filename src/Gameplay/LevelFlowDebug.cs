/*
 * Builds a debug level flow by registering its five states (init, vehicle selection, intro,
 * finishing and outro) in the order the base class asks for them.
 */
using UnityEngine;

namespace Gameplay {
    // *************************************************************************
    public class LevelFlowDebug : LevelFlow {

        /// =====================================================================
        public LevelFlowDebug(LevelFlowSystem system) : base(system) {

        }

        protected override void RegisterLevelFlowStates() {
            RegisterState(ELevelFlowState.Init, new LevelFlowStateCommonInit(this));
            RegisterState(ELevelFlowState.VehicleSelection, new LevelFlowStateCommonVehicleSelection(this));

            // The Default entry is read from the intro sequence asset here, during registration,
            // and passed to the intro state's constructor.
            IntroSequencePropertiesEntry defaultIntroEntry = Engine.GameAssetSystem.GetAsset<IntroSequenceProperties>().Default;

            RegisterState(ELevelFlowState.Intro, new LevelFlowStateCommonIntro(this, defaultIntroEntry));
            RegisterState(ELevelFlowState.Finishing, new LevelFlowStateCommonFinishing(this));
            RegisterState(ELevelFlowState.Outro, new LevelFlowStateCommonOutro(this));
        }
    }
}
