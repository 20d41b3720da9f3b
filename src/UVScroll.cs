using UnityEngine;

/// <summary>
/// Scrolls one material's main texture by SpeedX/SpeedY units per second, keeping each offset
/// wrapped into the 0..1 range.
/// </summary>
public class UVScroll : MonoBehaviour
{
    public int MaterialNumber;
    Material mat;

    private float offsetX;
    private float offsetY;

    public float SpeedX = 1.0f;
    public float SpeedY = 1.0f;

    void Awake()
    {
        // Renderer.materials hands back per-renderer material instances, so only this object
        // scrolls; MaterialNumber must be a valid index into them.
        mat = this.GetComponent<Renderer>().materials[MaterialNumber];

    }

    void Update()
    {
        offsetX += Time.deltaTime * SpeedX;
        offsetY += Time.deltaTime * SpeedY;

        // Only one unit is removed per frame, so a step above 1 per frame leaves the offset
        // outside 0..1 for a while.
        if (offsetX > 1)
        {
            offsetX--;
        }
        else if (offsetX < 0)
        {
            offsetX++;
        }

        if (offsetY > 1)
        {
            offsetY--;
        }
        else if (offsetY < 0)
        {
            offsetY++;
        }

        Vector4 temp = new Vector4(offsetX, offsetY);

        mat.SetTextureOffset("_MainTex", temp);
    }
}
