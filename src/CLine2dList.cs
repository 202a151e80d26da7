/// <summary>
/// List of CLine2d segments with only a default constructor.
/// </summary>
internal class CLine2dList : CList<CLine2d>
{
    public CLine2dList() : base() { }
}
