using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

/// <summary>
/// XML helpers: serialization of an object to a file, attribute reading.
/// </summary>
public static class XmlUtils
{
    /// <summary>
    /// Serializes the object to the XML file at the path (UTF-8, replaced if it exists).
    /// </summary>
    public static void Serialize(object obj, string path)
    {
        var serializer = new XmlSerializer(obj.GetType());
        // Encoding.UTF8 makes the writer put a byte-order mark before the XML. Passing false
        // overwrites an existing file.
        using (var writer = new StreamWriter(path, false, Encoding.UTF8))
        {
            serializer.Serialize(writer, obj);
        }
    }

    /// <summary>
    /// Tells whether the node has the attribute, and gives its value (null when absent).
    /// </summary>
    public static bool HasAttribute(this XmlNode node, string attributeName, out string attributeValue)
    {
        attributeValue = null;

        // Attributes is null for nodes that are not elements, which then gives false.
        XmlAttribute attribute = node.Attributes?[attributeName];
        if (attribute == null)
        {
            return false;
        }

        attributeValue = attribute.Value;
        return true;
    }

    /// <summary>
    /// The node reached from this node by the query (child names separated by '/', see MiscUtils.GetXmlNode), null if none.
    /// </summary>
    public static XmlNode GetXmlNode(this XmlNode node, string query)
    {
        return LORREDOR.Utils.MiscUtils.GetXmlNode(node, query);
    }
}
