/// <summary>
/// Converts between floor and bitmap coordinates with x mirrored, each direction inverting the
/// other: scale (2,2) and insertion (10,10) map (4,6) to (8,13).
/// </summary>
internal class Conversion
{
    public static CVec2d FloorToBitmap(CVec2d pt, CVec2d scale, CVec2d insertion_point)
    {
        return new CVec2d(-(pt.m_x / scale.m_x) + insertion_point.m_x, pt.m_y / scale.m_y + insertion_point.m_y);
    }

    public static CVec2d BitmapToFloor(CVec2d pt, CVec2d scale, CVec2d insertion_point)
    {
        return new CVec2d(-(pt.m_x - insertion_point.m_x) * scale.m_x, (pt.m_y - insertion_point.m_y) * scale.m_y);
    }
}
