/*
 * Deserializes blueprint export options from JSON and presents them through IJobSettings as
 * exactly one item. Selected item ids arrive as strings and become integers on first read. The
 * item list is also built on first read, from GuidelineId and Filename, so both must be set before
 * CurrentItem or ItemsCount is first read.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

public class BlueprintSettings : IJobSettings
{
	public enum BlueprintJobItemTypes
    {
        productsOnly,
        testersOnly,
        productAndTesters
    }

    [JsonProperty("guidelineId")]
    public string GuidelineId { get; set; }

    [JsonProperty("rotation")]
    public string Rotation { get; set; }

    [JsonProperty("resolution")]
    public string Resolution { get; set; }

    /// <summary>
    /// The strict converter accepts only member names such as "testersOnly" and rejects integer
    /// values.
    /// </summary>
    [JsonConverter(typeof(StrictStringEnumConverter))]
    [JsonProperty("exportedItems")]
    public BlueprintJobItemTypes ExportedItems;

    [JsonIgnore]
    private List<int> _selectedItems;

    [JsonIgnore]
    public List<int> SelectedItems
    {
        get
        {
            if (_selectedItems != null)
            {
                return _selectedItems;
            }
            // Where and Select share temp. This works because LINQ passes each string through both
            // steps before taking the next, so Select reads the value just parsed: ["3","x","12"]
            // gives [3, 12]. The result is cached, so later changes to sSelectedItems are not
            // seen, and a null sSelectedItems makes Where throw.
            int temp = 0;
            return _selectedItems = sSelectedItems.Where(s => int.TryParse(s, out temp))
                .Select(s => temp)
                .ToList();
        }
    }

    [JsonProperty("selectedItems")]
    private List<string> sSelectedItems;

    [JsonProperty("exportModules")]
    public bool ExportModules;

    [JsonProperty("useShadeIndexedCaption")]
    public bool UseShadeIndexedCaption;

    [JsonProperty("fileNameMask")]
    public string Filename { get; set; }

    [JsonIgnore]
    private List<IItemModel> _items;

    [JsonIgnore]
    private List<IItemModel> Items
    {
        get
        {
            if (_items != null)
            {
                return _items;
            }
            // The first read also resets CurrentItemIndex to 0, and ItemsCount is always 1.
            _items = new List<IItemModel> { new ItemBase(GuidelineId, "", "", new List<ICamSettings> { new CameraSettingBase(Filename) }) };
            CurrentItemIndex = 0;
            return _items;
        }
    }

    public int CurrentItemIndex
    {
        get;
        set;
    }

    public IItemModel CurrentItem => Items.SafeGet(CurrentItemIndex);

    public int ItemsCount => Items.Count;
}
