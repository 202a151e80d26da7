/*
 * Puts the app into a sleep mode when it loses focus by disabling the cameras and canvases that
 * were enabled at that moment, and re-enables them when focus returns. Setting
 * EnableSleepWhenFocusLost subscribes once to Application.focusChanged, whose handler drives the
 * private IsInSleepMode setter. While asleep, Refresh briefly turns rendering back on and
 * LateUpdate turns it off again after a short countdown. Awake publishes the instance returned by
 * GetInstance and records when the application starts quitting, after which nothing is toggled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ApplicationFocusController : MonoBehaviour, IApplicationFocusController
{
    /// <summary>
    /// A value of -1 means no refresh is pending, and any value of zero or more is the remaining
    /// countdown.
    /// </summary>
    private int _refreshFrameCount = -1;
    private bool _ready;
    private bool _applicationIsQuitting;
    
    /// <summary>
    /// Holds the most recently awakened instance, so it stays null until Awake has run.
    /// </summary>
    private static IApplicationFocusController _instance;

    public static IApplicationFocusController GetInstance()
    {
        return _instance;
    }

    // --------------------------------------------------------------------------------
    // Properties
    // --------------------------------------------------------------------------------
    private bool _enableSleepWhenFocusLost;
    
    public bool EnableSleepWhenFocusLost
    {
        get
        {
            return _enableSleepWhenFocusLost;
        }
        set
        {
            // The handler is added only on the first set after construction or Dispose, so
            // repeated sets don't add duplicate handlers.
            if (!_ready)
            {
                Application.focusChanged += OnFocusChanged;
                _ready = true;
            }
            _enableSleepWhenFocusLost = value;
            if (!_enableSleepWhenFocusLost)
            {
                IsInSleepMode = false;
            }
            
            // Sleep starts at once if the app is already unfocused, because focusChanged fires
            // only on a change.
            if (_enableSleepWhenFocusLost && !Application.isFocused)
            {
                IsInSleepMode = true;
            }

        }
    }
    public void Dispose()
    {
        IsInSleepMode = false;
        Application.focusChanged -= OnFocusChanged;
        _ready = false;
    }
    public void Refresh()
    {
        if (IsInSleepMode)
        {
            // Rendering is re-enabled only when no refresh window is open, and a call inside the
            // window just restarts the countdown.
            if (_refreshFrameCount<=0)
                ActivateRendering(true);

            _refreshFrameCount = 2;
            
        }
    }

    private void Awake()
    {
        _instance = this;
        Application.quitting += ApplicationIsQuitting;
        
    }

    private void ApplicationIsQuitting()
    {
        _applicationIsQuitting = true;
    }


    private void LateUpdate()
    {
        // For example, after Refresh sets the count to 2, the third LateUpdate takes it to -1 and
        // disables rendering.
        if (IsInSleepMode)
        if (_refreshFrameCount>=0)
        {
            _refreshFrameCount--;
            if (_refreshFrameCount<0)
                ActivateRendering(false);
        }
    }


    private bool _isInSleepMode = false;

    public bool IsInSleepMode
    {
        get
        {
            return _isInSleepMode;
        }
        private set
        {
            if (_isInSleepMode != value)
            {

                // The stored value can differ from the requested one, because sleep is refused
                // when the option is off or in the editor, and then nothing below runs.
                _isInSleepMode = value && _enableSleepWhenFocusLost && !Application.isEditor;
                if (_isInSleepMode == value)
                {
                    if (_isInSleepMode)
                    {
                        // Only cameras and canvases enabled right now are recorded, so objects
                        // that were already disabled stay disabled on wake.
                        _cameras.Clear();
                        _canvas.Clear();
                        FindActiveCamerasAndCanvases();
                    }
                    else
                    {
                        // Waking cancels any pending refresh countdown.
                        _refreshFrameCount = -1;
                    }
                    ActivateRendering(!_isInSleepMode);
                }
            }
        }
    }

    private void FindActiveCamerasAndCanvases()
    {
        var cameras = FindObjectsOfType<Camera>();
        var canvases = FindObjectsOfType<Canvas>();
        foreach (var cam in cameras)
        {
            if (cam.enabled)
            {
                if (!_cameras.Contains(cam))
                    _cameras.Add(cam);
            }
        }
        foreach (var canv in canvases)
        {
            if (canv.enabled)
            {
                if (!_canvas.Contains(canv))
                    _canvas.Add(canv);
            }
        }
    }

    private List<Camera> _cameras = new List<Camera>();
    private List<Canvas> _canvas  = new List<Canvas>();

    private void OnFocusChanged(bool x)
    {
        IsInSleepMode = !x;
    }

    private void ActivateRendering(bool state)
    {
        if (!_applicationIsQuitting)
        {
            var cameras = _cameras.ToArray();
            var canvases = _canvas.ToArray();

            // Each object is toggled in its own try block, so one failing entry does not stop the
            // rest.
            foreach (var cam in cameras)
                try
                {
                    cam.enabled = state;
                }
                catch (Exception e)
                {
                    Logger.LogError("Camera is null : can't " + (state?"enable it":"disable it.\n"+e), null);
                }
            foreach (var canv in canvases)
                try
                {
                    canv.enabled = state;
                }
                catch (Exception e)
                {
                    Logger.LogError("Canvas is null : can't " + (state?"enable it":"disable it.\n"+e), null);
                }
        }
    }

}
