/*
 * Lists three control modes: measurement drawing, anchor and free.
 */
namespace LORREDOR.Displayer.Modifier
{
    public enum ControlMode
    {
        MeasurementDrawing,
        Anchor,
        Free,
    }
}
