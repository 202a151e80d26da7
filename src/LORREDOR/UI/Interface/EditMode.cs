/*
 * Lists editing and navigation tools, from selection and transforms to camera moves and outline
 * drawing.
 */
namespace LORREDOR.UI.Interface
{
    public enum EditMode
    {
        SelectTool,
        Move,
        Rotate,
        Scale,
        PutToScale,
        Align,
        Space,
        AddAnnotation,
        AddRuler,
        Orbit,
        Pan,
        Zoom,
        Walk,
        DrawOutline,
    }
}
