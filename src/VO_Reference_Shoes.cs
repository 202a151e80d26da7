/*
 * Shoes reference variant with no members of its own.
 */
using System.Xml.Serialization;

public class VO_Reference_Shoes : VO_Reference
{

}
