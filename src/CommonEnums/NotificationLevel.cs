/*
 * Ranks notification severity; default values rise from Info (0) to Error (2).
 */
namespace CommonEnums
{
    public enum NotificationLevel
    {
        Info,
        Warning,
        Error
    }
}
