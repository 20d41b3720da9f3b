/*
 * Shows the button legend for a gamepad control scheme: each of eighteen text labels, one per pad
 * input, either gets a localised action name or is hidden. Set picks one of four fixed layouts by
 * mappingId, and any other value falls back to layout 0. Every case sets the active state of every
 * label, so switching layouts never leaves a label from the previous one showing. Start and Back
 * keep the same text in all four layouts. The layouts differ in where accelerate, brake, steer,
 * emotes and the four abilities sit.
 */
using UnityEngine;
using Engine;
using Engine.UI;
using Gameplay;
using Player;

namespace UI
{
    public class UiPadMappingLayout: UiControl
    {
        
        [ShowInUiEditor]
        public UiText m_labelStart;
        [ShowInUiEditor]
        public UiText m_labelBack;
        [ShowInUiEditor]
        public UiText m_labelRt;
        [ShowInUiEditor]
        public UiText m_labelRb;
        [ShowInUiEditor]
        public UiText m_labelLt;
        [ShowInUiEditor]
        public UiText m_labelLb;
        [ShowInUiEditor]
        public UiText m_labelA;
        [ShowInUiEditor]
        public UiText m_labelB;
        [ShowInUiEditor]
        public UiText m_labelX;
        [ShowInUiEditor]
        public UiText m_labelY;
        [ShowInUiEditor]
        public UiText m_labelAbxy;
        [ShowInUiEditor]
        public UiText m_labelRightStick;
        [ShowInUiEditor]
        public UiText m_labelLeftStick;
        [ShowInUiEditor]
        public UiText m_labelDpad;
        [ShowInUiEditor]
        public UiText m_labelDpadUp;
        [ShowInUiEditor]
        public UiText m_labelDpadDown;
        [ShowInUiEditor]
        public UiText m_labelDpadRight;
        [ShowInUiEditor]
        public UiText m_labelDpadLeft;

