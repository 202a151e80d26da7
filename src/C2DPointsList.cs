/*
 * Treats the list as a closed polygon, wrapping from tail to head, and provides the geometry both
 * for splitting it and for building an inset polygon inside it. Convex decomposition uses
 * ElimPoints, IsConvex, Area and Split(reflexPos, …), whose diagonal test (InCone with Diagonalie)
 * treats left turns as convex, so vertices are expected in counterclockwise order. The inset is
 * built in a fixed order: GetBisectorsA fills one bisector line and one half-angle sine per
 * vertex, then GetStartThickness shortens crossing bisectors and caps the offset.
 * GetInnerPerimeter then moves each vertex inward along its bisector through InnerPoly and
 * InnerPolyPush, checking each moved point with IsIn, CheckNewPt and CheckNewPt1. The lines and
 * sine lists stay index-aligned with the vertices and are rewritten in place along the way.
 */
using System;

internal class C2DPointsList : CList<CVec2d>
{
    public C2DPointsList() : base() { }

    /// <summary>
    /// True when the segment from the vertex at pos1 to the vertex at pos2 starts into the interior
    /// at pos1 and crosses no edge that does not touch either endpoint.
    /// </summary>
    public bool IsProperInternalDiagonal(POSITION pos1, POSITION pos2)
    {
        return InCone(pos1, pos2) && Diagonalie(pos1, pos2);
    }

    /// <summary>
    /// Checks that segment pos1→pos2 leaves pos1 inside the interior angle there. When the
    /// neighbours make a left (convex) turn at pos1, the previous vertex must be strictly left of
    /// pos1→pos2 and the next vertex strictly left of pos2→pos1. At a reflex vertex the segment
    /// only has to avoid the outside wedge.
    /// </summary>
    private bool InCone(POSITION pos1, POSITION pos2)
    {
        POSITION pos0 = pos1;
        GetPrev(ref pos0, true);
        POSITION pos1_ = pos1;
        GetNext(ref pos1_, true);

        if (GetAt(pos1_).LeftOn(GetAt(pos0), GetAt(pos1)))
            return GetAt(pos0).Left(GetAt(pos1), GetAt(pos2)) && GetAt(pos1_).Left(GetAt(pos2), GetAt(pos1));
        else
            return !(GetAt(pos1_).LeftOn(GetAt(pos1), GetAt(pos2)) && GetAt(pos0).LeftOn(GetAt(pos2), GetAt(pos1)));
    }

    /// <summary>
    /// Counts a crossing of segments ab and cd only at a point interior to both. Any triple within
    /// the collinearity tolerance returns false; otherwise each segment's endpoints must lie on
    /// strictly opposite sides of the other.
    /// </summary>
    private static bool IntersectProp(CVec2d a, CVec2d b, CVec2d c, CVec2d d)
    {
        if (c.Collinear(a, b) || d.Collinear(a, b) || a.Collinear(c, d) || b.Collinear(c, d))
            return false;
        return (CVec2d.TriangleArea(a, b, c) * CVec2d.TriangleArea(a, b, d) < 0) && (CVec2d.TriangleArea(c, d, a) * CVec2d.TriangleArea(c, d, b) < 0);
    }

    /// <summary>
    /// Adds the touching cases to IntersectProp: an endpoint of one segment lying strictly inside
    /// the other also counts.
    /// </summary>
    private static bool Intersect(CVec2d a, CVec2d b, CVec2d c, CVec2d d)
    {
        if (IntersectProp(a, b, c, d))
            return true;

        if (c.Between(a, b) || d.Between(a, b) || a.Between(c, d) || b.Between(c, d))
            return true;

        return false;
    }

    /// <summary>
    /// Walks every edge, including the closing edge from tail to head, and fails on the first one
    /// that meets segment pos1→pos2. Edges sharing a vertex with either endpoint are skipped
    /// because they touch it by construction.
    /// </summary>
    private bool Diagonalie(POSITION pos1, POSITION pos2)
    {
        POSITION pos0 = GetHeadPosition();
        POSITION pos1_ = pos0;
        GetNext(ref pos1_, true);

        for (int i = 0; i < GetCount(); i++)
        {
            CVec2d pt0 = GetAt(pos0);
            CVec2d pt1 = GetAt(pos1_);
            if (pos0 != pos1 && pos1_ != pos1 && pos0 != pos2 && pos1_ != pos2)
                if (Intersect(GetAt(pos1), GetAt(pos2), pt0, pt1))
                    return false;
            pos0 = pos1_;
            GetNext(ref pos1_, true);
        }

        return true;
    }

