/*
 * Reference variant whose isStar flag is kept as text, not a boolean.
 */
using System.Xml.Serialization;

public class VO_Reference_Factice : VO_Reference
{
    public string isStar;
}
