/*
 * A marker attribute with no data, allowed on fields and properties.
 */
using System;

namespace Engine.UI
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ShowInUiEditor : Attribute
    {
        public ShowInUiEditor()
        {
        }
    }
}
