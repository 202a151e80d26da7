/*
 * Reads the shoots of a guideline document through ConcreteConverter, so each one is the nested
 * Item. Once deserialization ends, Init sorts the shoots and stamps each with the document's
 * GuidelineId. The casts in Init rely on every shoot being an Item.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

public class GuidelineDocumentSettings : IJobSettings
{	
	public enum GuidelineDocumentItemType
	{
		GuidelinePreview,
		FixturesPreview
	}
	
	public class Item : IItemModel
	{
		[JsonProperty("type")]
		[JsonConverter(typeof(StrictStringEnumConverter))]
		public GuidelineDocumentItemType Type;

		/// <summary>
		/// Not read from JSON; Init copies GuidelineId into it.
		/// </summary>
		[JsonIgnore]
		public string Id { get; set; }

		[JsonProperty("imageSize")]
		public string ImageSize { get; set; }

		[JsonProperty("imagePpi")]
		public string ImagePpi { get; set; }

		[JsonProperty("orientation")]
		[JsonConverter(typeof(StrictStringEnumConverter))]
		public CameraSettingBase.Orientation Orientation { get; set; }

		[JsonIgnore]
		public List<ICamSettings> CamSettings { get; set; } = new List<ICamSettings>();
	}
	
	public class ShootSettings : ICamSettings
	{
		public string FileName { get; set; }

		public int NodeId { get; set; }
	}

	[JsonProperty("guidelineId")]
	public string GuidelineId { get; set; }
	
	[JsonProperty("shoots", ItemConverterType = typeof(ConcreteConverter<IItemModel, Item>))]
	private List<IItemModel> Items { get; set; }
	
	public int CurrentItemIndex { get; set;}

	public IItemModel CurrentItem => Items.SafeGet(CurrentItemIndex);

	public int ItemsCount => Items.Count;
	
	[System.Runtime.Serialization.OnDeserialized]
	private void Init(System.Runtime.Serialization.StreamingContext context)
	{
		CurrentItemIndex = 0;
		// Sorts by enum position, so GuidelinePreview shoots come before FixturesPreview ones.
		// List.Sort is not stable, so shoots with the same Type may change order.
		Items.Sort((a, b) => (a as Item).Type.CompareTo((b as Item).Type));
		foreach (var item in Items)
		{
			item.Id = GuidelineId;
		}
	}
}
