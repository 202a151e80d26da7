/*
 * Holds markets in an index-keyed dictionary under the field name array.
 */
using System.Xml.Serialization;
using UnityEngine.UIElements;

public class VO_Market_Array 
{
	public SerializableDictionary<int, VO_Market> array;
}
