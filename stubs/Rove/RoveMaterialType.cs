// Stand-in for the Rove HD renderer: the surface model of a RoveMaterial.
public enum RoveMaterialType
{
    DIFFUSE,
    CONDUCTOR
}
