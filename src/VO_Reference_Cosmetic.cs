/// <summary>
/// Cosmetic reference variant adding a boolean isStar field.
/// </summary>
public class VO_Reference_Cosmetic : VO_Reference
{
    public bool isStar;
}
