/*
 * A serializable EnumeratedProperties that pairs UiInputIcons values with sprites.
 */
using UnityEngine;

namespace Engine.UI
{
    [System.Serializable]
    public class UiInputButtonSprites : EnumeratedProperties<UiInputIcons, Sprite> 
    { 
    }
}
