namespace LORREDOR.Utils
{
    /// <summary>
    /// Measure Unit
    /// </summary>
    public enum UnitSystem
    {
        /// <summary>
        /// Metric is zero, so it is the default unit system.
        /// </summary>
        Metric,
        Imperial
    }
}
