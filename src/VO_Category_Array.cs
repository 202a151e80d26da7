/*
 * Holds categories in an index-keyed dictionary under the field name array.
 */
using System.Xml.Serialization;
using UnityEngine.UIElements;

public class VO_Category_Array
{
    public SerializableDictionary<int, Category_VO> array;
}