    /// <summary>
    /// Splits along a diagonal from reflexPos. The candidate end starts two vertices ahead, since
    /// the next vertex is joined by an edge, and advances until a proper internal diagonal is
    /// found. Coming back round to the start returns false with both outputs empty.
    /// </summary>
    public bool Split(POSITION reflexPos, C2DPointsList ptsA, C2DPointsList ptsB)
    {
        ptsA.RemoveAll();
        ptsB.RemoveAll();

        POSITION pos0 = reflexPos;
        POSITION pos2 = reflexPos;
        GetNext(ref pos2, true);
        GetNext(ref pos2, true);

        while (!IsProperInternalDiagonal(pos0, pos2))
        {
            GetNext(ref pos2, true);
            if (pos2 == pos0) return false;
        }

        // Walks Count + 1 vertices so the start is visited again at the end, and both diagonal
        // endpoints go into both halves. With six vertices 0..5, reflex 0 and diagonal end 3, ptsA
        // gets 0,1,2,3 and ptsB gets 3,4,5,0.
        POSITION p = pos0;
        bool bA = true;
        for (int i = 0; i < GetCount() + 1; i++)
        {
            CVec2d pt = GetAt(p);
            if (bA)
                ptsA.AddTail(pt);
            else
                ptsB.AddTail(pt);
            if (p == pos2)
            {
                ptsB.AddTail(pt);
                bA = false;
            }
            GetNext(ref p, true);
        }
        return true;
    }

    /// <summary>
    /// Cuts the polygon with the infinite line through line.m_pA and line.m_pB. ptsA takes the run
    /// from the first left vertex up to the first crossing, both crossing points, and the vertices
    /// from the return crossing back to the start. ptsB takes the run between the crossings.
    /// Returns false, with both outputs empty, when no vertex or every vertex is strictly left, or
    /// when either piece has zero area.
    /// </summary>
    public bool Split(CLine2d line, C2DPointsList ptsA, C2DPointsList ptsB)
    {
        ptsA.RemoveAll();
        ptsB.RemoveAll();
        CLine2d L;
        bool bPtA = false;
        CLine2d lineBase = line;
        POSITION pos11, pos0;
        CVec2d pt1;
        CVec2d pt0;
        var pt = default(CVec2d);

        pos0 = GetHeadPosition();
        while (!pos0.IsNULL())
        {
            pt1 = GetAt(pos0);
            if (pt1.Left(line.m_pA, line.m_pB))
            {
                bPtA = true;
                break;
            }
            GetNext(ref pos0, false);
        }

        if (!bPtA)
            return false;

        // pos11 marks the first left vertex found, where the walk around the polygon must end.
        pos11 = pos0;

        do
        {
            ptsA.AddTail(GetNext(ref pos0, true));
            if (pos0 == pos11)
            {
                ptsA.RemoveAll();
                ptsB.RemoveAll();
                return false;
            }
            pt1 = GetAt(pos0);
        }
        while (pt1.Left(line.m_pA, line.m_pB));

        // GetPrev returns the current vertex and then steps back, so pos0 now sits on the last
        // left vertex. The next two calls take that vertex and the first one off the left side as
        // the crossing edge.
        GetPrev(ref pos0, true);

        pt1 = GetNext(ref pos0, true);
        pt0 = GetAt(pos0);
        L = new CLine2d(pt1, pt0);

        // bRange false intersects the cutting line with the edge's full line; the crossing point
        // closes ptsA's first run and opens ptsB.
        lineBase.Intersection(ref L, ref pt, false, 0);
        ptsA.AddTail(pt);
        ptsB.AddTail(pt);

        do
        {
            ptsB.AddTail(GetNext(ref pos0, true));
            pt1 = GetAt(pos0);
        }
        while (!pt1.Left(line.m_pA, line.m_pB));

        // Repeats the crossing computation for the edge where the walk returns to the left side;
        // this point closes ptsB and continues ptsA.
        GetPrev(ref pos0, true);

        pt1 = GetNext(ref pos0, true);
        pt0 = GetAt(pos0);
        L = new CLine2d(pt1, pt0);

        lineBase.Intersection(ref L, ref pt, false, 0);
        ptsB.AddTail(pt);
        ptsA.AddTail(pt);

        // ptsA continues up to, but not including, the start vertex already at its head.
        while (pos0 != pos11)
            ptsA.AddTail(GetNext(ref pos0, true));

        if (ptsA.Area() == 0 || ptsB.Area() == 0)
        {
            ptsA.RemoveAll();
            ptsB.RemoveAll();
            return false;
        }
        return true;
    }

