/*
 * Concrete, non-generic subclasses of ExtendedArray and FixedArray for specific element types:
 * Image, Color, UiText, UiImage, UiButton and GameObject. Each is marked Serializable and passes
 * its size straight to the base constructor, so any sizing rules are those of the generic base
 * class.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Engine.UI
{
    [Serializable]
    public class ImageArray : ExtendedArray<Image>
    {
        public ImageArray(int size) : base(size) { }
    }

    [Serializable]
    public class ColorArray : ExtendedArray<Color>
    {
        public ColorArray(int size) : base(size) { }
    }

    [Serializable]
    public class UiTextFixedArray : FixedArray<UiText>
    {
        public UiTextFixedArray(int size) : base(size) { }
    }

    [Serializable]
    public class UiImageFixedArray : FixedArray<UiImage>
    {
        public UiImageFixedArray(int size) : base(size) { }
    }

    [Serializable]
    public class UiButtonFixedArray : FixedArray<UiButton>
    {
        public UiButtonFixedArray(int size) : base(size) { }
    }

    [Serializable]
    public class GameObjectFixedArray : FixedArray<GameObject>
    {
        public GameObjectFixedArray(int size) : base(size) { }
    }
}
