/*
 * Scene-positions variant that hides its item and highlight objects after the base Awake. Both
 * fields are dereferenced without a null check, so both must be assigned.
 */
using Engine.UI;
using UnityEngine;

namespace UI {
    class UiFrontendScenePositionsLootbox : UiFrontendScenePositions
    {
        [ShowInUiEditor]
        public GameObject m_item;

        [ShowInUiEditor]
        public GameObject m_highlight;

        public override void Awake()
        {
            base.Awake();
            if(m_item.activeSelf)
            {
                m_item.SetActive(false);
            }
            if (m_highlight.activeSelf)
            {
                m_highlight.SetActive(false);
            }
        }
    }
}
