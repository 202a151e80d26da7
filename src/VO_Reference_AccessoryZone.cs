/// <summary>
/// Zone names compared against Zone, as in the base shelf-talker check.
/// </summary>
public class VO_Reference_AccessoryZone
{
    public static string product = "productZone";

    public static string tester = "testerZone";

    public static string shelftalker = "shelftalkerZone";
}
