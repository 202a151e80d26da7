/*
 * A tab that is present only in the interface modes listed in modes. Awake subscribes to the
 * shared interfaceMode and applies the current value at once. In an unlisted mode the tab and its
 * toolbar are hidden, and in every case the selected tab among its siblings is chosen again.
 */
using System;
using System.Collections.Generic;
using LORREDOR.UI.Interface;
using UnityEngine;
using UnityEngine.UI;

namespace LORREDOR.UI {
  public class ConditionalTabs : Tabs {
    public List<InterfaceMode> modes;

    protected override void Awake() {
      base.Awake();
      UIMainController.Instance.interfaceMode.OnValueChanged += OnInterfaceModeChanged;
      OnInterfaceModeChanged(UIMainController.Instance.interfaceMode.Value);
    }

    private void OnInterfaceModeChanged(LORREDOR.UI.Interface.InterfaceMode mode) {
      bool b = modes.Contains(mode);
      gameObject.SetActive(b);
      if (!b) toolbar.SetActive(false);
      SelectActiveTab();
    }

  }
}
