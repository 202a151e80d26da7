/*
 * Variant lists grouped by shape (laid, hanging, mannequin), plus All.
 */
using System.Collections.Generic;

public interface IVariantInfoLists
{
    List<IVariantInfo> Laid { get; }
    List<IVariantInfo> Hanging { get; }
    List<IVariantInfo> Mannequin { get; }
    List<IVariantInfo> All { get; }
}
