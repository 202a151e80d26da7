/*
 * Attachment resource with url, imageURL and extension from XML, plus a local Path that XML
 * serialization skips.
 */
using System.Xml.Serialization;

public class VO_Content_Resource_Attachment : VO_Resource
{
    public string url;
    public string imageURL;
    public string extension;

    string m_path;
    [XmlIgnore]
    public string Path {
        get { return m_path; }
        set { m_path = value; }
    }
}
