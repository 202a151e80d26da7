using UnityEngine;

namespace LORREDOR.Utils
{
    /// <summary>
    /// Axis
    /// </summary>
    public enum Axis
    {
        /// <summary>
        /// X, Y and Z are 0, 1 and 2, matching Vector3 component indices.
        /// </summary>
        X,
        Y,
        Z,
    }
}
