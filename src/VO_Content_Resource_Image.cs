/*
 * Image resource whose lodefURL and hidefURL come from same-named XML elements and are exposed
 * read-only for IImageAsset.
 */
using System.Xml.Serialization;

public class VO_Content_Resource_Image : VO_Resource, IImageAsset
{
	[XmlElement("lodefURL")]
	public string lodefURL;
	[XmlElement("hidefURL")]
	public string hidefURL;
	
	public string LodefURL { get { return lodefURL; } }
	public string HidefURL { get { return hidefURL; } }
}
