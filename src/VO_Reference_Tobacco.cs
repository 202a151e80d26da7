/*
 * Tobacco reference variant adding a boolean isStar field.
 */
using System.Xml.Serialization;

public class VO_Reference_Tobacco : VO_Reference
{
    public bool isStar;
}
