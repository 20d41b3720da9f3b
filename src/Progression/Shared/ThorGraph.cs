using System;

namespace Progression.Shared
{
    /// <summary>
    /// The designers' curve of experience per level, kept with the levelling settings
    /// (ProgressionGameplayData).
    /// </summary>
    [Serializable]
    public class ThorGraph
    {
    }
}
