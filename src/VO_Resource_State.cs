/// <summary>
/// Resource state names; VO_Resource starts at the ready value.
/// </summary>
public class VO_Resource_State
{
    public static string ready = "ready";

    public static string generating = "generating";
}
