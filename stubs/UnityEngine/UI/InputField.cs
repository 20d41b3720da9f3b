// Stand-in for the engine's UnityEngine.UI.InputField: a control for typing a line of text.
// src/ only holds a reference to one.
namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        protected InputField()
        {
        }
    }
}
