using UnityEngine;
using System;

namespace Engine.UI
{
    /// <summary>
    /// To specify if an Action can be used on a UI Element
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class UiActionable : Attribute
    {
    }

}
