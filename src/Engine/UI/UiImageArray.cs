namespace Engine.UI
{
    /// <summary>
    /// A non-generic subclass of ExtendedArray, so that Unity can serialize fields of this type.
    /// </summary>
    [System.Serializable]
    public class UiImageArray : ExtendedArray<UiImage>
    {
        public UiImageArray(int size) : base(size) { }
    }
}
