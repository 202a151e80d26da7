/*
 * Furniture catalog item read from XML, with codes, per-unit dimension maps and an optional 3D
 * model. Size is derived once from the model and the millimetre dimensions, then cached; most
 * other ICatalogItem members return fixed values.
 */
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.UI;

public class VO_Furniture : VO_Document, ICatalogItem
{
    /// <summary>
    /// Size cache; once set by the getter or the setter, later model or dimension changes are not
    /// reflected.
    /// </summary>
    private Vector3? _size;
    /// <summary>
    /// Dimension maps keyed by unit; only the "mm" entry is read.
    /// </summary>
    public SerializableDictionary<string, float> width;
    public SerializableDictionary<string, float> height;
    public SerializableDictionary<string, float> depth;
    public string code1;
    public string code3;
    
    public string Code1
    {
        get { return code1; }
    }

    public string Code3
    {
        get { return code3; }
    }

    public bool IsBlister
    {
        get { return false; }
    }

    public bool IsShelfTalker
    {
        get { return false; }
    }

    /// <summary>
    /// Get-only and never assigned, so always false.
    /// </summary>
    public bool IsPlanOrPoster { get; }
    /// <summary>
    /// Behaviour is always null here, so this is always false.
    /// </summary>
    public bool IsGlorifier => Behaviour == VO_Accessory_Behaviour.glorifier;
    public Color? CustomColor => null;

    public Vector3 Size
    {
        get
        {
            if (_size.HasValue)
            {
                return _size.Value;
            }

            // No model or no asset gives zero; a GENERIC model, meaning isShared, uses the
            // dimensions in metres; a SPECIFIC model gives zero.
            if (Model3D?.Asset == null)
            {
                _size = Vector3.zero;
            }
            else if (Model3D.ModelType == Model3DType.GENERIC)
            {
                _size = new Vector3(Width, Height, Depth);
            }
            else
            {
                _size = Vector3.zero;
            }
            return _size.Value;
        }
        set
        {
            _size = value;
        }
    }

    private float Width
    {
        get
        {
            if (width != null)
            {
                // Millimetres to metres: 1200 becomes 1.2.
                return (width["mm"] / 1000f);
            }
            // A missing map logs an error and counts as 0 on that axis.
            Logger.LogError("Couldn't deserialize width for item " + Id + ", returning 0.");
            return 0;
        }
    }
    private float Height {
        get
        {
            if (height != null)
            {
                return (height["mm"] / 1000f);
            }
            Logger.LogError("Couldn't deserialize height for item " + Id + ", returning 0.");
            return 0;
        }
    }
    private float Depth {
        get
        {
            if (depth != null)
            {
                return (depth["mm"] / 1000f);
            }
            Logger.LogError("Couldn't deserialize depth for item " + Id + ", returning 0.");
            return 0;
        }
    }
    public IModel3D Model3D
    {
        get
        {
            return model3D;
        }
    }

    public string Hanger3DURL
    {
        get
        {
            return null;
        }
    }   

    public IImageAsset Texture => null;
    public IImageAsset Thumbnail => image;
    public Color? Color => null;
    public int Stock => 0;
    public string Zone => null;
    public string Behaviour => null;
    public VO_Model3D model3D;
    public virtual string CompositeSourceUrl
    {
        // Always null; the setter discards its value.
        get { return null; }
        set{}
    }

    public string CompositeSource
    {
        get { return null; }
        set{}
    }

    /// <summary>
    /// HasVariantInfo and ShouldRequestVariants are get-only and never assigned, so false;
    /// VariantInfoLists is set from outside and skipped by XML.
    /// </summary>
    [XmlIgnore]
    public bool HasVariantInfo { get; }
    
    [XmlIgnore]
    public bool ShouldRequestVariants { get; }

    [XmlIgnore]
    public IVariantInfoLists VariantInfoLists { get; set; }
}
