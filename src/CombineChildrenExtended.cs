/*
 * Merges the meshes of child objects that have both a MeshFilter and a MeshRenderer into new child
 * objects. Submeshes are grouped by material, shadow settings, team material settings and sorting
 * priority, with one new object per group. Combine builds a string key for each material slot from
 * the helper methods and collects the CombineInstances under that key. It then disables each
 * source renderer and creates one "Combined mesh" child per key, carrying that group's settings.
 * CombineUndo reverses this by re-enabling child renderers and destroying the children with that
 * name.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Combine Children for [meshFilter,renderer] pairs.
/// It relaxes the restriction of other combine children implementations that they have to have a material.
/// </summary>
[AddComponentMenu ("Mesh/Combine Children")]
public class CombineChildrenExtended : MonoBehaviour {
    /// <summary>
    /// Settings shared by every submesh in one group. The grouping key already encodes them, so the
    /// values copied from the group's first member stand for the whole group.
    /// </summary>
    private class  CombineData
    {
        public List<CombineInstance> m_CombineInstances;
        public Material              m_Material;
        public UnityEngine.Rendering.ShadowCastingMode  m_ShadowCastingMode; 
        public bool                  m_ShadowReceive;

        public bool                  m_HasTeamID;
        public Gameplay.TeamManager.TeamID m_TeamID;
        public Art.TeamMaterialSelector.MaterialTypes  m_friendlyMaterials;
        public Art.TeamMaterialSelector.MaterialTypes  m_enemyMaterials;

        public bool                  m_HasSortingPriority;
        public int                   m_SortingPriority;
    }

    /// <summary>
    /// These count the source objects whose renderers Combine disabled and the combined objects it
    /// created. Both are reset at the start of each Combine.
    /// </summary>
    int m_TurnedOffCnt;
    int m_TurnedOnCnt;

    [ContextMenu("Combine Now")]
    public void Combine()
    {
        m_TurnedOffCnt = 0;
        m_TurnedOnCnt = 0;
        // The result includes this object's own MeshFilter as well as those of its descendants.
        // Unity's default call skips inactive objects.
        Component[] filters = GetComponentsInChildren(typeof(MeshFilter));
        
        Matrix4x4 myTransform = transform.worldToLocalMatrix;
        Dictionary<string, CombineData> combineData = new Dictionary<string, CombineData>();
        
        for (int i=0;i<filters.Length;i++)
        {
            MeshFilter meshFilter = (MeshFilter)filters[i];
            // Only a MeshRenderer qualifies. Objects with another renderer type, or with no shared
            // mesh, are left untouched and stay enabled.
            Renderer   renderer   = filters[i].gameObject.GetComponent<MeshRenderer>();
            CombineInstance combineInstance = new CombineInstance();
            combineInstance.mesh = meshFilter.sharedMesh;

            if (renderer != null && combineInstance.mesh != null)
            {
                // The combined children get an identity local transform. Each source mesh is
                // therefore mapped from its world space into this object's local space by
                // multiplying the world-to-local matrix with the child's local-to-world matrix.
                combineInstance.transform = myTransform * meshFilter.transform.localToWorldMatrix;
                
                GameObject go = filters[i].gameObject;

                string shadowGroupingString = GetShadowsGroupingName(go);
                SetSortingPriority setSortingPriorityComponent = go.GetComponent<SetSortingPriority>();
                string sortingGroupingString = GetSortingGroupingName(setSortingPriorityComponent);
                Art.TeamMaterialSelector teamMaterialSelector = go.GetComponent<Art.TeamMaterialSelector>();
                string teamMaterialGroupingString = GetTeamMaterialGroupingName(teamMaterialSelector);

                Material[] materials = renderer.sharedMaterials;
                for (int j=0;j<materials.Length;j++)
                {
                    // When there are more materials than submeshes, the extra materials reuse the
                    // last submesh: 3 materials on a 2-submesh mesh give indices 0, 1, 1.
                    // CombineInstance is a struct, so each Add below stores a copy with the
                    // current index.
                    combineInstance.subMeshIndex = System.Math.Min(j, combineInstance.mesh.subMeshCount - 1);
                    
                    // Key example: a material hash of 1234, ShadowCastingMode.On, receiving
                    // shadows, no team selector and priority 5 give "1234_SH_On_True_SP_5". A null
                    // material contributes 0, so all null slots with equal settings share one
                    // group.
                    string groupingString = (materials[j] != null ? materials[j].GetHashCode() : 0) + shadowGroupingString + teamMaterialGroupingString + sortingGroupingString;

                    if (combineData.ContainsKey(groupingString))
                    {
                        CombineData oldCombine = combineData[groupingString];
                        oldCombine.m_CombineInstances.Add(combineInstance);
                    }
                    else
                    {
                        CombineData newCombine = new CombineData();

                        newCombine.m_CombineInstances = new List<CombineInstance>();
                        newCombine.m_CombineInstances.Add(combineInstance);
                        newCombine.m_Material = materials[j];

                        newCombine.m_ShadowCastingMode = renderer.shadowCastingMode;
                        newCombine.m_ShadowReceive = renderer.receiveShadows;

                        newCombine.m_HasTeamID = teamMaterialSelector != null;
                        if (newCombine.m_HasTeamID)
                        {
                            newCombine.m_TeamID = teamMaterialSelector.GetTeamID();
                            newCombine.m_friendlyMaterials = teamMaterialSelector.GetFriendlyMaterialTypes();
                            newCombine.m_enemyMaterials = teamMaterialSelector.GetEnemyMaterialTypes();
                        }

                        newCombine.m_HasSortingPriority = setSortingPriorityComponent != null;
                        if (newCombine.m_HasSortingPriority)
                        {
                            newCombine.m_SortingPriority = setSortingPriorityComponent.m_Priority;
                        }

                        combineData.Add(groupingString, newCombine);
                    }
                }

                // The renderer is disabled only after all of its material slots are grouped.
                // CombineUndo turns it back on.
                renderer.enabled = false;

                m_TurnedOffCnt++;
            }
        }
        
        foreach (KeyValuePair<string, CombineData> pair in combineData)
        {
            CombineData combineDataInstance = pair.Value;

            GameObject go = new GameObject("Combined mesh");

            // The new object gets the same layer as this object and an identity local transform,
            // matching the space the instance matrices were built in.
            go.layer = gameObject.layer;
            go.transform.parent = transform;
            go.transform.localScale = Vector3.one;
            go.transform.localRotation = Quaternion.identity;
            go.transform.localPosition = Vector3.zero;
            go.AddComponent(typeof(MeshFilter));
            MeshRenderer meshRenderer = go.AddComponent<MeshRenderer>();
            // Each combined object has a single material, because every instance in the group
            // shares it.
            meshRenderer.material = pair.Value.m_Material;

            List<CombineInstance> combines = combineDataInstance.m_CombineInstances;

            MeshFilter meshFilter = (MeshFilter)go.GetComponent(typeof(MeshFilter));

            meshFilter.mesh = new Mesh();

            // With the default arguments the instances are merged into a single submesh and their
            // matrices are applied. This fits the single material assigned above.
            meshFilter.mesh.CombineMeshes(combines.ToArray());

            meshRenderer.shadowCastingMode = combineDataInstance.m_ShadowCastingMode;
            meshRenderer.receiveShadows = combineDataInstance.m_ShadowReceive;

            // The team and sorting components are recreated on the combined object, so it carries
            // the values the source objects had.
            if (combineDataInstance.m_HasTeamID)
            {
                Art.TeamMaterialSelector selector = go.AddComponent<Art.TeamMaterialSelector>();
                selector.SetTeamID(combineDataInstance.m_TeamID);
                selector.SetFriendlyMaterialTypes( combineDataInstance.m_friendlyMaterials);
                selector.SetEnemyMaterialTypes(combineDataInstance.m_enemyMaterials);
            }

            if (combineDataInstance.m_HasSortingPriority)
            {
                SetSortingPriority setSortingPriorityComponent = go.AddComponent<SetSortingPriority>();
                setSortingPriorityComponent.m_Priority = combineDataInstance.m_SortingPriority;
            }

            m_TurnedOnCnt++;
        }
    }
    
    [ContextMenu("Combine Undo")]
    public void CombineUndo()
    {
        // The array is gathered once, before anything is destroyed, and drives both loops. It
        // includes the combined objects, whose renderers are also re-enabled just before those
        // objects are destroyed.
        MeshFilter[] filters = GetComponentsInChildren<MeshFilter>();
        for (int i=0;i<filters.Length;i++)
        {
            Renderer renderer = filters[i].gameObject.GetComponent<Renderer>();
            if (renderer != null)
            {
                // Objects whose name starts with col_, in any letter case, stay disabled.
                if( !renderer.gameObject.name.ToLower().StartsWith("col_") )
                    renderer.enabled = true;
            }
        }
                
        List<GameObject> toBeRemoved = new List<GameObject>() ;
        for (int i = 0; i < filters.Length; i++)
        {
            MeshFilter filter = filters[i];
            if (filter.gameObject.name == "Combined mesh")
            {
                toBeRemoved.Add(filter.gameObject);
            }
        }
        foreach(GameObject go in toBeRemoved)
        {
            // DestroyImmediate removes the objects at once, which also works from the edit-mode
            // context menu, where Destroy cannot be used.
            DestroyImmediate(go);
        }
    }

    [ContextMenu("Save mesh as asset")]
    void SaveMeshAsAsset()
    {
    }

    /// <summary>
    /// Returns "_SH_" plus the shadow casting mode and receive flag, for example "_SH_On_True".
    /// Returns an empty string when there is no MeshRenderer; within Combine the object always has
    /// one.
    /// </summary>
    private string GetShadowsGroupingName( GameObject go )
    {
        string res = string.Empty;

        MeshRenderer renderer = go.GetComponent<MeshRenderer>();
        if (renderer != null)
        {
            res += "_SH_" + renderer.shadowCastingMode.ToString();
            res += "_" + renderer.receiveShadows.ToString();

            return res;
        }

        return res;
    }

    /// <summary>
    /// Returns "_SP_" plus the priority, for example "_SP_5", or an empty string when there is no
    /// component. Objects without the component therefore never share a group with objects that
    /// have priority 0.
    /// </summary>
    private string GetSortingGroupingName(SetSortingPriority sortingPriorityComponent)
    {
        string res = string.Empty;

        if (sortingPriorityComponent != null)
        {
            res += "_SP_" + sortingPriorityComponent.m_Priority.ToString();
            return res;
        }

        return res;
    }

    /// <summary>
    /// Encodes the team ID and, for both the friendly and the enemy material sets, the property
    /// name and hash of each non-null material. Only objects whose team materials match therefore
    /// fall into one group. Null entries are skipped, and only as many entries as the shorter of
    /// the names and materials arrays are read, so extra entries in either are ignored.
    /// </summary>
    private string GetTeamMaterialGroupingName(Art.TeamMaterialSelector teamMaterialSelector)
    {
        string res = string.Empty;

        if (teamMaterialSelector != null)
        {
            res += "_TS_" + teamMaterialSelector.GetTeamID().ToString();

            {
                string[] propertyNames = teamMaterialSelector.GetFriendlyMaterialTypes().PropertyNames;
                Material[] properties = teamMaterialSelector.GetFriendlyMaterialTypes().Properties;

                int numProperties = Mathf.Min(properties.Length, propertyNames.Length);
                for (int i = 0; i < numProperties; ++i)
                {
                    if (properties[i] != null)
                    {
                        res += "_" + propertyNames[i] + "_" + properties[i].GetHashCode();
                    }
                }
            }

            {
                string[] propertyNames = teamMaterialSelector.GetEnemyMaterialTypes().PropertyNames;
                Material[] properties = teamMaterialSelector.GetEnemyMaterialTypes().Properties;

                int numProperties = Mathf.Min(properties.Length, propertyNames.Length);
                for (int i = 0; i < numProperties; ++i)
                {
                    if (properties[i] != null)
                    {
                        res += "_" + propertyNames[i] + "_" + properties[i].GetHashCode();
                    }
                }
            }
        }

        return res;
    }

}
