/*
 * Reference item variant that adds a boolean isStar field.
 */
using System.Xml.Serialization;

public class VO_Reference_Bottle : VO_Reference
{
    public bool isStar;
}
