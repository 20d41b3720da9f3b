// Stand-in for the engine's Display: the one display here, which renders at the size of the
// player's window (Screen.width by Screen.height).
namespace UnityEngine
{
    public partial class Display
    {
        private static readonly Display s_main = new Display();

        public static Display main
        {
            get { return s_main; }
        }

        public int renderingWidth
        {
            get { return Screen.width; }
        }

        public int renderingHeight
        {
            get { return Screen.height; }
        }
    }
}
