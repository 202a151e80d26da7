using System;
using System.Xml.Serialization;

// internal representation of the V4 user infos
// it could be built from the user "instance.xml" configuration file
// or from a specific XML user profile ressource (used by 3DViewer app by example)

public class UserInfosV4 : IUserInfos, IXmlSerializable
{
    #region IUserInfos

    // serialized from <item key="locale"></item> node
    // Note: this field is not ignored during JSON serialization for plugin's js code
    public string Locale
    {
        get;
        private set;
    }

    // serialized from <item key="role"></item> node
    public string Role
    {
        get;
        private set;
    }

    // deduced from Email field
    public string Id
    {
        // Id is the Email, so an empty Email fails two validity checks at once.
        get { return Email; }
    }

    // serialized from <item key="email"></item> node
    public string Email
    {
        get;
        private set;
    }

    // serialized from <item key="firstname"></item> node
    public string Firstname
    {
        get;
        private set;
    }

    // serialized from <item key="lastname"></item> node
    public string Lastname
    {
        get;
        private set;
    }

    // serialized from <item key="unit"></item> node
    public string MeasureUnit
    {
        get;
        private set;
    }

    #endregion
 

    #region Cross-platform serialization

    // To fit iOS's "no type inference" constraint, 
    // we can't rely on runtime serialization plugin,
    // we have to use interface-specific serializer
    public void Populate(string serializedSource)
    {
        // Always throws; this type is filled through ReadXml.
        throw new NotSupportedException();
    }

    #endregion


    #region Xml serialization

    // used by capillary plugin to serialize user infos response
    public System.Xml.Schema.XmlSchema GetSchema()
    {
        // Returning null is the usual IXmlSerializable answer when no schema is provided.
        return null;
    }

    // parsing node from /instance/system/userDomainInformation/item
    // <item key="unit">EUR</item> node
    // <item key="locale">fr_FR</item> node
    // <item key="domain">b2b</item> node
    // <item key="brand">1,5,19</item> node
    public void ReadXml(System.Xml.XmlReader reader)
    {
        // Caps the read loop at 100000000 nodes so a runaway reader cannot loop without end.
        var iterations = 100000000;
        while (reader.Read() && (--iterations > 0))
        {
            // Only <item> elements are handled. Items whose key is not listed in ProcessItemNode
            // (such as domain or brand) are read and ignored.
            if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name == "item")
            {
                ProcessItemNode(reader);
            }
        }

        // A missing value is only logged, not thrown; the object keeps whatever fields were
        // filled.
        if (!CheckValidity())
        {
            Logger.LogError("User infos are missing.");
        }
    }

    private void ProcessItemNode(System.Xml.XmlReader reader)
    {
        // Get the key attribute
        var keyString = reader.GetAttribute("key");
        // An item without a key is skipped, and its property keeps its previous value.
        if (string.IsNullOrEmpty(keyString))
        {
            Logger.LogWarning("Unable to find \"key\" attribute! Using default.");
            return;
        }

        // ReadString consumes the element's text. An empty value leaves the property unchanged
        // instead of clearing it.
        var innerXmlContent = reader.ReadString();
        if (string.IsNullOrEmpty(innerXmlContent))
        {
            Logger.LogWarning("Xml Content from key \"" + keyString + "\" is null or empty.");
            return;
        }

        switch (keyString)
        {
            case "email":
                Email = innerXmlContent;
                break;
            case "firstname":
                Firstname = innerXmlContent;
                break;
            case "lastname":
                Lastname = innerXmlContent;
                break;
            case "role":
                Role = innerXmlContent;
                break;
            case "unit":
                MeasureUnit = innerXmlContent;
                break;
            case "locale":
                Locale = innerXmlContent;
                break;
        }
    }

    public void WriteXml(System.Xml.XmlWriter writer)
    {
        // Not Implemented
    }

    #endregion


    #region Validity Check
    private bool CheckValidity()
    {
        return ! ( 
            string.IsNullOrEmpty(Email) ||
            string.IsNullOrEmpty(Id) ||
            string.IsNullOrEmpty(Firstname) ||
            string.IsNullOrEmpty(Lastname) ||
            string.IsNullOrEmpty(Role) ||
            string.IsNullOrEmpty(MeasureUnit) ||
            string.IsNullOrEmpty(Locale)
            );
    }
    #endregion
}
