/*
 * Variant kinds with serialized names. The members carry values 0, 2 and 3, so 1 matches none of
 * them.
 */
using System.Runtime.Serialization;

public enum VariantType
{
    [EnumMember(Value = "extrudableImage")]
    IMAGE,

    [EnumMember(Value = "twoSided")]
    TWO_SIDED = 2,

    [EnumMember(Value = "model3d")]
    SPECIFIC_3DMODEL = 3
}
