using System;

namespace Engine
{
    /// <summary>
    /// Marks a property of a component or an instance to be shown, and set, by the debug and
    /// inspector tools while the game runs.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ExposePropertyAttribute : Attribute
    {
    }
}
