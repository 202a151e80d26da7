/*
 * Extends the reference filter with a point-of-sale component flag stored as lowercase text. The
 * public constructor runs the base category parsing and then sets the flag to true.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

public class VO_Reference_Object3D_Filter : VO_Reference_Filter
{
    public string isPointOfSaleComponent;
    
    public VO_Reference_Object3D_Filter(Dictionary<ElementFilter.FilterCategory, List<string>> filterContent = null) : base(filterContent)
    {
        IsPointOfSaleComponent = true;
    }

    private VO_Reference_Object3D_Filter() : base(null)
    {
    }

    [XmlIgnore]
    public bool IsPointOfSaleComponent
    {
        get
        {
            // Null, empty or non-boolean text reads as false; setting true stores "true".
            if (!string.IsNullOrEmpty(isPointOfSaleComponent) && bool.TryParse(isPointOfSaleComponent, out bool temp))
            {
                return temp;
            }
            return false;
        }
        set
        {
            isPointOfSaleComponent = value.ToString().ToLower();
        }
    }
}