    /// <summary>
    /// A vertex counts as reflex when the signed turn from its incoming to its outgoing edge is
    /// below 0.0001 rad, so right turns and straight runs both fail. The loop checks the turn at
    /// each of the Count vertices once. Three or fewer points are reported convex without a check.
    /// </summary>
    public bool IsConvex(ref POSITION reflexPos)
    {
        if (GetCount() <= 3) return true;

        POSITION pos = GetHeadPosition();
        CVec2d pt1 = GetNext(ref pos, true);
        CVec2d pt2 = GetNext(ref pos, true);
        CVec2d pt3;

        for (int i = 0; i < GetCount(); i++)
        {
            pt3 = GetNext(ref pos, true);
            if ((pt2 - pt1).Angle(pt3 - pt2) < 0.0001)
            {
                // pos has moved past pt3, so two GetPrev steps bring it back to pt2, the vertex
                // where the failing turn happens.
                reflexPos = pos;
                GetPrev(ref reflexPos, true);
                GetPrev(ref reflexPos, true);
                return false;
            }
            pt1 = pt2;
            pt2 = pt3;
        }
        return true;
    }

    /// <summary>
    /// Removes the middle point of any consecutive triple where an adjacent edge is shorter than
    /// 1e-12 or the turn is within 1e-12 rad of straight. It goes round once plus one step, so the
    /// window also covers the wrap at the head. A polygon never drops below three points.
    /// </summary>
    public void ElimPoints()
    {
        CVec2d pt0, pt1, pt2;
        int n = Count;

        if (n <= 2) return;

        POSITION pos = GetHeadPosition();
        if (pos.IsNULL()) return;

        pt1 = GetNext(ref pos, true);
        pt0 = GetNext(ref pos, true);

        for (int i = 0; i <= n; i++)
        {
            pt2 = pt1;
            pt1 = pt0;
            pt0 = GetNext(ref pos, true);

            if (Count > 3)
            {
                if ((pt2 - pt1).Mod() < 1e-12 ||
                    (pt1 - pt0).Mod() < 1e-12 ||
                    Math.Abs((pt1 - pt2).Angle(pt0 - pt1)) < 1e-12)
                {
                    // pos is past pt0, so stepping back twice lands on pt1, the point removed.
                    // Resetting pt1 to pt2 keeps the surviving predecessor as the first point of
                    // the next window.
                    POSITION nextpos = pos;
                    GetPrev(ref nextpos, true);
                    GetPrev(ref nextpos, true);
                    RemoveAt(nextpos);
                    pt1 = pt2;
                    continue;
                }
            }
        }
    }

    /// <summary>
    /// Plain average of the vertices rather than the area centroid; Area uses it only as a
    /// reference point.
    /// </summary>
    private CVec2d CG()
    {
        POSITION pos;
        CVec2d cg = default(CVec2d);

        pos = GetHeadPosition();
        while (!pos.IsNULL())
            cg = cg + GetNext(ref pos, false);

        return cg * (1.0 / GetCount());
    }

