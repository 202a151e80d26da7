using Newtonsoft.Json;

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
}
