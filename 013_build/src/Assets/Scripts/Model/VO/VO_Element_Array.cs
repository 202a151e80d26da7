using System.Xml.Serialization;
using UnityEngine.UIElements;

public class VO_Element_Array
{
	public SerializableDictionary<int, VO_Element> array;
}
