/*
 * Stores a hanger model URL, returned through the overridden Hanger3DURL.
 */
using System.Xml.Serialization;

public class VO_Reference_Cloth : VO_Reference
{
    public string hanger3DURL;
    public override string Hanger3DURL => hanger3DURL;
}
