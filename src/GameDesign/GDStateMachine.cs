namespace GameDesign
{
    [System.Serializable]
    public class GDStateMachine
    {
    }
}
