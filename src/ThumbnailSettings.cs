/*
 * Deserializes a thumbnail job as a list of plain items or a list of 3D models with asset bundle
 * data. When "model3ds" is present, it replaces "items" for both CurrentItem and ItemsCount. Items
 * defaults to an empty list, so the count is 0 when neither list is given. Each item's shoots are
 * read as ShootProperties.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

public class ThumbnailSettings : IJobSettings
{
	[JsonProperty("items", ItemConverterType = typeof(ConcreteConverter<IItemModel, Item>))]
	List<IItemModel> Items { get; set; }

	[JsonProperty("model3ds", ItemConverterType = typeof(ConcreteConverter<IItemModel, Model3d>))]
	List<IItemModel> Model3ds { get; set; }

	public int CurrentItemIndex { get; set; }

	/// <summary>
	/// A "model3ds" array that is present but empty still takes precedence, so ItemsCount is 0 even
	/// when "items" has entries.
	/// </summary>
	public IItemModel CurrentItem => Model3ds != null
		? Model3ds.SafeGet(CurrentItemIndex)
		: Items.SafeGet(CurrentItemIndex);

	public int ItemsCount => Model3ds?.Count ?? Items.Count;

	public enum Shape
	{
		Folded,
		Hanger,
		Mannequin
	}

	public class ShootProperties : ICamSettings
	{
		[JsonProperty("orientation")]
		[JsonConverter(typeof(StrictStringEnumConverter))]
		public CameraSettingBase.Orientation Orientation { get; set; }

		[JsonProperty("clothShape")]
		[JsonConverter(typeof(StrictStringEnumConverter))]
		public Shape Shape { get; set; }

		[JsonProperty("fileName")]
		public string FileName { get; set; }

		/// <summary>
		/// These defaults apply to any field a shoot entry leaves out.
		/// </summary>
		public ShootProperties()
		{
			Orientation = CameraSettingBase.Orientation.Perspective;
			Shape = Shape.Folded;
			FileName = null;
		}
	}

	public class Item : IItemModel
	{
		[JsonProperty("id")]
		public string Id { get; set; }

		[JsonProperty("imageSize")]
		public string ImageSize { get; set; }

		[JsonProperty("imagePpi")]
		public string ImagePpi { get; set; }

		[JsonProperty("shoots", ItemConverterType = typeof(ConcreteConverter<ICamSettings, ShootProperties>))]
		public List <ICamSettings> CamSettings { get; set; }
		
		public Item()
		{
			CamSettings = new List<ICamSettings>();
		}
	}

	public class Model3d : Item, IModel3D
	{
		private Asset _asset;

		public string Name { get; }

		[JsonProperty("assetBundleUrl")]
		public string Url { get; set; }

		[JsonProperty("assetBundleChecksum")]
		public string Checksum { get; set; }

		public IAsset Asset
		{
			// Built once from Url, Checksum and Id, so later changes to those are not reflected,
			// and the setter discards its value.
			get => _asset ?? (_asset = new Asset
			{
				Url = Url, 
				Checksum = Checksum,
				Model3dId = UUID
			});
			set {}
		}

		public string UUID => Id;
		public Model3DType ModelType => Model3DType.SPECIFIC;
		public bool IsPlanOrPoster { get; }
	}

	public class Asset : IAsset
	{
		public string Url { get; set; }
		public string Checksum { get; set; }
		public string Model3dId { get; set; }

		public void Populate(string serializedSource)
		{
			throw new System.NotSupportedException();
		}
	}

	public ThumbnailSettings()
	{
		Items = new List<IItemModel>();
		CurrentItemIndex = 0;
	}
}
