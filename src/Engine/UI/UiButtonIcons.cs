/*
 * Serializable icon containers. UiButtonIcons wraps one UiInputButtonSprites set.
 * UiButtonIconArray is an EnumeratedProperties over GameInputModule.eDeviceType with UiButtonIcons
 * values. UiKeyboardIconsArray is one over UiCustomIconsKeyboardKeys with Sprite values.
 */
using System;
using UnityEngine;

namespace Engine.UI
{
    [Serializable]
    public class UiButtonIcons
    {
        [SerializeField] private UiInputButtonSprites m_buttonSprites = new UiInputButtonSprites();

        public UiInputButtonSprites ButtonSprites
        {
            get { return m_buttonSprites; }
        }
    }

    [Serializable]
    public class UiButtonIconArray : EnumeratedProperties<GameInputModule.eDeviceType, UiButtonIcons>
    {
    }

    [Serializable]
    public class UiKeyboardIconsArray : EnumeratedProperties<UiCustomIconsKeyboardKeys, Sprite>
    {
    }
}
