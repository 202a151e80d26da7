using System;
using Newtonsoft.Json;

/// <summary>
/// Url and Checksum expose the serialized url and checksum fields, read-only, to IAsset users.
/// </summary>
public class VO_Model3D_Resource_Asset : VO_Resource, IAsset
{
	public string url;
	public string checksum;

	public string Url
	{
		get
		{
			return this.url;
		}
	}

	public string Checksum
	{
		get
		{
			return this.checksum;
		}
	}

	// a V4 asset is nested in its VO_Model3D and does not carry the model3D id
	public string Model3dId
	{
		get
		{
			throw new NotSupportedException();
		}
	}

	// V4 VOs are read by XmlSerializer, not by the cross-platform Populate
	public void Populate(string serializedSource)
	{
		throw new NotSupportedException();
	}
}
