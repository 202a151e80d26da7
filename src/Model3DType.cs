/// <summary>
/// Whether a 3D model is generic or specific.
/// </summary>
public enum Model3DType
{
    GENERIC,
    SPECIFIC
}
