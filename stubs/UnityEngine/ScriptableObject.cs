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

        public static ScriptableObject CreateInstance(string className)
        {
            foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (Type type in assembly.GetTypes())
                {
                    if (type.Name == className && typeof(ScriptableObject).IsAssignableFrom(type))
                        return CreateInstance(type);
                }
            }
            return null;
        }
    }
}
