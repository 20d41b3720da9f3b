/*
 * Exposes a Unity object together with the list of method IDs it offers.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Engine.UI
{
    public interface IActionOwner
    {
        UnityEngine.Object GetObject();
        List<string> GetMethodIds();
    }   
}
