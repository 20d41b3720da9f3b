/*
 * Builds, from an id plus lists of input mappings and actions, a lookup with one action slot per
 * UI input type, and keeps a hash of the id.
 */
using Engine.UiCommon;
using System.Collections.Generic;
using UnityEngine;

namespace Engine.UI
{
    public class UiActionList
    {
        private int m_id;
        //
        // Runtime list of the actions that correspond to each button/axis input
        //
        protected UiAction[] m_actions;

        /// <summary>
        /// For each mapping, finds the input type whose hash matches and the first action whose
        /// ActionId matches, and stores that action at the input type's index. Mappings with an
        /// unknown input type or no matching action leave their slot null, and a later mapping for
        /// the same input type replaces an earlier one.
        /// </summary>
        public UiActionList(
            string id,
            List<UiInput.UiInputToActionMapping> inputMappings,
            List<UiAction> actions)
        {
            m_id = HashUtils.HashString(id);

            m_actions = new UiAction[UiInput.EInputType_Count];
            int actionCount = actions.Count;
            for (int inputIdx = 0, inputCount = inputMappings.Count; inputIdx < inputCount; inputIdx++)
            {
                int inputTypeIndex = -1;
                for(int ii = 0; ii < UiInput.EInputType_Count; ++ii)
                {
                    if(UiInput.c_inputInfo[ii].InputTypeHashId == inputMappings[inputIdx].m_inputTypeHashId)
                    {
                        inputTypeIndex = ii;
                        break;
                    }
                }

                if(inputTypeIndex != -1)
                {
                    for (int actionIdx = 0; actionIdx < actionCount; ++actionIdx)
                    {
                        UiAction action = actions[actionIdx];
                        if (action.ActionId == inputMappings[inputIdx].m_actionHashId)
                        {
                            m_actions[inputTypeIndex] = action;
                            break;
                        }
                    }
                }
            }
        }

        public int GetId()
        { return m_id; }

        /// <summary>
        /// Returns the internal array itself, so changes made by callers affect this list.
        /// </summary>
        public UiAction[] GetActions()
        {
            return m_actions;
        }
    }
}
