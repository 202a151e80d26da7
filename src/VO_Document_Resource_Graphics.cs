/*
 * Image resource that also carries a commands URL string.
 */
using System.Xml.Serialization;

public class VO_Document_Resource_Graphics : VO_Content_Resource_Image
{
	public string commandsURL;
}
