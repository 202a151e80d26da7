/*
 * Wraps a catalog item read from JSON and exposes its display, stock, folder, file and market
 * data. Each getter logs and falls back to null, empty or zero when its nested section is missing.
 * Model3D, Texture, Thumbnail and Size are computed lazily and cached in private fields. Size and
 * Texture both read Model3D, which depends on ModelType, so the raw model type text decides which
 * file entries become textures and how the dimensions are laid out.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Opt-in serialization reads and writes only members marked JsonProperty, so none of the computed
/// getters below ever appear in JSON.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class CatalogItem : Element, ICatalogItem
{ 
    [JsonProperty(PropertyName = "code")]
    public string Code1 { get; private set; }

    [JsonProperty(PropertyName = "metadatas")]
    private Metadatas _metadatas = null;

    [JsonProperty(PropertyName = "display")]
    private DisplayInfos _displayInfos = null;

    [JsonProperty(PropertyName = "stock")]
    private StockInfos _stockInfos = null;

    [JsonProperty(PropertyName = "folder")]
    private Folder _folder = null;

    [JsonProperty(PropertyName = "files")]
    private List<FileDetails> _files = null;

    [JsonProperty(PropertyName = "markets")]
    private List<IdUrlPair> _markets = null;

    /// <summary>
    /// Raw type text from JSON, which ModelType parses once without regard to letter case.
    /// </summary>
    [JsonProperty(PropertyName = "model3dType")]
    private string _model3dTypeString = null;
    /// <summary>
    /// Parses on first access and caches the result in _model3dType; "auto" or "AUTO" gives AUTO,
    /// while null or unknown text logs and gives NONE.
    /// </summary>
    private V5Model3DType ModelType
    {
        get 
        {
            if (_model3dType != null)
            {
                return (V5Model3DType)_model3dType;
            }

            if (Enum.TryParse(_model3dTypeString, true, out V5Model3DType parsedModelType))
            {
                _model3dType = parsedModelType;
            }
            else
            {
                Logger.LogError("Item " + Id + " has unrecognized model3dType: \"" + _model3dTypeString + "\". Setting default value NONE!");
                _model3dType = V5Model3DType.NONE;
            }
            return (V5Model3DType)_model3dType;
        }
    }
    /// <summary>
    /// Null until ModelType runs for the first time.
    /// </summary>
    private V5Model3DType? _model3dType = null;

    /// <summary>
    /// Cached result of Size; null means it has not been computed yet.
    /// </summary>
    private Vector3? _size = null;

    /// <summary>
    /// Reads the id from the display section's model3d entry and logs and returns null if either
    /// level is missing.
    /// </summary>
    private string Model3DId
    {
        get
        {
            if (_displayInfos == null) 
            {
                Logger.LogError("Item " + Id + " displayInfos could not be deserialized! Model3D is not available");
                return null;
            }
            if (_displayInfos.ModelInfos == null)
            {
                Logger.LogError("Item " + Id + " ModelInfos could not be deserialized! Model3D Id is not available");
                return null;
            }
            return _displayInfos.ModelInfos.Id;
        }
    }

    /// <summary>
    /// Returns an empty string rather than null when the metadatas section is absent.
    /// </summary>
    public string Code3
    {
        get 
        {
            if (_metadatas == null) 
            {
                return string.Empty;
            }
            return _metadatas.Code3;
        }
    }

    public bool IsBlister => false;

    public bool IsShelfTalker => false;

    /// <summary>
    /// True for the Visual type, or for PointOfSaleRepresentation only when a Texture resolves, so
    /// reading it can trigger the lazy Texture and Model3D builds.
    /// </summary>
    public bool IsPlanOrPoster =>
        Type.Equals(ItemTypes.GetInstance().Visual.Name) ||
        (Type.Equals(ItemTypes.GetInstance().PointOfSaleRepresentation.Name) && Texture != null);

    /// <summary>
    /// Uses a case-sensitive comparison, and a missing display section makes Behaviour null and
    /// this false.
    /// </summary>
    public bool IsGlorifier => Behaviour == "glorifier";

    /// <summary>
    /// State stores the flag as text; bool.TryParse accepts "true" or "false" in any letter case,
    /// and any other text gives false.
    /// </summary>
    public bool IsEnabled 
    {
        get 
        {
            if (State == null) 
            {
                Logger.LogError("Item " + Id + " state could not be deserialized! IsEnabled is not available");
                return false;
            }
            if (bool.TryParse(State.IsEnabled, out var enabled)) 
            {
                return enabled;
            }
            return false;
        }
    }

    public bool IsArchived 
    {
        get {
            if (State == null) 
            {
                Logger.LogError("Item " + Id + " state could not be deserialized! IsArchived is not available");
                return false;
            }
            if (bool.TryParse(State.IsArchived, out var archived)) 
            {
                return archived;
            }
            return false;
        }
    }

    /// <summary>
    /// Archived items may have no folder, so the missing-folder error is logged only for items that
    /// are not archived; both cases return an empty string.
    /// </summary>
    public string FolderId {
        get {
            if (_folder == null) {
                if (!IsArchived) 
                {
                    Logger.LogError("Item " + Id + " folder could not be deserialized! FolderId is not available");
                }
                return string.Empty;
            }
            return _folder.Id;
        }
    }

    /// <summary>
    /// Width, Height and Depth read the first file of type "facing" and divide its MM value by
    /// 1000, so 250 gives 0.25; without that file or dimension they return 0.
    /// </summary>
    private float Width
    {
        get
        {
            var fileDetails = _files?.FirstOrDefault((f) => f.Type == "facing");
            if (fileDetails?.Dimensions?.Width != null)
            {
                return fileDetails.Dimensions.Width.MM / 1000f;
            }

            return 0;
        }
    }

    private float Height
    {
        get
        {
            var fileDetails = _files?.FirstOrDefault((f) => f.Type == "facing");
            if (fileDetails?.Dimensions?.Height != null)
            {
                return fileDetails.Dimensions.Height.MM / 1000f;
            }

            return 0;
        }
    }

    private float Depth
    {
        get
        {
            var fileDetails = _files?.FirstOrDefault((f) => f.Type == "facing");
            if (fileDetails?.Dimensions?.Depth != null)
            {
                return fileDetails.Dimensions.Depth.MM / 1000f;
            }

            return 0;
        }
    }

    /// <summary>
    /// Computed once and cached in _size, and the setter replaces that cache so later reads return
    /// the assigned value unchanged.
    /// </summary>
    public Vector3 Size
    {
        get
        {
            if (_size != null)
            {
                return _size.Value;
            }

            // An item with no model, or a model without an asset, gets a zero size.
            if (Model3D?.Asset == null)
            {
                _size = Vector3.zero;
                return _size.Value;
            }

            // Models built from the USER type map to SPECIFIC and are given zero size here.
            if (Model3D.ModelType == Model3DType.SPECIFIC)
            {
                _size = Vector3.zero;
                return _size.Value;
            }

            // Flat items put width on x, depth on y and height on z, with y at least 0.004; for
            // example 0.6 wide, 0.8 high and no depth gives (0.6, 0.004, 0.8).
            if (IsShelfTalker || IsPlanOrPoster || (Model3D?.IsPlanOrPoster ?? false))
            {
                _size = new Vector3(Width, Mathf.Max(Depth, 0.004f), Height);
                return _size.Value;
            }

            // If all three dimensions are 0.004 or less, including missing ones that read as 0,
            // the size is zero; otherwise x, y and z are width, height and depth.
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

    /// <summary>
    /// Model3D cache; it stays null for NONE or after a failed build, so those cases are evaluated
    /// again on every read.
    /// </summary>
    private IModel3D _model3D = null;
    public IModel3D Model3D
    {
        get 
        {
            if (_model3D != null)
            {
                return _model3D;
            } 

            if (ModelType == V5Model3DType.NONE) 
            {
                return _model3D;
            }

            try
            {
                // AUTO maps to a generic model and USER to a specific one, both using the id from
                // the display section.
                _model3D = new Model3D(
                    Model3DId,
                    ModelType == V5Model3DType.AUTO ? Model3DType.GENERIC : Model3DType.SPECIFIC
                );
            }
            catch (Exception ex)
            {
                // Construction errors are logged and swallowed, which leaves Model3D null.
                Logger.LogError("Item " + Id + " Model3D could not be created :\n" + ex.Message);
            }
            return _model3D;
        }
    }

    private ImageAsset _texture = null;
    /// <summary>
    /// Generic models use the "facing" file as high-definition and "display-facing-medium" as
    /// low-definition, falling back to facing when it is absent; specific models use the "texture"
    /// file for both.
    /// </summary>
    public IImageAsset Texture 
    {
        get {
            if (_texture != null)
            {
                return _texture;
            }
            if (_files == null) {
                Logger.LogError("Item " + Id + " files could not be deserialized! Texture is not available");
                return null;
            }

            if (Model3D == null)
            {
                return null;
            }

            string hdFileName = Model3D.ModelType == Model3DType.GENERIC ? "facing" : "texture";
            var hdFile = _files.FirstOrDefault((f) => f.Type == hdFileName);
            if (hdFile == null)
            {
                // A missing texture file is tolerated silently for specific models, so only the
                // generic case logs.
                if (Model3D.ModelType == Model3DType.GENERIC)
                {
                    Logger.LogError(hdFileName + " could not be deserialized for item " + Id);
                }
                return null;
            }

            FileDetails ldFile = hdFile;
            if (Model3D.ModelType == Model3DType.GENERIC)
            {
                string ldFileName = "display-facing-medium";
                ldFile = _files.FirstOrDefault((f) => f.Type == ldFileName);
                if (ldFile == null)
                {
                    Logger.LogError(ldFileName + " could not be deserialized for item " + Id);
                    ldFile = hdFile;
                }
            }

            try
            {
                // Passes the high-definition file's id, then the low-definition URL, then the
                // high-definition URL; a failure is logged and not cached.
                _texture = new ImageAsset(hdFile.Id, ldFile.Url, hdFile.Url);
            }
            catch (Exception ex)
            {
                Logger.LogError("Item " + Id + " ImageAsset could not be created :\n" + ex.Message);
                return null;
            }

            return _texture;
        }
    }

    /// <summary>
    /// Parses the display color text and forces alpha to 1 so the color is opaque; empty or
    /// unparsable text gives null.
    /// </summary>
    public Color? Color 
    {
        get {
            if (_displayInfos == null) {
                Logger.LogError("Item " + Id + " displayInfos could not be deserialized! Color is not available");
                return null;
            }
            if (!string.IsNullOrEmpty(_displayInfos.Color))
            {
                Color? rgbColor = GraphicUtils.ParseColorStringToColor(_displayInfos.Color);
                if (rgbColor != null)
                {
                    Color color = rgbColor.Value;
                    color.a = 1f;
                    return color;
                }
                else
                {
                    return null;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// A missing stock value returns 0 without logging, while non-integer text such as "12.5" logs
    /// and also returns 0.
    /// </summary>
    public int Stock {
        get {
            if (_stockInfos?.Value == null)
            {
                return 0;
            }
            if (int.TryParse(_stockInfos.Value, out var stock))
            {
                return stock;
            }
            Logger.LogError("Stock Value is not an integer! Setting it to 0.");
            return 0;
        }
    }

    public string Zone {
        get {
            if (_displayInfos == null) {
                Logger.LogError("Item " + Id + " displayInfos could not be deserialized! Zone is not available");
                return null;
            }
            return _displayInfos.PositionOnShelf;
        }
    }

    public string Behaviour {
        get {
            if (_displayInfos == null) {
                Logger.LogError("Item " + Id + " displayInfos could not be deserialized! Behaviour is not available");
                return null;
            }
            return _displayInfos.Behaviour;
        }
    }

    public Color? CustomColor => null;

    public List<string> MarketIdList {
        get {
            if (_markets == null) {
                Logger.LogError("Item " + Id + " markets could not be deserialized! MarketIdList is null");
                return null;
            }
            // Null entries in the markets list produce null ids instead of being dropped.
            return _markets.Select(market => market?.Id).ToList();
        }
    }

    private string _compositeSourceUrl = null;
    /// <summary>
    /// Returns the URL of the first "display-source" file, or null if there is none; the lookup
    /// result is not stored.
    /// </summary>
    public string CompositeSourceUrl
    {
        get
        {
            if (_compositeSourceUrl != null)
            {
                return _compositeSourceUrl;
            }
            if (_files == null)
            {
                Logger.LogError("Item " + Id + " files could not be deserialized! Composite source is not available");
                return null;
            }

            return _files.FirstOrDefault((f) => f.Type == "display-source")?.Url;
        }
    }

    /// <summary>
    /// Set from outside and not read from JSON, unlike CompositeSourceUrl.
    /// </summary>
    public string CompositeSource { get; set; } = null;

    /// <summary>
    /// True only when VariantInfoLists and its All list both exist and the list is non-empty; a
    /// null at either step makes the comparison false.
    /// </summary>
    public bool HasVariantInfo => VariantInfoLists?.All?.Count > 0;

    /// <summary>
    /// Returns the display section's Is25D flag, which is marked JsonIgnore so JSON does not set
    /// it; returns false when the display section is missing.
    /// </summary>
    public bool ShouldRequestVariants {
        get {
            if (_displayInfos == null) 
            {
                Logger.LogError("Item " + Id + " displayInfos could not be deserialized! Is25D property is not available");
                return false;
            }
            return _displayInfos.Is25D;
        }
    }

    public IVariantInfoLists VariantInfoLists { get; set; }

    private ImageAsset _thumbnail = null;
    /// <summary>
    /// Uses the first "thumbnail" file's URL for both image slots and caches the result; failures
    /// log and return null without caching.
    /// </summary>
    public IImageAsset Thumbnail
    {
        get
        {
            if (_thumbnail != null)
            {
                return _thumbnail;
            }
            if (_files == null)
            {
                Logger.LogError("Item " + Id + " files could not be deserialized! Thumbnail is not available");
                return null;
            }
        
            var thumbnailFileDetails = _files.FirstOrDefault((f) => f.Type == "thumbnail");
            if (thumbnailFileDetails == null)
            {
                Logger.LogError("Item " + Id + " thumbnail file could not be deserialized! Thumbnail is not available");
                return null;
            }

            try
            {
                _thumbnail = new ImageAsset(thumbnailFileDetails.Id, thumbnailFileDetails.Url, thumbnailFileDetails.Url);
            }
            catch (Exception ex)
            {
                Logger.LogError("Item " + Id + " Thumbnail could not be created :\n" + ex.Message);
                return null;
            }

            return _thumbnail;
        }
    }

    /// <summary>
    /// These nested types mirror sections of the item JSON and are reached only through the getters
    /// above.
    /// </summary>
    private class Metadatas
    {
        [JsonProperty(PropertyName = "code3")]
        public string Code3 { get; private set; }
    }

    /// <summary>
    /// Display section holding the shelf zone, behavior text, model reference and color text.
    /// </summary>
    private class DisplayInfos
    {
        [JsonProperty(PropertyName = "zone")]
        public string PositionOnShelf { get; private set; }

        [JsonProperty(PropertyName = "behavior")]
        public string Behaviour { get; private set; }

        [JsonProperty(PropertyName = "model3d")]
        public Model3DInfos ModelInfos { get; private set; }

        [JsonProperty(PropertyName = "color")]
        public string Color { get; private set; }

        [JsonIgnore]
        public bool Is25D { get; private set; }
    }

    private class StockInfos
    {
        [JsonProperty(PropertyName = "value")]
        public string Value { get; private set; }
    }

    private class Folder 
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; private set; }
    }

    /// <summary>
    /// Model type values as read from JSON: AUTO maps to GENERIC, USER maps to SPECIFIC, and NONE
    /// means the item has no model.
    /// </summary>
    private enum V5Model3DType
    {
        NONE,
        AUTO,
        USER
    }
}
