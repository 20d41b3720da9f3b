/*
 * Camera effect that changes CameraLogicData in place through a ref parameter.
 */
using Engine;

namespace Game
{
    public interface ICameraEffect
    {
        void Apply(ref CameraLogicData data);
    }
}