    /// <summary>
    /// Signed area: for each edge, including the closing one from tail to head, adds the z part of
    /// the cross product of its endpoints taken relative to the vertex average, then halves the
    /// sum. Counterclockwise order gives a positive result; for example, the unit square gives four
    /// terms of 0.5 and an area of 1. Fewer than three points give 0.
    /// </summary>
    public double Area()
    {
        POSITION pos;
        double a = 0;

        if (GetCount() <= 2) return 0;

        CVec2d vPrev;
        CVec2d vCurrent;
        CVec2d vNext;
        CVec2d cg = CG();

        pos = GetHeadPosition();
        vCurrent = GetNext(ref pos, false);
        bool b = true;
        while (b)
        {
            CVec2d pt = vCurrent;
            // After the tail, the head is paired with it to close the polygon, and the loop then
            // stops.
            if (pos.IsNULL())
            {
                vCurrent = GetHead();
                b = false;
            }
            else
            {
                vCurrent = GetNext(ref pos, false);
            }
            vPrev = pt - cg;
            vNext = vCurrent - cg;
            Point3D cross = new Point3D(vPrev.m_x, vPrev.m_y, 0) ^ new Point3D(vNext.m_x, vNext.m_y, 0);
            a += cross * new Point3D(0, 0, 1);
        }
        return a / 2;
    }

    /// <summary>
    /// Appends to lines one segment per vertex, starting at the vertex and heading inward along the
    /// angle bisector, and to sineHalfAngles the sine of half the interior angle there. The segment
    /// length is thickness divided by that sine, so its end lies thickness away from both adjacent
    /// edges. A square corner gives sine 0.707 and length 1.414 × thickness. Both lists are
    /// expected to start empty.
    /// </summary>
    public void GetBisectorsA(CList<CLine2d> lines, CList<double> sineHalfAngles, double thickness)
    {
        POSITION pos;
        CVec2d pt0, pt1, pt2, pt;
        double angle, orient;
        double pi = 4 * Math.Atan(1);

        pos = GetHeadPosition();
        pt1 = GetNext(ref pos, true);
        pt0 = GetNext(ref pos, true);

        for (int i = 0; i < GetCount(); i++)
        {
            pt2 = pt1;
            pt1 = pt0;
            pt0 = GetNext(ref pos, true);
            CLine2d line;

            angle = (pt1 - pt2).Angle(pt0 - pt1);
            // The unit sum of the two edge directions points into the interior angle at a left
            // turn but out of the polygon at a right turn, so orient flips it for reflex vertices.
            orient = angle > 0 ? 1 : -1;
            if (Math.Abs(angle) > 0.0001)
            {
                CVec2d toPrev = pt2 - pt1;
                CVec2d toPrevUnit = toPrev.Unit();

                var toNext = pt0 - pt1;
                var toNextUnit = toNext.Unit();

                var sum = toPrevUnit + toNextUnit;
                pt = sum.Unit() * orient;
            }
            else
            {
                // For a near-straight vertex, uses the left perpendicular of the incoming edge,
                // which points inside for counterclockwise order.
                CVec2d vec = pt1 - pt2;
                pt = vec.Perp(false);
                pt = pt.Unit();
            }
            // The interior angle is π minus the turn angle.
            sineHalfAngles.Add(Math.Sin((pi - angle) / 2));

            line = new CLine2d(pt1, pt1 + pt * (thickness / sineHalfAngles[sineHalfAngles.Count - 1]));
            lines.Add(line);
        }

        // The loop produced entries for vertices 1, 2, …, n−1 and then 0; moving the last entry to
        // the front makes entry i belong to vertex i.
        sineHalfAngles.Insert(0, sineHalfAngles[sineHalfAngles.Count - 1]);
        sineHalfAngles.RemoveAt(sineHalfAngles.Count - 1);
        lines.Insert(0, lines[lines.Count - 1]);
        lines.RemoveAt(lines.Count - 1);
    }

