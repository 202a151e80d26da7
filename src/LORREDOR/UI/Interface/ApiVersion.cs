namespace LORREDOR.UI.Interface
{
    /// <summary>
    /// V4 is zero and V5 is one, so V4 is the default.
    /// </summary>
    public enum ApiVersion
    {
        /// <summary>
        /// Vertion of the enginee.
        /// </summary>
        V4,
        V5
    }
}
