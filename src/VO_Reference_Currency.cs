/// <summary>
/// Three-letter currency codes kept as public static string fields, each holding its own name as
/// text. These are static fields rather than constants, so they can be reassigned at run time. Any
/// comparison then sees the current value.
/// </summary>
public class VO_Reference_Currency
{
    public static string NOK = "NOK";

    public static string DKK = "DKK";

    public static string SEK = "SEK";

    public static string CHF = "CHF";

    public static string CAD = "CAD";

    public static string RUR = "RUR";

    public static string HKD = "HKD";

    public static string KZT = "KZT";

    public static string MXN = "MXN";

    public static string KRW = "KRW";

    public static string SGD = "SGD";

    public static string MYR = "MYR";

    public static string MAD = "MAD";

    public static string CZK = "CZK";

    public static string MOP = "MOP";

    public static string TWD = "TWD";

    public static string THB = "THB";

	public static string AED = "AED";
}