    /// <summary>
    /// Intersects every pair of bisector segments as bounded segments. When the crossing is nearer
    /// a segment's start than its current end, that segment is cut back to the crossing, and
    /// thickness drops to the cut length times its half-angle sine, the inset at which the two
    /// bisectors meet. For a unit square with thickness 1, corner bisectors meet at the centre,
    /// 0.707 along, giving 0.707 × 0.707 = 0.5.
    /// </summary>
    public double GetStartThickness(CList<CLine2d> lines, CList<double> sineHalfAngles, double thickness)
    {
        POSITION pos1, pos2, pos0, posSH1, posSH2;

        CLine2d line1, line2;
        CVec2d pt = default(CVec2d);

        pos1 = lines.GetHeadPosition();
        pos0 = GetHeadPosition();
        posSH1 = sineHalfAngles.GetHeadPosition();
        while (!pos1.IsNULL())
        {
            GetNext(ref pos0, false);
            line1 = lines.GetAt(pos1);
            double sh1 = sineHalfAngles.GetNext(ref posSH1, false);
            // posSH1 has already moved past sh1, so posSH2 starts on the sine for the line after
            // pos1, matching pos2.
            posSH2 = posSH1;
            pos2 = pos1;
            lines.GetNext(ref pos2, false);
            while (!pos2.IsNULL())
            {
                line2 = lines.GetAt(pos2);
                double sh2 = sineHalfAngles.GetNext(ref posSH2, false);
                if (line1.Intersection(ref line2, ref pt, true, 0.000000000001) == 1)
                {
                    if ((pt - line1.m_pA).Mod() < line1.m_dL)
                    {
                        line1 = new CLine2d(line1.m_pA, pt);
                        lines.SetAt(pos1, line1);
                        if (line1.m_dL * sh1 < thickness)
                            thickness = line1.m_dL * sh1;
                    }
                    if ((pt - line2.m_pA).Mod() < line2.m_dL)
                    {
                        line2 = new CLine2d(line2.m_pA, pt);
                        lines.SetAt(pos2, line2);
                        if (line2.m_dL * sh2 < thickness)
                            thickness = line2.m_dL * sh2;
                    }
                }
                lines.GetNext(ref pos2, false);
            }
            lines.GetNext(ref pos1, false);
        }
        return thickness;
    }

    /// <summary>
    /// Tries InnerPoly at startThickness, halving the margin after each failure. Once the margin
    /// falls under 0.01 it gives up, points innerPoly at this same list and returns true; a start
    /// of 0.05 tries 0.05, 0.025 and 0.0125 first. On success it returns false, after pushing the
    /// points further toward thickness in ten equal steps when thickness exceeds the margin.
    /// </summary>
    public bool GetInnerPerimeter(double thickness, double startThickness,
        ref C2DPointsList innerPoly,
        ref CList<CLine2d> lines,
        ref CList<double> sineHalfAngles)
    {
        double margin = startThickness;

        while (!InnerPoly(margin, ref innerPoly, ref lines, ref sineHalfAngles))
        {
            margin /= 2;
            if (margin < 0.01)
            {
                innerPoly = this;
                return true;
            }
        }

        double inc = (thickness - margin) / 10;
        if (inc > 0)
            InnerPolyPush(thickness, inc, ref innerPoly, ref lines, ref sineHalfAngles);

        return false;
    }

