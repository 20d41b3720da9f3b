/// <summary>
/// Panning rule: speakers (0, the default) or headphones (1).
/// </summary>
public enum AkPanningRule : int
{
    AkPanningRule_Speakers = 0,
    AkPanningRule_Headphones = 1,
}
