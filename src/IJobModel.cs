/*
 * Declares the contracts shared by the job models. A job exposes one settings object, which steps
 * through its items by index, and each item carries its own camera settings.
 */
using System.Collections.Generic;

public interface IItemModel
{
	string Id { get; set; }
	string ImageSize { get; set; }
	string ImagePpi { get; set; }

	List<ICamSettings> CamSettings { get; set; }
}

public interface ICamSettings
{
	string FileName { get; set; }
}

public interface IJobSettings
{
	int ItemsCount { get; }
	int CurrentItemIndex { get; set; }

	IItemModel CurrentItem { get; }
}

public enum JobType
{
	Thumbnails,
	Screenshot,
	Blueprint,
	Collada,
	GuidelineDocument,
	/// <summary>
	/// JobModel.CurrentSettings has no case for this value and throws for it.
	/// </summary>
	ArCameraHalo
}

public interface IJobModel
{
	string ClientBaseUrl { get; set; }
	string ApiUrl { get; set; }
	string ApiVersion { get; set; }
	string InstanceName { get; set; }
	string UserEmail { get; set; }

	JobType Type { get; set; }
	bool UseHDRaycaster { get; set; }

	IJobSettings CurrentSettings { get; }
	JobUISettings UISettings { get; }
}
