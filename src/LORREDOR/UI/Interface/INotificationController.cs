namespace LORREDOR.UI.Interface
{
    /// <summary>
    /// Describes a controller manager
    /// </summary>
    public interface INotificationController 
    {
        /// <summary>
        /// By default the index is -1, the skin is Basic, and localization is on.
        /// </summary>
        NotificationManager DisplayNotification(NotificationData data, NotificationSkin skin = NotificationSkin.Basic, bool localize = true, int index = -1);
    }
}
