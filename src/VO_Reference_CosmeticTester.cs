/// <summary>
/// Tester reference variant adding its own boolean isStar field.
/// </summary>
public class VO_Reference_CosmeticTester : VO_Reference
{
    public bool isStar;
}
