/*
 * Plays, stops and updates input effects and applies them to or resets them on an InputProvider;
 * effects and their parameters are passed as object, which leaves their types to the
 * implementation.
 */
namespace Engine
{
    public interface IInputEffectPlayer
    {
        void Play(object effect, object effectParams);
        void Stop(object effect);
        void StopAll();
        void SetVolume(float volume);
        bool IsActive();
        void SetActive(bool active);
        void Update();
        void Apply(InputProvider provider);
        void Reset(InputProvider provider);
    }
}
