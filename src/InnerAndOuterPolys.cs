/*
 * Converts an outline into a floor-space outer polygon and derives from it an inner polygon inset
 * by half the thickness.
 */
using System;

// Inner And Outer Polys
internal class InnerAndOuterPolys
{
    /// <summary>
    /// Both polygons are emptied first. Fewer than three points or any non-positive size returns
    /// true with both left empty.
    /// </summary>
    public static bool SetInnerAndOuterPolys(Outline outline, ref C2DPointsList outerPoly, ref C2DPointsList innerPoly,
    double width, double height, double thickness)
    {
        outerPoly.RemoveAll();
        innerPoly.RemoveAll();

        if (outline.GetSize() < 3 || width <= 0.0 || height <= 0.0 || thickness <= 0.0)
        {
            return true;
        }

        VERTEX brc = default(VERTEX), tlc = default(VERTEX);

        outline.Extents(ref tlc, ref brc);

        CVec2d scale = new CVec2d(
            (width / (brc.x - tlc.x)), (height / (brc.y - tlc.y)));

        CVec2d adjust = new CVec2d(outline.m_insertion_point.x, outline.m_insertion_point.y);

        for (int i = 0; i < outline.GetSize(); i++)
        {
            // AddHead reverses the outline's order; the sign check below then makes the area
            // non-negative.
            outerPoly.AddHead(Conversion.BitmapToFloor(new CVec2d(outline[i].x, outline[i].y), scale, adjust));
        }

        outerPoly.ElimPoints();

        if (outerPoly.Area() < 0.0)
        {
            outerPoly.Reverse();
        }

        CList<CLine2d> bisectors = new CList<CLine2d>();
        CList<double> sineHalfAngles = new CList<double>();

        // The bisectors and half-angle sines are computed for half the thickness and passed on to
        // GetInnerPerimeter.
        outerPoly.GetBisectorsA(bisectors, sineHalfAngles, thickness / 2.0);
        double tStart = outerPoly.GetStartThickness(bisectors, sineHalfAngles, thickness / 2);

        return outerPoly.GetInnerPerimeter(thickness / 2, tStart, ref innerPoly, ref bisectors, ref sineHalfAngles);
    }
}