    /// <summary>
    /// Validates the point at newPtPos as a vertex of a polygon under construction. It must not lie
    /// within 1e-12 of another point, and the path must not double straight back at the previous
    /// vertex, at the point itself or at the next vertex. Its edges must cross no other edge except
    /// at shared endpoints. With bClosed false, only the edge from the previous point is tested, as
    /// the edge to the head is not yet real.
    /// </summary>
    private bool CheckNewPt(POSITION newPtPos, bool bClosed)
    {
        if (GetCount() == 1) return true;

        POSITION pos = newPtPos;
        double angle;
        CVec2d pt = GetAt(newPtPos);
        GetNext(ref pos, true);

        // Visits every other point once: the loop stops after reading the point just before
        // newPtPos.
        do
        {
            var ptOther = GetNext(ref pos, true);
            var sb = pt - ptOther;
            if (sb.Mod() < 0.000000000001)
                return false;
        } while (pos != newPtPos);

        if (GetCount() == 2) return true;

        double pi = 4 * Math.Atan(1);

        pos = newPtPos;
        GetNext(ref pos, true);
        CVec2d pt1 = GetNext(ref pos, true);
        var pt3 = GetNext(ref pos, true);

        pos = newPtPos;
        GetPrev(ref pos, true);
        CVec2d pt0 = GetPrev(ref pos, true);
        var pt_1 = GetPrev(ref pos, true);

        CVec2d pt2 = pt;
        // Angle returns the signed turn, so π minus it is zero only when the path reverses.
        angle = pi - (pt0 - pt_1).Angle(pt2 - pt0);
        if (Math.Abs(angle) < 0.000000000001)
            return false;
        angle = pi - (pt2 - pt0).Angle(pt1 - pt2);
        if (Math.Abs(angle) < 0.000000000001)
            return false;
        angle = pi - (pt1 - pt2).Angle(pt3 - pt1);
        if (Math.Abs(angle) < 0.000000000001)
            return false;

        if (GetCount() == 3) return true;

        CVec2d pt_1_ = pt0;
        CVec2d pt1_ = pt1;

        var L1 = new CLine2d(pt_1_, pt2);
        var L2 = new CLine2d(pt2, pt1_);

        CLine2d L;

        CVec2d Res = default(CVec2d);
        pos = newPtPos;
        GetNext(ref pos, true);
        pt3 = GetNext(ref pos, true);
        // Walks the edges from next→next-next round to prev-prev→prev, leaving out the two edges
        // at the new point. A hit exactly at L1's start or L2's end is allowed because those
        // points are shared with the last and first edges walked.
        do
        {
            pt1 = pt3;
            pt3 = GetNext(ref pos, true);
            L = new CLine2d(pt1, pt3);

            if (bClosed)
            {
                if (L1.Intersection(ref L, ref Res, true, 0.000000000001) == 1)
                    if ((Res - L1.m_pA).Mod() > 0.000000000001)
                        return false;

                if (L2.Intersection(ref L, ref Res, true, 0.000000000001) == 1)
                    if ((Res - L2.m_pB).Mod() > 0.000000000001)
                        return false;
            }
            else
            {
                if (L1.Intersection(ref L, ref Res, true, 0.000000000001) == 1)
                    if ((Res - L1.m_pA).Mod() > 0.000000000001)
                        return false;
            }

        } while (pos != newPtPos);

        return true;
    }

    /// <summary>
    /// Winding test that sums the signed angles each edge subtends at pt. Returns 1 when pt is a
    /// vertex or lies on an edge (subtended angle ±π). Returns 2 when the sum is nearer 0 than 2π,
    /// meaning outside, and 0 otherwise, meaning inside for counterclockwise order; clockwise order
    /// sums near −2π and reads as outside.
    /// </summary>
    private int IsIn(CVec2d pt)
    {
        CVec2d pt0, pt1;
        double winding = 0;

        double ang;
        double pi = 4 * Math.Atan(1);
        POSITION pos = GetHeadPosition();
        pt0 = GetNext(ref pos, false);
        int i;
        for (i = 0; i < GetCount(); i++)
        {
            pt1 = pt0;
            pt0 = GetNext(ref pos, true);
            if ((pt1 - pt).Mod() == 0 || (pt0 - pt).Mod() == 0)
                return 1;

            ang = (pt1 - pt).Angle(pt0 - pt);

            if (Math.Abs(Math.Abs(ang) - pi) < 0.0000000000001)
                return 1;
            winding += ang;
        }

        if (Math.Abs(winding) < Math.Abs(winding - 2 * pi))
            return 2;
        else
            return 0;
    }

