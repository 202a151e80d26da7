/// <summary>
/// Text keys for the EU, US, UK and JP size countries.
/// </summary>
public class VO_Reference_Sizes_Country
{
    public static string EU = "Sizes_Country_EU";

    public static string US = "Sizes_Country_US";

    public static string UK = "Sizes_Country_UK";

    public static string JP = "Sizes_Country_JP";
}
