using LORREDOR.UI.Interface;
using UnityEngine;

/// <summary>
/// Gives the notification controller of the interface: the notification panel of the scene, or a new one.
/// </summary>
public static class NotificationFactory
{
    private static NotificationPanelController _notificationPanel;

    public static INotificationController NotificationController
    {
        get
        {
            if (_notificationPanel == null)
            {
                // The scene is searched only while no panel is cached. Unity's null check also
                // makes a destroyed panel trigger a new search.
                _notificationPanel = Object.FindObjectOfType<NotificationPanelController>();
            }

            if (_notificationPanel == null)
            {
                // With no panel in the scene, one is created on a new GameObject, so this getter
                // never returns null.
                _notificationPanel = new GameObject("NotificationPanel").AddComponent<NotificationPanelController>();
            }

            return _notificationPanel;
        }
    }
}
