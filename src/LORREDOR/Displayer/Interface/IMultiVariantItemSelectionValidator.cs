using System;
using System.Collections.Generic;

namespace LORREDOR.Displayer.Interface
{
    /// <summary>
    /// Tells when the selection becomes (or stops being) a selection of items with several variants.
    /// </summary>
    public interface IMultiVariantItemSelectionValidator
    {
        /// <summary>
        /// Raised on each selection change with the selected multi variant items (empty when the selection is not valid).
        /// </summary>
        event Action<List<Node>> SelectionValidityChanged;
    }
}
