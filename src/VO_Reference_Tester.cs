/*
 * Tester reference variant adding nothing to the base item.
 */
using System.Xml.Serialization;

public class VO_Reference_Tester : VO_Reference
{
    
}
