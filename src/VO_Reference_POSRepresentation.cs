/*
 * Point-of-sale representation reference, adding nothing to the base item.
 */
using System.Xml.Serialization;

public class VO_Reference_POSRepresentation : VO_Reference
{

}
