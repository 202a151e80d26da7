/// <summary>
/// Directed segment from m_pA to m_pB that stores its length m_dL and unit direction m_vN;
/// Intersection finds where two lines meet and whether that point lies on both segments.
/// </summary>
internal struct CLine2d
{
    public CVec2d m_pA, m_pB;
    public double m_dL;
    public CVec2d m_vN;
    public enum Type
    {
        L2D_BETWEEN = 2
    }
    public Type m_nR;

    /// <summary>
    /// With P equal to Q the length is 0 and the direction becomes NaN. default(CLine2d) leaves
    /// m_nR at 0, which disables the range check for that line.
    /// </summary>
    public CLine2d(CVec2d P, CVec2d Q)
    {
        m_pA = P;
        m_pB = Q;
        m_nR = Type.L2D_BETWEEN;
        m_vN = m_pB - m_pA;
        m_dL = m_vN.Mod();
        m_vN *= 1 / m_dL;        
    }

    /// <summary>
    /// Solves m_pA + m_vN·t = L.m_pA + L.m_vN·tauL; with unit directions, t and tauL are distances
    /// along each line. Returns 0 when exactly parallel, leaving P untouched. Otherwise it sets P
    /// and returns 1, or 2 when bRange is set and either distance falls outside [−intTol, length +
    /// intTol]. For example, (0,0)→(2,0) against (1,−1)→(1,1) gives det 1, t 1, tauL 1 and P (1,0).
    /// </summary>
    public int Intersection(ref CLine2d L, ref CVec2d P, bool bRange, double intTol)
    {
        double t;
        double tauL;
        double det = L.m_vN.m_y * m_vN.m_x - L.m_vN.m_x * m_vN.m_y;

        if (det == 0) return 0; // Parallel

        t = ((L.m_pA.m_x - m_pA.m_x) * L.m_vN.m_y - (L.m_pA.m_y - m_pA.m_y) * L.m_vN.m_x) / det;
        if (L.m_vN.m_x != 0)
            tauL = (m_vN.m_x * t + m_pA.m_x - L.m_pA.m_x) / L.m_vN.m_x;
        else
            tauL = (m_vN.m_y * t + m_pA.m_y - L.m_pA.m_y) / L.m_vN.m_y;

        P = m_pA + m_vN * t;

        int retval = 1;

        if (bRange)
        {
            if (m_nR == Type.L2D_BETWEEN)
                if (!(0 - intTol <= t) || !(t <= m_dL + intTol))
                    retval = 2;
            if (retval == 1 && L.m_nR == Type.L2D_BETWEEN)
                if (!(0 - intTol <= tauL) || !(tauL <= L.m_dL + intTol))
                    retval = 2;
        }
        return retval;
    }
}
