/*
 * Wraps a renderable camera. Setters push in logic data, a post-process stack, a transform, field
 * of view, viewport and render scale. Getters read back the transform, field of view, viewport,
 * enabled state and the underlying UnityEngine.Camera.
 */
namespace Engine
{
    public interface IRenderCamera
    {
        CameraType GetCameraType();
        string GetName();

        void SetData(CameraLogicData data);
        void SetPostProcessData(Engine.Graphics.PostProcessStack ppStack);
        void SetTransform(GenericTransform transform);
        void SetFieldOfView(float fov);
        void SetViewport(UnityEngine.Rect rect);
        /// <summary>
        /// Render scale can be set here, but this interface has no getter for it.
        /// </summary>
        void SetRenderScale(float renderScale);

        UnityEngine.Camera GetCameraObject();
        bool IsEnabled();
        void SetEnabled(bool enabled);
        GenericTransform GetTransform();
        float GetFieldOfView();
        UnityEngine.Rect GetViewport();
    }
}
