/*
 * In Start, collects every UIMode on the same GameObject keyed by concrete type and disables them
 * all, so no mode runs until SetCurrentMode picks one. Lookup and IsCurrentMode match the exact
 * type T, not base types.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class UIModeManager : MonoBehaviour
{
    public UIMode CurrentUiMode
    {
        get { return m_currentUiMode; }
    }

    private Dictionary<Type, UIMode> m_uiModes;
    protected UIMode m_currentUiMode;

    protected virtual void Start()
    {
        m_uiModes = new Dictionary<Type, UIMode>();

        var lUiModes = GetComponents<UIMode>();
        if (lUiModes != null && lUiModes.Length > 0)
        {
            for (int i = 0; i < lUiModes.Length; ++i)
            {
                var lUiMode = lUiModes[i];
                // Dictionary.Add throws on a duplicate key, so two components of one mode type
                // abort registration.
                m_uiModes.Add(lUiMode.GetType(), lUiMode);
                lUiMode.Disable();
            }
        }
        else
        {
            Logger.LogError("Unable to find any camera mode for this camera controller!\n");
        }
    }

    /// <summary>
    /// Needs Start to have run, since m_uiModes is null before it; an unknown T is logged and the
    /// current mode stays.
    /// </summary>
    public virtual void SetCurrentMode<T>()
    {
        UIMode lMode = null;
        if (m_uiModes.TryGetValue(typeof(T), out lMode))
        {
            if (m_currentUiMode != null)
            {
                m_currentUiMode.Disable();
            }

            m_currentUiMode = lMode;
            m_currentUiMode.Enable();
        }
        else
        {
            Logger.LogError("UI mode : " + typeof(T).Name + " does not exist!\n");
        }
    }

    public bool IsCurrentMode<T>()
    {
        return (m_currentUiMode != null && m_currentUiMode.GetType() == typeof(T));
    }
}
