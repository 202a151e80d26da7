/*
 * Plain 2D vector with arithmetic, a dot product via *, signed triangle area, side tests and
 * signed angles; the polygon code bases its orientation and collinearity decisions on TriangleArea
 * and Angle.
 */
using System;

internal struct CVec2d
{
    public double m_x;
    public double m_y;

    public CVec2d(double aMX, double aMY)
    {
        m_x = aMX;
        m_y = aMY;
    }

    /// <summary>
    /// Half the cross product of pt2 − pt1 and pt3 − pt1, positive when the three points run
    /// counterclockwise; (0,0),(1,0),(0,1) gives 0.5.
    /// </summary>
    public static double TriangleArea(CVec2d pt1, CVec2d pt2, CVec2d pt3)
    {
        return ((pt1.m_x * pt2.m_y) - (pt1.m_y * pt2.m_x) + (pt1.m_y * pt3.m_x) - (pt1.m_x * pt3.m_y) + (pt2.m_x * pt3.m_y) - (pt3.m_x * pt2.m_y)) / 2;
    }

    /// <summary>
    /// True only for a point within the collinearity tolerance that is nearer than |ab| to both a
    /// and b, which excludes a and b themselves.
    /// </summary>
    public bool Between(CVec2d a, CVec2d b)
    {
        if (!this.Collinear(a, b)) return false;

        double abMod = (b - a).Mod();

        if ((this - a).Mod() < abMod)
            return (b - this).Mod() < abMod;
        
        return false;
    }

    public bool Left(CVec2d pt1, CVec2d pt2)
    {
        return TriangleArea(pt1, pt2, this) > 0;
    }

    public bool LeftOn(CVec2d pt1, CVec2d pt2)
    {
        return TriangleArea(pt1, pt2, this) >= 0;
    }

    /// <summary>
    /// The tolerance applies to the area, so its effect scales with segment length.
    /// </summary>
    public bool Collinear(CVec2d pt1, CVec2d pt2)
    {
        return Math.Abs(TriangleArea(pt1, pt2, this)) < 0.00000001;
    }

    public double Mod()
    {
        return Math.Sqrt(m_x * m_x + m_y * m_y);
    }

    public static double operator *(CVec2d a, CVec2d b) // dot product
    {
        return a.m_x * b.m_x + a.m_y * b.m_y;            
    }

    public static CVec2d operator -(CVec2d a, CVec2d b)
    {
        return new CVec2d(a.m_x - b.m_x, a.m_y - b.m_y);
    }

    public static CVec2d operator +(CVec2d a, CVec2d b)
    {
        return new CVec2d(a.m_x + b.m_x, a.m_y + b.m_y);
    }

    public static CVec2d operator *(CVec2d a, double b)
    {
        return new CVec2d(a.m_x * b, a.m_y * b);
    }

    /// <summary>
    /// Signed angle from this vector to v in (−π, π], via atan2 of cross over dot;
    /// (1,0).Angle((0,1)) is π/2. A zero-length vector gives NaN, as it does in Unit.
    /// </summary>
    public double Angle(CVec2d v)
    {
        double prod = (v.Mod()) * (this.Mod());
        double Cos = (v * this) / prod;
        return Math.Atan2(((m_x * v.m_y) - (m_y * v.m_x)) / prod, Cos);
    }

    public CVec2d Unit()
    {
        return this * (1 / Mod());
    }

    /// <summary>
    /// bRight false rotates a quarter turn counterclockwise; true rotates clockwise.
    /// </summary>
    public CVec2d Perp(bool bRight)
    {
        if (!bRight)
            return new CVec2d(-m_y, m_x);

        return new CVec2d(m_y, -m_x);
    }
}
