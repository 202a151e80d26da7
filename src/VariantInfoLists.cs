/*
 * Holds a variant's laid, hanging and mannequin lists read from JSON, each item built as a
 * VariantInfo, and merges them through All.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

public class VariantInfoLists : IVariantInfoLists
{
    /// <summary>
    /// Cache for All, built on the first read.
    /// </summary>
    private List<IVariantInfo> _variantInfoList;

    /// <summary>
    /// ConcreteConverter makes each JSON item a VariantInfo behind the IVariantInfo interface.
    /// </summary>
    [JsonProperty(PropertyName = "laid", ItemConverterType = typeof(ConcreteConverter<IVariantInfo, VariantInfo>))]
    public List<IVariantInfo> Laid { get; private set; }
    
    [JsonProperty(PropertyName = "hanging", ItemConverterType = typeof(ConcreteConverter<IVariantInfo, VariantInfo>))]
    public List<IVariantInfo> Hanging { get; private set; }
    
    [JsonProperty(PropertyName = "mannequin", ItemConverterType = typeof(ConcreteConverter<IVariantInfo, VariantInfo>))]
    public List<IVariantInfo> Mannequin { get; private set; }

    public List<IVariantInfo> All
    {
        get
        {
            if (_variantInfoList != null)
            {
                return _variantInfoList;
            }

            // Built once in the order Laid, Hanging, Mannequin, skipping null entries: Laid [a,
            // null] and Mannequin [b] give [a, b]. Later changes to the three lists do not show,
            // and callers get the cached list itself.
            _variantInfoList = new List<IVariantInfo>();
            if (Laid != null && Laid.Count > 0)
            {
                foreach (var variant in Laid)
                {
                    if (variant != null)
                    {
                        _variantInfoList.Add(variant);
                    }
                }
            }

            if (Hanging != null && Hanging.Count > 0)
            {
                foreach (var variant in Hanging)
                {
                    if (variant != null)
                    {
                        _variantInfoList.Add(variant);
                    }
                }
            }
            if (Mannequin != null && Mannequin.Count > 0)
            {
                foreach (var variant in Mannequin)
                {
                    if (variant != null)
                    {
                        _variantInfoList.Add(variant);
                    }
                }
            }
            return _variantInfoList;
        }
    }
}
