/// <summary>
/// List of Point3D values with only a default constructor.
/// </summary>
internal class C3DPointsList : CList<Point3D>
{
    public C3DPointsList() : base() { }
}
