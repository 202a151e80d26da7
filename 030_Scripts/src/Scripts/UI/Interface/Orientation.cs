namespace LORREDOR.UI.Interface
{
    public enum Orientation
    {
        Billboard,
        Plane
    }
}
