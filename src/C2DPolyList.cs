/// <summary>
/// Holds a work list of polygons and decomposes each non-convex one in place by splitting it at a
/// reflex vertex, then re-examining each half in turn.
/// </summary>
internal class C2DPolyList : CList<C2DPointsList>
{
    public bool Decompose()
    {
        C2DPointsList poly;
        POSITION pos = GetHeadPosition();

        while (!pos.IsNULL())
        {
            // Stops and returns false once the list grows past 5000 polygons.
            if (GetCount() > 5000)
                return false;
            poly = GetAt(pos);
            poly.ElimPoints();
            POSITION reflexPos = default(POSITION);
            if (!poly.IsConvex(ref reflexPos))
            {
                var polyA = new C2DPointsList();
                var polyB = new C2DPointsList();
                if (!poly.Split(reflexPos, polyA, polyB))
                {
                    polyA = null;
                    polyB = null;
                    GetNext(ref pos, false);
                    continue;
                }
                // Both halves are made counterclockwise because IsConvex and the diagonal test
                // treat left turns as convex.
                if (polyA.Area() < 0)
                    polyA.Reverse();
                if (polyB.Area() < 0)
                    polyB.Reverse();
                InsertAfter(pos, polyB);
                InsertAfter(pos, polyA);

                // A and then B now follow the original. Removing it shifts the list down, so one
                // step back leaves pos on A, which is examined next.
                POSITION prevpos = pos;
                GetNext(ref pos, false);
                RemoveAt(prevpos);
                GetPrev(ref pos, false);
                continue;
            }
            GetNext(ref pos, false);
        }

        return true;
    }
}
