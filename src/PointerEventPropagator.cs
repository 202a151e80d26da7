using System.Collections.Generic;
using UnityEngine;


using UnityEngine.EventSystems;

using UnityEngine.UI;
/// <summary>
/// This component will propagate pointer events from the object it is attached to the objects it references.
/// This is useful when you have a UI interaction such as a hierarchical menu
/// </summary>
public class PointerEventPropagator : MonoBehaviour, IPointerDownHandler, IPointerUpHandler,
    IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// The targets to propagate pointer events to
    /// </summary>
    [SerializeField, Tooltip(_targetsWarning)]
    private List<Selectable> _targets = new List<Selectable>();

    public void OnPointerDown(PointerEventData eventData)
    {
        foreach (var t in _targets)
        {
            PropagateEvent(eventData, t, ExecuteEvents.pointerDownHandler);
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        foreach (var t in _targets)
        {
            PropagateEvent(eventData, t, ExecuteEvents.pointerUpHandler);
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        foreach (var t in _targets)
        {
            PropagateEvent(eventData, t, ExecuteEvents.pointerEnterHandler);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        foreach (var t in _targets)
        {
            PropagateEvent(eventData, t, ExecuteEvents.pointerExitHandler);
        }
    }

    private void PropagateEvent<T>(PointerEventData eventData, Selectable target, ExecuteEvents.EventFunction<T> functor)
        where T : IEventSystemHandler
    {
        // Each target gets a fresh event that copies only the button from the incoming one.
        // pointerPress is set to the target so it treats itself as the pressed object. Position
        // and other fields stay at their defaults.
        var data = new PointerEventData(EventSystem.current) { button = eventData.button, pointerPress = target.gameObject };

        // Execute calls only the target's own handlers and does not bubble up to its parents.
        ExecuteEvents.Execute(target.gameObject, data, functor);
    }



    #region InspectorOnly

    private const string _targetsWarning =
        "If the targets are in the direct parent hierarchy of the current GameObject, and handle PointerUp and PointerDown events (ie Buttons), this will yield an error!";

    #endregion
}
