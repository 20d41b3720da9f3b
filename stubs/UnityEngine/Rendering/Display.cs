// Stand-in for the engine's Display: the monitor the player renders to. There is one, the plain
// screen of the Screen stand-in, rendered at its size.
namespace UnityEngine
{
    public sealed class Display
    {
        private static readonly Display s_main = new Display();

        private Display()
        {
        }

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
