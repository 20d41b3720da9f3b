namespace UI
{
    /// <summary>
    /// The value an on/off setting toggle carries for each of its two options, off first.
    /// </summary>
    public enum OnOffSelection
    {
        OFF = 0,
        ON = 1,
    }
}
