/*
 * Binds a Toggle on the same object two ways to a boolean source. The first choice is a
 * BoolPropertyControl from the binder context; otherwise a PropertyController<bool> field is found
 * by reflection on the context target. Unbind disposes the control, removes every toggle listener
 * and clears the field's listeners.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Reflection;

namespace LORREDOR.UI
{
    /// <summary>
    /// Update a toggle accordingly to a PropertyControler
    /// </summary>
    public class ToggleBinder : BinderBase
    {
        private Toggle _control;
        private PropertyController<bool> _field;

        private void Start()
        {
            _control = GetComponent<Toggle>();
            isBound = Bind();
        }

        private bool Bind()
        {
            BoolPropertyControl pc = GetPropertyControl() as BoolPropertyControl;

            if (pc != null)
            {
                _control.isOn = pc.CurrentValue;
                pc.OnValueChanged += (object x, EventArgs y) =>
                {
                    // Both directions compare before assigning, so a change echoed back from the
                    // other side stops instead of looping.
                    if (_control.isOn != pc.CurrentValue)
                    {
                        _control.isOn = pc.CurrentValue;
                    }
                };
                _control.onValueChanged.AddListener((bool x) =>
                {
                    if (_control.isOn != pc.CurrentValue)
                    {
                        pc.CurrentValue = _control.isOn;
                    }
                });

                return true;
            }

            FieldInfo fieldInfo = GetPropertyControllerFieldByName(typeof(PropertyController<bool>), false);

            if (fieldInfo != null)
            {
                _field = fieldInfo.GetValue(_ctx.target) as PropertyController<bool>;
                _control.onValueChanged.AddListener((bool x) => _field.Value = x);
                // This pair of listeners stops echoing because Toggle.isOn raises onValueChanged
                // only when the value changes.
                _field.OnValueChanged += (bool x) => _control.isOn = x;
                _control.isOn = _field.Value;
            }

            // Returns true in every case, including when neither source is found.
            return true;
        }

        public override void Unbind()
        {
            BoolPropertyControl pc = GetPropertyControl() as BoolPropertyControl;

            if (pc != null)
            {
                pc.Dispose();
            }

            if (_control != null)
            {
                _control.onValueChanged.RemoveAllListeners();
            }

            if (_field != null)
            {
                _field.ClearEventListeners();
            }
        }
    }
}
