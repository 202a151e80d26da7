/*
 * Visual variants for notifications: basic, loading and download.
 */
namespace LORREDOR.UI.Interface
{
    public enum NotificationSkin
    {
        Basic,
        Loading,
        Download
    }
}
