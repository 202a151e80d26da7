/*
 * Visual reference variant with no fields beyond the base item.
 */
using System.Xml.Serialization;

public class VO_Reference_Visual : VO_Reference
{
}
