// Stand-in for the Rove HD renderer: the kinds of texture atlas the packer builds (one per RoveAPI atlas setter).
public enum RoveTextureType
{
    COLOR,
    NORMAL,
    ROUGHNESS,
    COATING_COLOR,
    COATING_ROUGHNESS
}
