namespace GameDesign
{
    [System.Serializable]
    public class GDColourBlindMaterial
    {
    }
}
