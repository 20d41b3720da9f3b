/*
 * Shared delegate types for UI code, one parameterless and one taking a bool.
 */
using UnityEngine;

namespace Engine.UiCommon
{
    public delegate void BoolCallback(bool valid);
    public delegate void SimpleCallback();
}
