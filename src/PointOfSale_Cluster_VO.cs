/*
 * Cluster element adding nothing to VO_Element, plus its index-keyed array wrapper.
 */
using System.Xml.Serialization;

public class PointOfSale_Cluster_VO_Array 
{
	public SerializableDictionary<int, PointOfSale_Cluster_VO> array;
}

public class PointOfSale_Cluster_VO : VO_Element 
{
}