        /// <summary>
        /// Each shown label gets its text before it is activated; hidden labels keep whatever text
        /// they last had.
        /// </summary>
        public void Set(int mappingId)
        {
            switch (mappingId)
            {
                // Layout 0, also used for unknown ids: the right and left triggers accelerate and
                // brake, the four face buttons carry the four abilities, the left stick steers and
                // the d-pad as a whole does emotes. Bumpers, right stick, the combined face label
                // and single d-pad directions are hidden.
                case 0:
                default:
                    m_labelStart.SetTranslation(Localisation.GetTranslation("lng_pad_mapping_start"), true);
                    m_labelStart._SetActive(true);
                    m_labelBack.SetTranslation(Localisation.GetTranslation("lng_view_abilities"), true);
                    m_labelBack._SetActive(true);
                    m_labelRt.SetTranslation(Localisation.GetTranslation("lng_pad_mapping_accelerate"), true);
                    m_labelRt._SetActive(true);
                    m_labelRb._SetActive(false);
                    m_labelLt.SetTranslation(Localisation.GetTranslation("lng_pad_mapping_brake"), true);
                    m_labelLt._SetActive(true);
                    m_labelLb._SetActive(false);
                    // The face buttons map A, X, B, Y to abilities 1, 2, 3, 4 in that order.
                    m_labelA.SetTranslation(Localisation.GetTranslation("lng_pad_mapping_abilty1"), true);
                    m_labelA._SetActive(true);
                    m_labelB.SetTranslation(Localisation.GetTranslation("lng_pad_mapping_abilty3"), true);
                    m_labelB._SetActive(true);
                    m_labelX.SetTranslation(Localisation.GetTranslation("lng_pad_mapping_abilty2"), true);
                    m_labelX._SetActive(true);
                    m_labelY.SetTranslation(Localisation.GetTranslation("lng_pad_mapping_abilty4"), true);
                    m_labelY._SetActive(true);
                    m_labelAbxy._SetActive(false);
                    m_labelRightStick._SetActive(false);
                    m_labelLeftStick.SetTranslation(Localisation.GetTranslation("lng_pad_mapping_steer"), true);
                    m_labelLeftStick._SetActive(true);
                    m_labelDpad.SetTranslation(Localisation.GetTranslation("lng_pad_mapping_emotes"), true);
                    m_labelDpad._SetActive(true);
                    // In layouts 0 and 1 the whole-d-pad label covers all directions, so the four
                    // direction labels are hidden.
                    m_labelDpadUp._SetActive(false);
                    m_labelDpadDown._SetActive(false);
                    m_labelDpadRight._SetActive(false);
                    m_labelDpadLeft._SetActive(false);
                    break;
                // Layout 1: the four abilities move to triggers and bumpers (RT 1, LB 2, RB 3, LT
                // 4), and A and B take accelerate and brake. X, Y, the right stick and single
                // d-pad directions are hidden.
                case 1:
                    m_labelStart.SetTranslation(Localisation.GetTranslation("lng_pad_mapping_start"), true);
                    m_labelStart._SetActive(true);
                    m_labelBack.SetTranslation(Localisation.GetTranslation("lng_view_abilities"), true);
                    m_labelBack._SetActive(true);
                    m_labelRt.SetTranslation(Localisation.GetTranslation("lng_pad_mapping_abilty1"), true);
                    m_labelRt._SetActive(true);
                    m_labelRb.SetTranslation(Localisation.GetTranslation("lng_pad_mapping_abilty3"), true);
                    m_labelRb._SetActive(true);
                    m_labelLt.SetTranslation(Localisation.GetTranslation("lng_pad_mapping_abilty4"), true);
                    m_labelLt._SetActive(true);
                    m_labelLb.SetTranslation(Localisation.GetTranslation("lng_pad_mapping_abilty2"), true);
                    m_labelLb._SetActive(true);
                    m_labelA.SetTranslation(Localisation.GetTranslation("lng_pad_mapping_accelerate"), true);
                    m_labelA._SetActive(true);
                    m_labelB.SetTranslation(Localisation.GetTranslation("lng_pad_mapping_brake"), true);
                    m_labelB._SetActive(true);
                    // X and Y are hidden while A and B stay, since only two face buttons carry
                    // actions in this layout.
                    m_labelX._SetActive(false);
                    m_labelY._SetActive(false);
                    m_labelAbxy._SetActive(false);
                    m_labelRightStick._SetActive(false);
                    m_labelLeftStick.SetTranslation(Localisation.GetTranslation("lng_pad_mapping_steer"), true);
                    m_labelLeftStick._SetActive(true);
                    m_labelDpad.SetTranslation(Localisation.GetTranslation("lng_pad_mapping_emotes"), true);
                    m_labelDpad._SetActive(true);
                    m_labelDpadUp._SetActive(false);
                    m_labelDpadDown._SetActive(false);
                    m_labelDpadRight._SetActive(false);
                    m_labelDpadLeft._SetActive(false);
                    break;
                // Layout 2: the triggers keep accelerate and brake, and the face buttons are shown
                // as one combined label for emotes. The right stick steers instead of the left,
                // and each d-pad direction carries one ability (down 1, left 2, right 3, up 4).
                case 2:
                    m_labelStart.SetTranslation(Localisation.GetTranslation("lng_pad_mapping_start"), true);
                    m_labelStart._SetActive(true);
                    m_labelBack.SetTranslation(Localisation.GetTranslation("lng_view_abilities"), true);
                    m_labelBack._SetActive(true);
                    m_labelRt.SetTranslation(Localisation.GetTranslation("lng_pad_mapping_accelerate"), true);
                    m_labelRt._SetActive(true);
                    m_labelRb._SetActive(false);
                    m_labelLt.SetTranslation(Localisation.GetTranslation("lng_pad_mapping_brake"), true);
                    m_labelLt._SetActive(true);
                    m_labelLb._SetActive(false);
                    // All four single face labels are hidden in favour of m_labelAbxy, which is
                    // the only face legend in layouts 2 and 3.
                    m_labelA._SetActive(false);
                    m_labelB._SetActive(false);
                    m_labelX._SetActive(false);
                    m_labelY._SetActive(false);
                    m_labelAbxy.SetTranslation(Localisation.GetTranslation("lng_pad_mapping_emotes"), true);
                    m_labelAbxy._SetActive(true);
                    m_labelRightStick.SetTranslation(Localisation.GetTranslation("lng_pad_mapping_steer"), true);
                    m_labelRightStick._SetActive(true);
                    // The left stick and whole-d-pad labels are hidden because steering moved to
                    // the right stick and the d-pad duties moved to single directions.
                    m_labelLeftStick._SetActive(false);
                    m_labelDpad._SetActive(false);
                    m_labelDpadUp.SetTranslation(Localisation.GetTranslation("lng_pad_mapping_abilty4"), true);
                    m_labelDpadUp._SetActive(true);
                    m_labelDpadDown.SetTranslation(Localisation.GetTranslation("lng_pad_mapping_abilty1"), true);
                    m_labelDpadDown._SetActive(true);
                    m_labelDpadRight.SetTranslation(Localisation.GetTranslation("lng_pad_mapping_abilty3"), true);
                    m_labelDpadRight._SetActive(true);
                    m_labelDpadLeft.SetTranslation(Localisation.GetTranslation("lng_pad_mapping_abilty2"), true);
                    m_labelDpadLeft._SetActive(true);
                    break;
                // Layout 3: abilities sit on triggers and bumpers as in layout 1, and the face
                // buttons combine for emotes with the right stick steering as in layout 2. D-pad
                // up and down take accelerate and brake, and left and right are hidden.
                case 3:
                    m_labelStart.SetTranslation(Localisation.GetTranslation("lng_pad_mapping_start"), true);
                    m_labelStart._SetActive(true);
                    m_labelBack.SetTranslation(Localisation.GetTranslation("lng_view_abilities"), true);
                    m_labelBack._SetActive(true);
                    m_labelRt.SetTranslation(Localisation.GetTranslation("lng_pad_mapping_abilty1"), true);
                    m_labelRt._SetActive(true);
                    m_labelRb.SetTranslation(Localisation.GetTranslation("lng_pad_mapping_abilty3"), true);
                    m_labelRb._SetActive(true);
                    m_labelLt.SetTranslation(Localisation.GetTranslation("lng_pad_mapping_abilty4"), true);
                    m_labelLt._SetActive(true);
                    m_labelLb.SetTranslation(Localisation.GetTranslation("lng_pad_mapping_abilty2"), true);
                    m_labelLb._SetActive(true);
                    // As in layout 2, the combined face label replaces the four single ones.
                    m_labelA._SetActive(false);
                    m_labelB._SetActive(false);
                    m_labelX._SetActive(false);
                    m_labelY._SetActive(false);
                    m_labelAbxy.SetTranslation(Localisation.GetTranslation("lng_pad_mapping_emotes"), true);
                    m_labelAbxy._SetActive(true);
                    m_labelRightStick.SetTranslation(Localisation.GetTranslation("lng_pad_mapping_steer"), true);
                    m_labelRightStick._SetActive(true);
                    m_labelLeftStick._SetActive(false);
                    m_labelDpad._SetActive(false);
                    m_labelDpadUp.SetTranslation(Localisation.GetTranslation("lng_pad_mapping_accelerate"), true);
                    m_labelDpadUp._SetActive(true);
                    m_labelDpadDown.SetTranslation(Localisation.GetTranslation("lng_pad_mapping_brake"), true);
                    m_labelDpadDown._SetActive(true);
                    // Only two d-pad directions are used here, so the other two are hidden.
                    m_labelDpadRight._SetActive(false);
                    m_labelDpadLeft._SetActive(false);
                    break;
            }
        }
    }
}
