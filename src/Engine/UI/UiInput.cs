/*
 * Static tables describing UI input buttons. EInputType names the buttons. c_inputInfo and
 * c_inputButtonId each hold one entry per EInputType member, in declaration order, so both can be
 * indexed by (int)inputType. Each UiInputInfo keeps its type and a hash of the member's name.
 * UiInputToActionMapping pairs two such int hash ids for serialization. EInputAxisType separates
 * plain buttons from axis readings in any, positive or negative direction.
 */
using System;
using UnityEngine;

namespace Engine.UI
{
    public static class UiInput
    {
        public enum EInputType
        {
            A,
            B,
            X,
            Y,
            LB,
            RB,
            LT,
            RT,
            Start,
            Back,
        };

        [Serializable]
        public struct UiInputToActionMapping
        {
            /// <summary>
            /// Both fields are int hash ids, not enum values or strings.
            /// </summary>
            public int m_inputTypeHashId;
            public int m_actionHashId;
        }

        public enum EInputAxisType
        {
            eButton,
            eAxisAny,
            eAxisPositive,
            eAxisNegative
        }

        /// <summary>
        /// Computed once from EInputType through EnumUtils when the class is first used.
        /// </summary>
        public static readonly int EInputType_Count = EnumUtils.Count<EInputType>();

        public class UiInputInfo
        {
            private EInputType m_inputType;
            private int m_inputTypeHashId;

            public UiInputInfo(EInputType inputType, string visualAxisName, string visualAxisInfo)
            {
                m_inputType = inputType;
                // Hashes the enum member's name. EInputType.LB, for example, hashes the string
                // "LB". Only the type and this hash are kept.
                m_inputTypeHashId = HashUtils.HashString(Enum.GetName(typeof(EInputType), inputType));
            }

            public EInputType InputType
            {
                get { return m_inputType; }
            }

            public int InputTypeHashId
            {
                get { return m_inputTypeHashId; }
            }
        }


        /// <summary>
        /// Each entry's position equals its EInputType value, A at 0 through Back at 9, so the
        /// array can be indexed by the enum.
        /// </summary>
        public static readonly UiInputInfo[] c_inputInfo = new UiInputInfo[]
        {
            new UiInputInfo(EInputType.A, "A", "XPads: A; Keyboard: Enter/Return"),
            new UiInputInfo(EInputType.B, "B", "XPads: B; Keyboard: Esc"),
            new UiInputInfo(EInputType.X, "X", "XPads: X; Keyboard: L-Ctrl"),
            new UiInputInfo(EInputType.Y, "Y", "XPads: Y; Keyboard: L-Alt"),
            new UiInputInfo(EInputType.LB, "LB", "XPads: LB"),
            new UiInputInfo(EInputType.RB, "RB", "XPads: RB"),
            new UiInputInfo(EInputType.LT, "LT", "XPads: LT"),
            new UiInputInfo(EInputType.RT, "RT", "XPads: RT"),
            new UiInputInfo(EInputType.Start, "Start", "XPads: Start; Keyboard: Enter/Return"),
            new UiInputInfo(EInputType.Back, "Back", "XPads: Back; Keyboard: Esc"),
        };

        /// <summary>
        /// The CommonGamePad button of each input type; the trigger entries use 22 and 23.
        /// </summary>
        public static readonly int[] c_inputButtonId = new int[] 
        { 
            0,     //EInputType.A,
            1,     //EInputType.B,
            2,     //EInputType.X,
            3,     //EInputType.Y,
            4,     //EInputType.LB,
            5,     //EInputType.RB,
            22,    //EInputType.LT,
            23,    //EInputType.RT,
            7,     //EInputType.Start,
            6,     //EInputType.Back,
        };
    }
}
