// Stand-in for the engine's ISerializationCallbackReceiver: the hooks the engine's serializer
// calls before it saves an object and after it loads one.
namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();

        void OnAfterDeserialize();
    }
}
