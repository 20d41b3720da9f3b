using UnityEngine;

/// <summary>
/// Gives the renderer on this object a sorting order, so overlapping transparent meshes draw in a
/// fixed order: a higher priority draws later, on top.
/// </summary>
public class SetSortingPriority : MonoBehaviour
{
    public int m_Priority = 0;

    public void Start()
    {
        Renderer meshRenderer = GetComponent<Renderer>();
        if (meshRenderer != null)
        {
            meshRenderer.sortingOrder = m_Priority;
        }
    }
}
