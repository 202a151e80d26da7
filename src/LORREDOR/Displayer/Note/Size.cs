using System;


namespace LORREDOR.Displayer.Note
{
    /// <summary>
    /// Defines the size of the displayer entity
    /// </summary>
    [Serializable]
    public enum Size
    {
        /// <summary>
        /// Small is pinned to 0, so it is the enum's default value.
        /// </summary>
        Small = 0,
        Medium,
        Large,
    }
}
