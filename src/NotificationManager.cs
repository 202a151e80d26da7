/*
 * A window component whose dependencies Zenject injects through InitNotificationManager. Awake
 * makes sure a text element is known. SetNotification keeps the data, writes its message and may
 * schedule the window's own destruction. OnDestroy then raises OnDestroyEvent, so owners learn
 * when the window is gone.
 */
using System;
using LORREDOR.UI.Interface;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

/// <summary>
/// A notification window: displays the (localized) message of a notification data, and destroys itself after the timeout of basic notifications.
/// </summary>
public class NotificationManager : MonoBehaviour
{
    public Text messageText;

    public event Action OnDestroyEvent;

    protected INetwork _network;
    protected IMainThreadDispatcher _mainthreadDispatcher;

    protected NotificationData _data;

    public NotificationData Data => _data;

    [Inject]
    [UsedImplicitly]
    private void InitNotificationManager(INetwork network, IMainThreadDispatcher mainThreadDispatcher)
    {
        _network = network;
        _mainthreadDispatcher = mainThreadDispatcher;
    }

    public virtual void Awake()
    {
        if (messageText == null)
        {
            // Passing true also searches inactive children, so a text that starts hidden is still
            // found.
            messageText = GetComponentInChildren<Text>(true);
        }
    }

    public virtual void SetNotification(NotificationData data, bool localize = true)
    {
        _data = data;

        if (messageText != null)
        {
            messageText.text = localize ? UIMainController.Instance.Localize(data.message) : data.message;
        }

        var basicData = data as NotificationDataBasic;
        // A non-basic data, or a timeout of zero or less, leaves the window open until something
        // else destroys it.
        if (basicData != null && basicData.timeout > 0f)
        {
            Destroy(gameObject, basicData.timeout);
        }
    }

    public virtual void OnDestroy()
    {
        OnDestroyEvent?.Invoke();
    }
}
