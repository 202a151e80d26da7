/*
 * Variant shapes; the EnumMember values give their lowercase serialized names.
 */
using System.Runtime.Serialization;

public enum ShapeType
{
    [EnumMember(Value = "laid")]
    Laid,

    [EnumMember(Value = "hanging")]
    Hanging,

    [EnumMember(Value = "mannequin")]
    Mannequin
}
