namespace Engine.UI
{
    /// <summary>
    /// A place in a frontend world scene where the menus put something: a car, a podium entrant, a
    /// loot box. Its transform is the place; UiFrontendWorldScene lists these by EPosition.
    /// </summary>
    public class UiFrontendScenePositions : UiControl
    {
    }
}
