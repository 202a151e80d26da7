using LORREDOR.Utils;
using UnityEngine;


namespace LORREDOR.Displayer.Items
{
    /// <summary>
    /// Interface of a bounded object
    /// </summary>
    public interface IBoundedObject
    {
        /// <summary>
        /// Gets the center (world position) of the box.
        /// </summary>
        /// <returns></returns>
        Vector3 GetCenter();

        /// <summary>
        /// Gets the local center of the box.
        /// </summary>
        /// <returns></returns>
        Vector3 GetLocalCenter();

        /// <summary>
        /// Gets the extents.
        /// </summary>
        /// <returns></returns>
        Vector3 GetExtents();

        /// <summary>
        /// Gets the anchor of the object.
        /// </summary>
        /// <returns></returns>
        Vector3 GetAnchor();

        /// <summary>
        /// Sets the world position of the anchor.
        /// </summary>
        /// <param name="position"></param>
        void SetAnchor(Vector3 position);

        /// <summary>
        /// Gets the local anchor.
        /// </summary>
        /// <returns></returns>
        Vector3 GetLocalAnchor();
    }
}
