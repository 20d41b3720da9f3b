// Stand-in for the engine's UnityEngine.Serialization.FormerlySerializedAsAttribute: the old name
// of a serialized field, which the engine's loader reads.
using System;

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = false)]
    public class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName)
        {
        }
    }
}
