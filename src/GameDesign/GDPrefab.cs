namespace GameDesign
{
    [System.Serializable]
    public class GDPrefab
    {
    }
}
