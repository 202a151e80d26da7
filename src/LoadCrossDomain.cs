/*
 * CrossDomainPolicy is the XmlSerializer mapping for a cross-domain-policy document, a list of
 * allow-access-from elements with domain and to-ports attributes, and ToString renders it as
 * readable lines. LoadCrossDomain reads the file at m_xmlFilePath in Awake, deserializes it and
 * logs the result. Any exception is logged, and the reader is closed in every case.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

[XmlRootAttribute("cross-domain-policy")]
public class CrossDomainPolicy
{
    [XmlElementAttribute("allow-access-from")]
    public AllowAccessFrom[] allowAccessFrom;

    public class AllowAccessFrom
    {
        [XmlAttributeAttribute("domain")]
        public string domain = string.Empty;

        [XmlAttributeAttribute("to-ports")]
        public string toPorts = string.Empty;
    }

    public override string ToString()
    {
        StringBuilder result = new StringBuilder("<cross-domain-policy>\n");
        // Covers a policy with no allow-access-from entries; only the opening and closing lines
        // are produced then.
        if (allowAccessFrom != null && allowAccessFrom.Length > 0)
        {
            for (int i = 0; i < allowAccessFrom.Length; ++i)
            {
                var item = allowAccessFrom[i];
                result.AppendLine("allow-access-from domain : " + item.domain + " to-ports : " + item.toPorts);
            }
        }
        result.AppendLine("</cross-domain-policy>");
        return result.ToString();
    }
}
public class LoadCrossDomain : MonoBehaviour
{
    public string m_xmlFilePath;
    void Awake()
    {
        Logger.Log("open xml file : " + m_xmlFilePath + "\n");
        XmlTextReader reader = null;
        try
        {
            reader = new XmlTextReader(m_xmlFilePath);
            // Without a resolver, the reader does not fetch external resources the document refers
            // to, such as a DTD.
            reader.XmlResolver = null;
            XmlSerializer s = new XmlSerializer(typeof(CrossDomainPolicy));
            var crossDomainPolicies = s.Deserialize(reader) as CrossDomainPolicy;
            if (crossDomainPolicies != null)
            {
                Logger.Log("Cross domain policy :\n" + crossDomainPolicies.ToString());
            }
            else
            {
                Logger.LogError("Error deserializing CrossDomainPolicy!\n");
            }
        }
        catch (Exception e)
        {
            Logger.LogError("Error opening xml file : " + m_xmlFilePath + "\nException : " + e.Message);
        }
        finally
        {
            Logger.Log("close xml file : " + m_xmlFilePath + "\n");
            if (reader != null)
            {
                reader.Close();
            }
        }
    }
}
