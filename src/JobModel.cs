/*
 * Deserializes a job description and picks the settings block that matches its export type. On
 * first read, CurrentSettings chooses one of the five typed settings properties by Type and caches
 * it. Type and that block must therefore be set before the first read, and later changes to either
 * are not reflected. UISettings starts with the defaults unless the JSON supplies "uiSettings".
 */
using System;
using Newtonsoft.Json;

public class JobModel : IJobModel
{
	[JsonIgnore] private IJobSettings _currentSettings;

	[JsonProperty("clientBaseURL")]
	public string ClientBaseUrl { get; set; }

	[JsonProperty("apiUrl")]
	public string ApiUrl { get; set; }

	[JsonProperty("apiVersion")]
	public string ApiVersion { get; set; }

	[JsonProperty("instanceName")]
	public string InstanceName { get; set; }

	[JsonProperty("userEmail")]
	public string UserEmail { get; set; }

	[JsonProperty("exportType")]
	[JsonConverter(typeof(StrictStringEnumConverter))]
	public JobType Type { get; set;}

	[JsonProperty("useHDRaycaster")]
	public bool UseHDRaycaster { get; set; }

	[JsonIgnore]
	public IJobSettings CurrentSettings
	{
		get
		{
			if (_currentSettings != null)
			{
				return _currentSettings;
			}

			switch (Type)
			{
				case JobType.Thumbnails:
					_currentSettings = ThumbnailSettings;
					break;
				case JobType.Screenshot:
					_currentSettings = ScreenshotSettings;
					break;
				case JobType.Blueprint:
					_currentSettings = BlueprintSettings;
					break;
				case JobType.Collada:
					_currentSettings = ColladaSettings;
					break;
				case JobType.GuidelineDocument:
					_currentSettings = GuidelineDocumentSettings;
					break;
				// Any other value ends here, including ArCameraHalo.
				default:
					throw new Exception("Job type undefined : " + Type);
			}

			// Reached when the matching block was absent or null in the JSON.
			if (_currentSettings == null)
			{
				throw new Exception("Null base settings ");
			}

			return _currentSettings;
		}
	}

	[JsonProperty("thumbnailSettings")]
	public ThumbnailSettings ThumbnailSettings { get; set; }

	[JsonProperty("screenshotSettings")]
	public ScreenshotSettings ScreenshotSettings { get; set; }

	[JsonProperty("blueprintSettings")]
	public BlueprintSettings BlueprintSettings { get; set; }

	[JsonProperty("colladaSettings")]
	public ColladaSettings ColladaSettings { get; set; }

	[JsonProperty("guidelineDocumentSettings")]
	public GuidelineDocumentSettings GuidelineDocumentSettings { get; set; }

	/// <summary>
	/// Default builds a new instance on each read, so jobs never share one object.
	/// </summary>
	[JsonProperty("uiSettings")]
	public JobUISettings UISettings { get; set; } = JobUISettings.Default;
}

public class JobUISettings
{
	[JsonProperty("showGrid")]
	public bool ShowGrid;

	[JsonProperty("showBackground")]
	public bool ShowBackground;

	[JsonProperty("showNotes")]
	public bool ShowNotes;

	[JsonProperty("showRulers")]
	public bool ShowRulers;

	[JsonProperty("minimizeNote")]
	public bool MinimizeNote;

	/// <summary>
	/// Notes are shown and every other option is off.
	/// </summary>
	public static JobUISettings Default => new JobUISettings
	{
		ShowGrid = false,
		ShowBackground = false,
		ShowNotes = true,
		ShowRulers = false,
		MinimizeNote = false
	};
}
