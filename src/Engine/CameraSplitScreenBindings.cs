/*
 * A static lookup from camera ID and split-screen mode to the screen region that camera renders
 * into. The static constructor builds one row per camera ID and fills in the custom bindings, and
 * Get reads from the table. Entries not set there keep the enum's zero value.
 */
using UnityEngine;


namespace Engine
{
    public class CameraSplitScreenBindings
    {
        public CameraSplitScreenBindings()
        {
        }


        public struct Binding
        {
            public CameraSplitScreenMode[] Mode { get; set; }
        }


        /// <summary>
        /// Only the camera index is checked: an ID at or beyond the camera count returns None,
        /// while the split-mode value is used as an index unchecked.
        /// </summary>
        public static CameraSplitScreenMode Get(CameraID cameraType, SplitScreenMode splitScreenMode)
        {
            if ((int)cameraType >= EnumUtils.Count<CameraID>())
                return CameraSplitScreenMode.None;
            return s_bindings[(int)cameraType].Mode[(int)splitScreenMode];
        }

        static CameraSplitScreenBindings()
        {
            int nCameras = EnumUtils.Count<CameraID>();
            int nModes = EnumUtils.Count<CameraSplitScreenMode>();

            s_bindings = new Binding[nCameras];
            for (int i = 0; i < nCameras; i++)
            {
                s_bindings[i].Mode = new CameraSplitScreenMode[nModes];
            }
            RegisterCustomBindings();
        }


        /// <summary>
        /// The game and UI cameras get the same screen region in every split mode, so both draw into
        /// the first player's area.
        /// </summary>
        private static void RegisterCustomBindings()
        {
            // Every camera ID other than GameCamera0 and UiCamera0 keeps zero-valued entries in
            // all modes.
            s_bindings[(int)CameraID.GameCamera0].Mode[(int)SplitScreenMode.SinglePlayer] = CameraSplitScreenMode.FullScreen;
            s_bindings[(int)CameraID.GameCamera0].Mode[(int)SplitScreenMode.HorizontalSplit] = CameraSplitScreenMode.TopHalf;
            s_bindings[(int)CameraID.GameCamera0].Mode[(int)SplitScreenMode.VerticalSplit] = CameraSplitScreenMode.LeftHalf;
            s_bindings[(int)CameraID.GameCamera0].Mode[(int)SplitScreenMode.QuadSplit] = CameraSplitScreenMode.TopLeft;

            s_bindings[(int)CameraID.UiCamera0].Mode[(int)SplitScreenMode.SinglePlayer] = CameraSplitScreenMode.FullScreen;
            s_bindings[(int)CameraID.UiCamera0].Mode[(int)SplitScreenMode.HorizontalSplit] = CameraSplitScreenMode.TopHalf;
            s_bindings[(int)CameraID.UiCamera0].Mode[(int)SplitScreenMode.VerticalSplit] = CameraSplitScreenMode.LeftHalf;
            s_bindings[(int)CameraID.UiCamera0].Mode[(int)SplitScreenMode.QuadSplit] = CameraSplitScreenMode.TopLeft;
        }


        /// <summary>
        /// Static field initializers run before the static constructor body, so this null is
        /// overwritten before Get can run.
        /// </summary>
        private static Binding[] s_bindings = null;
    }
}
