using System.Collections.Generic;
using UnityEngine;

namespace Engine.UI
{
    /// <summary>
    /// A named set of input to action mappings beside a page's or button's default one; SetActions
    /// with the same id switches to it. An override without an id is ignored.
    /// </summary>
    public class UiInputMappingOverride : MonoBehaviour
    {
        [SerializeField]
        private string m_id = string.Empty;

        [SerializeField]
        private List<UiInput.UiInputToActionMapping> m_inputMappings = new List<UiInput.UiInputToActionMapping>();

        public bool IsValid()
        {
            return !string.IsNullOrEmpty(m_id);
        }

        public string GetId()
        {
            return m_id;
        }

        /// <summary>
        /// The hash the action lists are matched by, the same as UiActionList keeps.
        /// </summary>
        public int GetIdHash()
        {
            return HashUtils.HashString(m_id);
        }

        public List<UiInput.UiInputToActionMapping> GetInputMappings()
        {
            return m_inputMappings;
        }
    }
}