    /// <summary>
    /// Places each inner vertex at its outer vertex plus the bisector direction times margin over
    /// the half-angle sine, so it sits margin away from both adjacent edges. Every new point must
    /// be strictly inside this polygon (IsIn 0) and pass CheckNewPt as an open chain; the last
    /// point is checked again with the ring closed. On success each bisector line is rewritten to
    /// end at its inner vertex, which CheckNewPt1 and InnerPolyPush rely on.
    /// </summary>
    private bool InnerPoly(double margin, ref C2DPointsList innerPoly, ref CList<CLine2d> lines, ref CList<double> sineHalfAngles)
    {
        innerPoly.RemoveAll();

        POSITION posPts = GetHeadPosition();
        POSITION posLines = lines.GetHeadPosition();
        POSITION posSH = sineHalfAngles.GetHeadPosition();

        while (!posPts.IsNULL())
        {
            innerPoly.AddTail(GetNext(ref posPts, false) +
                lines.GetNext(ref posLines, false).m_vN *
                (margin / sineHalfAngles.GetNext(ref posSH, false)));

            if (IsIn(innerPoly.GetTail()) != 0 || !innerPoly.CheckNewPt(innerPoly.GetTailPosition(), false))
                return false;
        }

        if (GetCount() <= 0 || IsIn(innerPoly.GetTail()) != 0 || !innerPoly.CheckNewPt(innerPoly.GetTailPosition(), true))
            return false;

        posPts = innerPoly.GetHeadPosition();
        posLines = lines.GetHeadPosition();

        while (!posPts.IsNULL())
        {
            var pt = innerPoly.GetNext(ref posPts, false);
            var line = lines.GetAt(posLines);
            var lineNew = new CLine2d(line.m_pA, pt);
            lines.SetAt(posLines, lineNew);
            lines.GetNext(ref posLines, false);
        }

        return true;
    }

    /// <summary>
    /// Rejects segment L for the vertex at posLine if it meets any other vertex's bounded bisector
    /// line more than 1e-12 from L's end. The scan starts after posLine and wraps to the head,
    /// covering Count − 1 lines.
    /// </summary>
    public bool CheckNewPt1(CLine2d L, ref CList<CLine2d> lines, POSITION posLine)
    {
        CLine2d lineCurrent;
        CVec2d pt = default(CVec2d);

        POSITION pos = posLine;
        lines.GetNext(ref pos, false);
        if (pos.IsNULL()) pos = lines.GetHeadPosition(); // wrap around
        for (int i = 0; i < lines.GetCount() - 1; i++)
        {
            lineCurrent = lines.GetNext(ref pos, false);
            if (pos.IsNULL()) pos = lines.GetHeadPosition(); // wrap around
            if (lineCurrent.Intersection(ref L, ref pt, true, 0.000000000001) == 1)
                if ((pt - L.m_pB).Mod() > 0.000000000001)
                    return false;
        }
        return true;
    }

    /// <summary>
    /// Each pass moves an inner vertex inc/sh further along its bisector, adding inc of inset,
    /// while its bisector length is still below margin/sh, the length for the full thickness. A
    /// move is kept only if the closed inner polygon still passes CheckNewPt and the new bisector
    /// crosses no other one; otherwise the point is restored. Passes repeat until one moves
    /// nothing, so blocked points stop while others keep growing.
    /// </summary>
    private void InnerPolyPush(double margin, double inc,
        ref C2DPointsList innerPoly,
        ref CList<CLine2d> lines,
        ref CList<double> sineHalfAngles)
    {
        CVec2d pt, ptCurrent, ptNext;
        double sh;
        CLine2d lineCurrent, lineNew;
        POSITION posPts, posNextPts, posLines, posSH;
        bool IsPushed;

        do
        {
            IsPushed = false;
            posPts = GetHeadPosition();
            posNextPts = innerPoly.GetHeadPosition();
            posLines = lines.GetHeadPosition();
            posSH = sineHalfAngles.GetHeadPosition();

            while (!posNextPts.IsNULL())
            {
                ptCurrent = innerPoly.GetAt(posNextPts);
                ptNext = GetNext(ref posPts, false);
                lineCurrent = lines.GetAt(posLines);
                sh = sineHalfAngles.GetNext(ref posSH, false);
                pt = ptCurrent + lineCurrent.m_vN * (inc / sh);
                if ((ptCurrent - ptNext).Mod() < margin / sh)
                {
                    innerPoly.SetAt(posNextPts, pt);
                    lineNew = new CLine2d(lineCurrent.m_pA, pt);
                    if (innerPoly.CheckNewPt(posNextPts, true) && CheckNewPt1(lineNew, ref lines, posLines))
                    {
                        lines.SetAt(posLines, lineNew);
                        IsPushed = true;
                    }
                    else
                        innerPoly.SetAt(posNextPts, ptCurrent);
                }
                innerPoly.GetNext(ref posNextPts, false);
                lines.GetNext(ref posLines, false);
            }
        } while (IsPushed);
    }
}
