/*
 * Variant description read by Newtonsoft JSON into private setters and fields, with Size and
 * Model3D computed on first read and cached. Dimensions arrive in millimetres and are returned in
 * metres.
 */
using Newtonsoft.Json;
using System;
using Newtonsoft.Json.Converters;
using UnityEngine;

public class VariantInfo : IVariantInfo
{
    public const int MAX_EDGE_ROUNDING_LEVEL = 5;

    [JsonProperty(PropertyName = "id")]
    public string Id { get; private set; }

    [JsonProperty(PropertyName = "name")]
    public string Name { get; private set; }
    
    [JsonProperty(PropertyName = "type")]
    [JsonConverter(typeof(StringEnumConverter))]
    public VariantType Type { get; private set; }
    
    private Vector3? _size;

    [JsonProperty(PropertyName = "shapeType")]
    [JsonConverter(typeof(StringEnumConverter))]
    public ShapeType ShapeType { get; private set; }

    public Vector3 Size
    {
        get
        {
            if (_size.HasValue)
            {
                return _size.Value;
            }

            // Without dimensions the size is zero, logged as an error except for SPECIFIC_3DMODEL
            // variants.
            if (_dimensions == null)
            { 
                if (Type != VariantType.SPECIFIC_3DMODEL)
                {
                    Logger.LogError($"No dimensions specified for {Type.ToString()} variant {Id}. Returning zero.");
                }
                _size = Vector3.zero;               
                return _size.Value;
            }
            _size = new Vector3(Width, Height, Depth);
            return _size.Value;
        }
    }

    private Model3D _model3D;
    /// <summary>
    /// Marks construction as done even when it threw, so a failure is logged once and null is
    /// returned afterwards.
    /// </summary>
    private bool _model3DHandled = false;
    
    public IModel3D Model3D
    {
        get
        {
            // Checked on every call and not cached: an IMAGE variant without model infos has no
            // model.
            if (_modelInfos == null && Type == VariantType.IMAGE)
            {
                return null;
            }

            if (_model3DHandled)
            {
                return _model3D;
            }

            try
            {
                // SPECIFIC_3DMODEL maps to SPECIFIC and every other type to GENERIC; the id is
                // null when model infos are absent.
                _model3D = new Model3D(_modelInfos?.Id,
                    Type == VariantType.SPECIFIC_3DMODEL ? Model3DType.SPECIFIC : Model3DType.GENERIC);
            }
            catch (Exception e)
            {
                Logger.LogError($"Variant {Id} Model3D could not be created :\n{e.Message}");
            }

            _model3DHandled = true;
            return _model3D;
        }
    }

    public IImageAsset Texture { get; set; } = null;
    public Color Color { get; set; } = Color.white;
    
    [JsonProperty(PropertyName = "cropArea")]
    public CropArea CropArea { get; private set; }
    
    [JsonProperty(PropertyName = "edgeRounding")]
    private float _edgeRoundingPercent;
    /// <summary>
    /// Scales the fraction by 5 with Math.Round's default to-even rounding: 0.5 gives 2.5, rounded
    /// to 2, and 1 gives 5.
    /// </summary>
    public int EdgeRoundingLevel => (int)Math.Round(_edgeRoundingPercent * MAX_EDGE_ROUNDING_LEVEL);
    public bool IsDefault { get; set; }

    [JsonProperty(PropertyName = "dimensions")]
    private Dimensions _dimensions;

    [JsonProperty(PropertyName = "model3d")]
    private Model3DInfos _modelInfos;

    /// <summary>
    /// A missing dimensions object or axis counts as 0; 2000 mm gives 2.
    /// </summary>
    float Width => _dimensions?.Width != null ? _dimensions.Width.MM / 1000f : 0;
    float Height => _dimensions?.Height != null ? _dimensions.Height.MM / 1000f : 0;
    float Depth => _dimensions?.Depth != null ? _dimensions.Depth.MM / 1000f : 0;


}
