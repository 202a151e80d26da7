/*
 * Two orientation choices, View or Plane, used by IMeasureLabel.Orientation.
 */
namespace LORREDOR.UI.Interface
{
    public enum Orientation
    {
        View,
        Plane
    }
}
