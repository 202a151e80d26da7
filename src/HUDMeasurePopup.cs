/*
 * Wraps one inspector popup over a data object. Init stores the data, validate callback, modality
 * and title key. Setting Show to true then opens the popup at the mouse through the UI main
 * controller, and setting it to false disposes it. The popup's own destroy callback clears the
 * flag, so closing it from the UI keeps Show in step.
 */
using System;
using LORREDOR.UI.Interface;
using UnityEngine;

/// <summary>
/// Popup to type a measure (length or angle) of the scene: an inspector popup on the inspected data,
/// opened at the mouse position, whose validation calls back the caller.
/// </summary>
public class HUDMeasurePopup
{
    private const int POPUP_WIDTH = 200;

    private object m_data;
    private Action m_onValidate;
    private bool m_modal;
    private string m_title;
    private bool m_show;

    public void Init(object data, Action onValidate, bool modal, string titleLocKey)
    {
        m_data = data;
        m_onValidate = onValidate;
        m_modal = modal;
        m_title = titleLocKey;
    }

    public bool Show
    {
        get { return m_show; }
        set
        {
            // Setting the current value again does nothing, so repeated sets neither open a second
            // popup nor dispose twice.
            if (value == m_show)
            {
                return;
            }
            IInspectorPopupController controller = UIMainController.Instance.InspectorPopupController;
            if (value)
            {
                // Without a controller or data the request is ignored and Show stays false, so
                // Init has to be called first.
                if (controller == null || m_data == null)
                {
                    return;
                }
                m_show = true;
                string title = UIMainController.Instance.Localize(m_title);
                controller.CreateInspectorPopup(UnityEngine.Input.mousePosition, POPUP_WIDTH, title, m_data, OnPopupDestroyed, OnPopupValidated, m_modal);
            }
            else
            {
                m_show = false;
                if (controller != null)
                {
                    controller.DisposeInspectorPopup();
                }
            }
        }
    }

    private void OnPopupDestroyed()
    {
        m_show = false;
    }

    private void OnPopupValidated()
    {
        if (m_onValidate != null)
        {
            m_onValidate();
        }
    }
}
