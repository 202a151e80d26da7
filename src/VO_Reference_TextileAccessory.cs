/*
 * Textile accessory reference with no members of its own.
 */
using System.Xml.Serialization;

public class VO_Reference_TextileAccessory : VO_Reference
{
    
}
