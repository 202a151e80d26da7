using System.Collections.Generic;
using LORREDOR.UI.Interface;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

/// <summary>
/// Notification panel of the interface: creates a notification window of the requested skin in its list of notifications.
/// A skin without a prefab gets a plain window (message text; cancel button for loading, download toggle for download).
/// </summary>
public class NotificationPanelController : MonoBehaviour, INotificationController
{
    public NotificationManager basicPrefab;
    public NotificationManagerLoading loadingPrefab;
    public NotificationManagerDownload downloadPrefab;

    private DiContainer _container;

    private readonly Dictionary<NotificationSkin, GameObject> _defaultPrefabs = new Dictionary<NotificationSkin, GameObject>();

    [Inject]
    [UsedImplicitly]
    private void Init(DiContainer container)
    {
        _container = container;
    }

    /// <summary>
    /// index -1 leaves the new window as the last child. 0 or more moves it to that position among
    /// the panel's children.
    /// </summary>
    public NotificationManager DisplayNotification(NotificationData data, NotificationSkin skin = NotificationSkin.Basic, bool localize = true, int index = -1)
    {
        GameObject prefab = GetPrefab(skin);

        // With a container, the instance's [Inject] methods run. Without one, it is a plain copy
        // whose injected fields stay unset.
        GameObject notificationObject = _container != null
            ? _container.InstantiatePrefab(prefab, new GameObjectCreationParameters { ParentTransform = transform })
            : Instantiate(prefab, transform);
        // Generated templates are inactive, so copies start inactive. Their Awake runs here, not
        // on the template.
        notificationObject.SetActive(true);

        if (index >= 0)
        {
            notificationObject.transform.SetSiblingIndex(index);
        }

        // Also finds the Loading and Download subclasses, since they derive from
        // NotificationManager.
        var notification = notificationObject.GetComponent<NotificationManager>();
        notification.SetNotification(data, localize);

        return notification;
    }

    private GameObject GetPrefab(NotificationSkin skin)
    {
        switch (skin)
        {
            // An assigned prefab wins. If the field is null, the skin falls through to a generated
            // default.
            case NotificationSkin.Loading when loadingPrefab != null:
                return loadingPrefab.gameObject;
            case NotificationSkin.Download when downloadPrefab != null:
                return downloadPrefab.gameObject;
            case NotificationSkin.Basic when basicPrefab != null:
                return basicPrefab.gameObject;
        }

        // Each default is built once per skin and cached for every later call.
        if (!_defaultPrefabs.TryGetValue(skin, out var defaultPrefab))
        {
            defaultPrefab = CreateDefaultPrefab(skin);
            _defaultPrefabs.Add(skin, defaultPrefab);
        }

        return defaultPrefab;
    }

    private GameObject CreateDefaultPrefab(NotificationSkin skin)
    {
        var prefab = new GameObject("Notification" + skin);
        // Deactivated before components are added, so the template's own Awake never runs. For
        // Loading, that Awake would create a loading wheel and hook the cancel button on the
        // template.
        prefab.SetActive(false);
        prefab.transform.SetParent(transform, false);

        var message = new GameObject("Message");
        message.transform.SetParent(prefab.transform, false);
        var messageText = message.AddComponent<Text>();

        switch (skin)
        {
            case NotificationSkin.Loading:
                var cancel = new GameObject("Cancel");
                cancel.transform.SetParent(prefab.transform, false);
                // Required: NotificationManagerLoading.Awake looks up a Button in its children and
                // adds a listener to it.
                cancel.AddComponent<Button>();
                var loading = prefab.AddComponent<NotificationManagerLoading>();
                // SetNotification toggles cancelGO, so it must be set.
                loading.cancelGO = cancel;
                loading.messageText = messageText;
                break;
            case NotificationSkin.Download:
                var download = new GameObject("Download");
                download.transform.SetParent(prefab.transform, false);
                download.AddComponent<Toggle>();
                prefab.AddComponent<NotificationManagerDownload>().messageText = messageText;
                break;
            default:
                prefab.AddComponent<NotificationManager>().messageText = messageText;
                break;
        }

        return prefab;
    }
}
