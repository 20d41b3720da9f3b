using System;
using UnityEngine;
using Engine;
using Gameplay;

namespace Art
{
    /// <summary>
    /// Gives the renderer on this object the friendly or the enemy materials of its team, seen from
    /// the local lead player's team: each set material replaces the renderer's material in the
    /// same slot, and a slot left empty keeps the renderer's own. The choice is made again when
    /// the local team changes.
    /// </summary>
    public class TeamMaterialSelector : MonoBehaviour
    {
        public enum EMaterialSlot
        {
            Material0,
            Material1,
            Material2,
            Material3,
        }

        [Serializable]
        public class MaterialTypes : EnumeratedProperties<EMaterialSlot, Material>
        {
        }

        [SerializeField]
        private TeamManager.TeamID m_teamID = TeamManager.TeamID.TeamA;

        [SerializeField]
        private MaterialTypes m_friendlyMaterials = new MaterialTypes();

        [SerializeField]
        private MaterialTypes m_enemyMaterials = new MaterialTypes();

        private bool m_applied = false;
        private bool m_appliedFriendly = false;
        private Material[] m_ownMaterials = null;

        public TeamManager.TeamID GetTeamID()
        {
            return m_teamID;
        }

        public void SetTeamID(TeamManager.TeamID teamID)
        {
            m_teamID = teamID;
            m_applied = false;
        }

        public MaterialTypes GetFriendlyMaterialTypes()
        {
            return m_friendlyMaterials;
        }

        public void SetFriendlyMaterialTypes(MaterialTypes materials)
        {
            m_friendlyMaterials = materials;
            m_applied = false;
        }

        public MaterialTypes GetEnemyMaterialTypes()
        {
            return m_enemyMaterials;
        }

        public void SetEnemyMaterialTypes(MaterialTypes materials)
        {
            m_enemyMaterials = materials;
            m_applied = false;
        }

        public void Update()
        {
            TeamManager teamManager = TeamManager.Instance();
            if (teamManager == null)
            {
                return;
            }

            bool friendly = (teamManager.GetLocalTeamId() == m_teamID);
            if (m_applied && friendly == m_appliedFriendly)
            {
                return;
            }

            Renderer meshRenderer = GetComponent<Renderer>();
            if (meshRenderer == null)
            {
                return;
            }

            // The renderer's own materials are kept, so a slot empty in one set goes back to its
            // own material after a swap.
            if (m_ownMaterials == null)
            {
                m_ownMaterials = meshRenderer.sharedMaterials;
            }

            Material[] materials = (Material[])m_ownMaterials.Clone();
            Material[] teamMaterials = (friendly ? m_friendlyMaterials : m_enemyMaterials).Properties;
            int count = Mathf.Min(materials.Length, teamMaterials.Length);
            for (int i = 0; i < count; ++i)
            {
                if (teamMaterials[i] != null)
                {
                    materials[i] = teamMaterials[i];
                }
            }
            meshRenderer.sharedMaterials = materials;

            m_applied = true;
            m_appliedFriendly = friendly;
        }
    }
}
