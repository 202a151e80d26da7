/*
 * Exposes a deserialized catalog reference item through ICatalogItem, turning raw text and
 * millimetre dictionaries into typed values. Size reads the "mm" entry of each dimension
 * dictionary, converts it to metres, picks an orientation or zero, and caches the result in _size
 * until the setter replaces it. Colour strings become opaque colours. Zone, behaviour, hanger URL
 * and composite source return fixed defaults that subclasses override.
 */
using JetBrains.Annotations;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;
using Object = UnityEngine.Object;

public class VO_Reference : VO_Content, ICatalogItem
{
    public string code1;
    public string code3;
    public string customColor;
    public VO_Model3D model3D;
    public VO_Texture texture;
    public VO_Color color;
    public int stock;
    public SerializableDictionary<string, float> width;
    public SerializableDictionary<string, float> height;
    public SerializableDictionary<string, float> depth;
    public string isBlister;

    /// <summary>
    /// Cached Size; null until the first read or write, after which reads return it even if the
    /// dimension fields change.
    /// </summary>
    private Vector3? _size;

    public string Code1 => code1;

    public string Code3 => code3;
    
    /// <summary>
    /// Null or empty text means false; other text goes to bool.Parse, which throws FormatException
    /// on anything but true or false.
    /// </summary>
    public bool IsBlister => !string.IsNullOrEmpty(isBlister) && bool.Parse(isBlister);

    public bool IsShelfTalker => Type.Equals(ItemTypes.GetInstance().Accessory.Name) && Zone == VO_Reference_AccessoryZone.shelftalker;
    
    public bool IsPlanOrPoster { get; }

    public bool IsGlorifier => Behaviour == VO_Accessory_Behaviour.glorifier;

    public Color? CustomColor
    {
        get
        {
            if (string.IsNullOrEmpty(customColor))
            {
                return null;
            }

            Color? color = GraphicUtils.ParseColorStringToColor(customColor?.Trim());
            
            if (color != null)
            {
                Color finalColor = color.Value;
                // Alpha is overwritten with 1, so a translucent colour string still yields an
                // opaque colour.
                finalColor.a = 1f;
                return finalColor;
            }

            return null;
        }
    }
    
    public virtual Vector3 Size
    {
        get
        {
            if (_size != null)
            {
                return _size.Value;
            }

            // No asset or a SPECIFIC model caches zero, so later reads skip the dimension lookups
            // and their error logs.
            if (Model3D?.Asset == null)
            {
                _size = Vector3.zero;
                return _size.Value;
            }

            if (Model3D.ModelType == Model3DType.SPECIFIC)
            {
                _size = Vector3.zero;
                return _size.Value;
            }

            if (IsShelfTalker || IsPlanOrPoster || (Model3D?.IsPlanOrPoster ?? false))
            {
                // Flat items put height on z and depth on y, with a 4 mm floor: 600 × 800 × 0 mm
                // gives (0.6, 0.004, 0.8).
                _size = new Vector3(Width, Mathf.Max(Depth, 0.004f), Height);
                return _size.Value;
            }

            // All three at or below 4 mm counts as no size: 3, 4, 2 mm gives zero, but 3, 5, 2 mm
            // gives (0.003, 0.005, 0.002).
            if (Width <= 0.004f && Height <= 0.004f && Depth <= 0.004f)
            {
                _size = Vector3.zero;                
            }
            else
            {
                _size = new Vector3(Width, Height, Depth);
            }

            return _size.Value;
        }
        set => _size = value;
    }

    private float Width
    {
        get
        {
            if (width != null)
            {
                // Height and Depth follow the same pattern: 250 mm gives 0.25, and a null
                // dictionary logs an error and gives 0.
                return width["mm"] / 1000f;
            }
            Logger.LogError($"Couldn't deserialize width for item {Id}, returning 0.");
            return 0f;
        }
    }

    private float Height
    {
        get
        {
            if (height != null)
            {
                return height["mm"] / 1000f;
            }
            Logger.LogError($"Couldn't deserialize height for item {Id}, returning 0.");
            return 0f;
        }
    }

    private float Depth
    {
        get
        {
            if (depth != null)
            {
                return depth["mm"] / 1000f;
            }
            Logger.LogError($"Couldn't deserialize depth for item {Id}, returning 0.");
            return 0f;
        }
    }

    public IModel3D Model3D => model3D;

    public virtual string Hanger3DURL => null;

    public IImageAsset Texture => texture?.image;

    public IImageAsset Thumbnail => image;

    /// <summary>
    /// Parses color.value like CustomColor but without trimming; a null color object gives null.
    /// </summary>
    public Color? Color
    {
        get
        {
            if(string.IsNullOrEmpty(color?.value))
            {
                return null;
            }

            Color? parsedColor = GraphicUtils.ParseColorStringToColor(color.value);
            if (parsedColor != null)
            {
                Color finalColor = parsedColor.Value;
                finalColor.a = 1f;
                return finalColor;
            }
            return null;
        }
    }
    public int Stock => stock;
    
    public virtual string Zone => null;
    
    public virtual string Behaviour => null;

    /// <summary>
    /// The base drops writes and reads null; VO_Reference_CompositeObject3D overrides
    /// CompositeSource to keep its XML.
    /// </summary>
    public virtual string CompositeSourceUrl
    {
        get => null;

        set { }
    }

    public virtual string CompositeSource
    {
        get => null;

        set { }
    }

    [XmlIgnore]
    public bool HasVariantInfo { get; }

    [XmlIgnore]
    public bool ShouldRequestVariants { get; }

    [XmlIgnore]
    public IVariantInfoLists VariantInfoLists { get; set; }
}
