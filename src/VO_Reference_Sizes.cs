/// <summary>
/// Pairs a country key with a size value, both kept as text.
/// </summary>
public class VO_Reference_Sizes
{
    public string country;
    public string size;
}
