// Stand-in for the engine's Gizmos: the editor's scene-view drawing. There is no editor or scene
// view here: Gizmos keep their colour, and the drawing calls have nowhere to draw.
namespace UnityEngine
{
    public static class Gizmos
    {
        public static Color color { get; set; }

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawIcon(Vector3 center, string name, bool allowScaling)
        {
        }
    }
}
