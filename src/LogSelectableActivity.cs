/*
 * Unity component that logs its configured key when its Selectable is left-clicked. Zenject calls
 * Init, which stores the logger and then caches the Selectable through InitSelectable.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

[RequireComponent(typeof(Selectable))]
public class LogSelectableActivity : MonoBehaviour, IPointerClickHandler
{
    [SerializeField] [UsedImplicitly] private string _key;

    protected IActivityLogger _activityLogger;
    protected Selectable _selectable;

    [Inject]
    [UsedImplicitly]
    private void Init(IActivityLogger activityLogger)
    {
        _activityLogger = activityLogger;
        InitSelectable();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
	    // Clicks on a non-interactable control, or with any button other than the left, log
	    // nothing.
	    if (_selectable.interactable && eventData.button == PointerEventData.InputButton.Left)
		    LogActivity(_key);
    }

    protected virtual void InitSelectable()
    {
        _selectable = GetComponent<Selectable>();
    }

    /// <summary>
    /// Subclasses override this to change the key that is sent.
    /// </summary>
    protected virtual void LogActivity(string key)
    {
        _activityLogger.Log(key);
    }
}
