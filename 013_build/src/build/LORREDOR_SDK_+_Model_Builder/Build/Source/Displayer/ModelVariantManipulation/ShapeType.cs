using System.Runtime.Serialization;

public enum ShapeType
{
    [EnumMember(Value = "laid")]
    LAID,

    [EnumMember(Value = "hanging")]
    HANGING,

    [EnumMember(Value = "mannequin")]
    MANNEQUIN
}
