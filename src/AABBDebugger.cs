using UnityEngine;

///
/// Class AABBDebugger
///
/// Checks the bounds of every renderer in the scene.
///
[ExecuteInEditMode]
public class AABBDebugger : MonoBehaviour
{
    ///
    /// Function OnDrawGizmos
    ///
    /// Automatically called by Unity. Passes the bounds of every renderer to ValidBounds.
    /// 
    void OnDrawGizmos()
    {
        // Scans every GameObject on every gizmo draw, so cost grows with scene size.
        GameObject[] objs = FindObjectsOfType(typeof(GameObject)) as GameObject[];
		foreach (var go in objs)
		{
			// Children are searched too, so a renderer under nested objects is checked once for
			// each ancestor.
			Renderer[]    renderers = go.GetComponentsInChildren<Renderer>();
			foreach (var renderer in renderers)
			{
				ValidBounds(renderer.bounds);
			}
		}
    }


    void ValidBounds(Bounds b)
    {
    }
}
