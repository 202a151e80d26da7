
/// <summary>
/// Watch reference adding a boolean isStar flag and body, face and strap text.
/// </summary>
public class VO_Reference_Watch : VO_Reference
{
    public bool isStar;
    public string body;
    public string face;
    public string strap;
}
