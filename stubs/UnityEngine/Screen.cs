// Stand-in for the engine's Screen and Resolution: no display is here, so the screen is a plain
// 1920x1080 at 60 Hz window that keeps the resolution it is set to.
namespace UnityEngine
{
    public partial struct Resolution
    {
        private int m_Width;
        private int m_Height;
        private int m_RefreshRate;

        public int width
        {
            get { return m_Width; }
            set { m_Width = value; }
        }

        public int height
        {
            get { return m_Height; }
            set { m_Height = value; }
        }

        public int refreshRate
        {
            get { return m_RefreshRate; }
            set { m_RefreshRate = value; }
        }

        public override string ToString()
        {
            return string.Format("{0} x {1} @ {2}Hz", m_Width, m_Height, m_RefreshRate);
        }
    }

    public static partial class Screen
    {
        private const int c_displayWidth = 1920;
        private const int c_displayHeight = 1080;
        private const int c_displayRefreshRate = 60;

        private static int s_width = c_displayWidth;
        private static int s_height = c_displayHeight;

        public static int width
        {
            get { return s_width; }
        }

        public static int height
        {
            get { return s_height; }
        }

        /// <summary>The display's own mode, whatever the window is set to.</summary>
        public static Resolution currentResolution
        {
            get
            {
                Resolution resolution = new Resolution();
                resolution.width = c_displayWidth;
                resolution.height = c_displayHeight;
                resolution.refreshRate = c_displayRefreshRate;
                return resolution;
            }
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            s_width = width;
            s_height = height;
        }

        internal static void Reset()
        {
            s_width = c_displayWidth;
            s_height = c_displayHeight;
        }
    }
}
