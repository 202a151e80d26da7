/*
 * Deserializes screenshot options with opt-in serialization, so only JsonProperty members are
 * read. They are exposed as one item, built on first access from the id, image size, PPI and the
 * "cameras" list. Each camera is read as CamSettings, whose position and rotation stay strings
 * until their getters parse them.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

[JsonObject(MemberSerialization.OptIn)]
public class ScreenshotSettings : IJobSettings
{
	[JsonProperty("guidelineId")]
	public string Id { get; set;}

	[JsonProperty("imageSize")]
	public string ImageSize { get; set; }

	[JsonProperty("imagePpi")]
	public string ImagePpi { get; set; }

	[JsonProperty("useMainCamera")]
	public bool UseMainCamera { get; set; }

	[JsonProperty("useClientCameras")]
	public bool UseClientCameras { get; set; }

	[JsonProperty("cameras", ItemConverterType = typeof(ConcreteConverter<ICamSettings, CamSettings>))]
	List<ICamSettings> CameraSettings { get; set; }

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
			// The item shares the CameraSettings list itself. Building it also resets
			// CurrentItemIndex to 0, and ItemsCount is always 1.
			_items = new List<IItemModel> { new ItemBase(Id, ImageSize, ImagePpi, CameraSettings) };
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

	public ScreenshotSettings()
	{
		// Keeps the list non-null when "cameras" is absent.
		CameraSettings = new List<ICamSettings>();
	}

	public class CamSettings : ICamSettings
	{
		[JsonProperty("translate")]
		private string _translateString;

		readonly Vector3? _translate;
		public Vector3 Translate
		{
			get
			{
				// Only the ICameraBase constructor can give _translate a value; otherwise the
				// string is parsed again on every read.
				if (_translate != null)
				{
					return (Vector3) _translate;
				}
				var vector = VectorUtils.ParseNullableVector3(_translateString);
				if (vector == null)
				{
					// A missing or unparsable "translate" string fails here, not during
					// deserialization.
					throw new System.ArgumentException("Cannot parse Translate vector");
				}
				return (Vector3)vector;
			}
		}

		[JsonProperty("rotate")]
		private string _rotateString;

		readonly Vector3? _rotate;
		public Vector3 Rotate
		{
			get
			{
				if (_rotate != null)
				{
					return (Vector3) _rotate;
				}
				var vector = VectorUtils.ParseNullableVector3(_rotateString);
				if (vector == null)
				{
					throw new System.ArgumentException("Cannot parse Rotate vector");
				}
				return (Vector3)vector;
			}
		}

		[JsonProperty("hfov")]
		public float HFov { get; set; }

		[JsonProperty("nearClipPlane")]
		public float NearClipPlane { get; set; }

		[JsonProperty("fileName")]
		public string FileName { get; set; } = @"\screenshots\screenshot.png";

		public CamSettings()
		{
			_translate = null;
			_rotate = null;
			HFov = 0;
			NearClipPlane = 0.1f;
		}

		/// <summary>
		/// FileName keeps its default path, and the vector strings stay null because the vectors
		/// are supplied directly.
		/// </summary>
		public CamSettings(ICameraBase other)
		{
			_translate = other.Translate;
			_rotate = other.Rotate;
			HFov = other.HFov;
			NearClipPlane = other.NearClipPlane;
		}
	}
}
