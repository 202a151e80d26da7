/*
 * Wraps the objects shown in an inspector together with optional modify, confirm and cancel
 * callbacks and a flag telling whether editing is in progress. Modify raises the flag and calls
 * the modify callback with true; Confirm and Cancel call their own callback, if any, and lower the
 * flag. Without a modify callback the object cannot be edited: Modify does nothing and
 * startModified is ignored. Single-object constructors wrap the object in a one-element array.
 */
using UnityEngine;
using System;
using GuidelineTypes;


public class InspectableObject
{
    Action<bool> _modifyCallback;
    Action _confirmCallback;
    Action _cancelCallback;
    object[] _inspectedObjects;
    /// <summary>
    /// True between a Modify and the next Confirm or Cancel, or from construction when
    /// startModified was set and a modify callback exists.
    /// </summary>
    bool _isModifiedPressed;

    bool _switchToInspectorTab;

    public object[] InspectedObjects { get { return _inspectedObjects; } set { _inspectedObjects = value; } }
    public bool CanBeModified => _modifyCallback != null;
    public bool IsBeingModified => _isModifiedPressed;

    public bool SwitchToInspectorTab => _switchToInspectorTab;

    public InspectableObject(object[] inspectedObjects, bool switchToInspectorTab, Action<bool> modifyCallback, Action confirmCallback, Action cancelCallback, bool startModified)
    {
        _inspectedObjects = inspectedObjects;
        _switchToInspectorTab = switchToInspectorTab;
        _modifyCallback = modifyCallback;
        _confirmCallback = confirmCallback;
        _cancelCallback = cancelCallback;
        // startModified counts only when editing is possible, so IsBeingModified never reports
        // true without a modify callback.
        _isModifiedPressed = startModified && _modifyCallback != null;
    }



    /// <summary>
    /// Leaves the confirm and cancel callbacks null, so Confirm and Cancel only clear the flag.
    /// </summary>
    public InspectableObject(object[] inspectedObjects, bool switchToInspectorTab, Action<bool> modifyCallback, bool startModified)
    {
        _inspectedObjects = inspectedObjects;
        _switchToInspectorTab = switchToInspectorTab;
        _modifyCallback = modifyCallback;
        _isModifiedPressed = startModified && _modifyCallback != null;
    }



    public InspectableObject(object inspectedObject, bool switchToInspectorTab, Action<bool> modifyCallback, Action confirmCallback, Action cancelCallback, bool startModified)
    {
        _inspectedObjects = new object[] { inspectedObject };
        _switchToInspectorTab = switchToInspectorTab;
        _modifyCallback = modifyCallback;
        _confirmCallback = confirmCallback;
        _cancelCallback = cancelCallback;
        _isModifiedPressed = startModified && _modifyCallback != null;
    }



    public InspectableObject(object inspectedObject, bool switchToInspectorTab, Action<bool> modifyCallback, bool startModified)
    {
        _inspectedObjects = new object[] { inspectedObject };
        _switchToInspectorTab = switchToInspectorTab;
        _modifyCallback = modifyCallback;
        _isModifiedPressed = startModified && _modifyCallback != null;
    }
    /// <summary>
    /// Read-only form: with no callbacks, CanBeModified is false and the flag stays false.
    /// </summary>
    public InspectableObject(object[] inspectedObjects)
    {
        _inspectedObjects = inspectedObjects;
        _switchToInspectorTab = false;
        _modifyCallback = null;
    }



    public InspectableObject(object inspectedObject)
    {
        _inspectedObjects = new object[] { inspectedObject };
        _switchToInspectorTab = false;
        _modifyCallback = null;
    }

    public void Modify()
    {
        if (_modifyCallback != null)
        {
            _isModifiedPressed = true;
            _modifyCallback(true);
        }
    }

    public void Confirm()
    {
        if (_confirmCallback != null)
        {
            _confirmCallback();
        }
        // Cleared even when no confirm callback was given.
        _isModifiedPressed = false;
    }



    public void Cancel()
    {
        if (_cancelCallback != null)
        {
            _cancelCallback();
        }
        _isModifiedPressed = false;
    }

}
