// Stand-in for the engine's ScriptableObject: a data object made with CreateInstance, which gets
// its Awake and OnEnable messages as in the engine.
using System;

namespace UnityEngine
{
    public partial class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject instance = (ScriptableObject)Activator.CreateInstance(type, true);
            EngineLoop.Send(instance, "Awake");
            EngineLoop.Send(instance, "OnEnable");
            return instance;
        }
    }
}
