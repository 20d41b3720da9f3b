using System;

namespace GameDesign
{
    /// <summary>
    /// Files a condition under a menu path, such as "Target/Low Health", for the tools that list
    /// the conditions a designer can pick; they read the path from the attribute's data.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class ConditionAttribute : Attribute
    {
        public ConditionAttribute(string path)
        {
        }
    }
}
