/*
 * One-method contract for UI modules notified through OnUIStart.
 */
namespace Engine.UI
{
    public interface IGameUiModule
    {
        void OnUIStart();
    }
}
