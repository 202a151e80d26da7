using System.Collections.Generic;
using LORREDOR.Utils.MER;

namespace LORREDOR.DataStructure
{
    /// <summary>
    /// Value of an interval tree node: its discriminant and the windows stored at the node.
    /// </summary>
    public class IntervalTreeNodeValue
    {
        public float discriminant;
        /// <summary>
        /// Cleared and refilled by IntervalTree.UpdateDiscriminants.
        /// </summary>
        public List<Window> windows = new List<Window>();

        public IntervalTreeNodeValue(float discriminant)
        {
            this.discriminant = discriminant;
        }
    }
}
