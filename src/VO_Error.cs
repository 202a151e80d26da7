using System.Xml.Serialization;

/// <summary>
/// Empty class with no fields or members.
/// </summary>
public class VO_Error 
{
}
