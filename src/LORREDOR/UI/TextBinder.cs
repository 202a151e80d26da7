/*
 * Binds a Text or InputField on the same object to a value from the binder context and keeps the
 * display in sync. Start finds the components, and Bind tries sources in a fixed order: a text
 * field property control, a float property control, then reflected fields of type
 * PropertyController, PropertyController<float> and PropertyController<Color>. The first match
 * wins, and the result sets isBound. Input fields write back at the end of an edit, while Text
 * only displays. Unbind disposes the property controls and clears listeners on any reflected
 * controller.
 */
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace LORREDOR.UI
{
    /// <summary>
    /// Update the text value accordingly to the specified propertycontroller
    /// </summary>
    public class TextBinder : BinderBase
    {
        private Text _text;
        private InputField _input;

        private PropertyController<float> _field;
        private PropertyController<Color> _color;
        private PropertyController _p;

        private void Start()
        {
            _text = GetComponent<Text>();
            _input = GetComponent<InputField>();
            // isBound is false when no source matches.
            isBound = Bind();
        }

        private bool Bind()
        {
            TextFieldPropertyControl pc = GetPropertyControl() as TextFieldPropertyControl;

            if (pc != null)
            {
                // An InputField takes precedence over a Text on the same object and gets two-way
                // binding.
                if (_input != null)
                {
                    // Writing back on end of edit, not on every keystroke, commits the value only
                    // when editing finishes.
                    _input.onEndEdit.AddListener((string x) => pc.CurrentValue = x);
                    _input.text = pc.CurrentValue;
                    pc.OnValueChanged += (object x, EventArgs y) =>
                    {
                        // Comparing first avoids reassigning text that already matches, for
                        // example right after the user's own edit was written back.
                        if (_input.text != pc.CurrentValue)
                        {
                            _input.text = pc.CurrentValue;
                        }
                    };

                    return true;
                }

                if (_text != null)
                {
                    _text.text = pc.CurrentValue;
                    pc.OnValueChanged += (object x, EventArgs y) =>
                    {
                        if (_text.text != pc.CurrentValue)
                        {
                            _text.text = pc.CurrentValue;
                        }
                    };

                    return true;
                }
            }

            FloatPropertyControl fc = GetPropertyControl() as FloatPropertyControl;

            if (fc != null)
            {
                if (_input != null)
                {
                    _input.onEndEdit.AddListener((string x) =>
                    {
                        float result = 0f;
                        // Text that does not parse, such as "abc", leaves the value unchanged, and
                        // the field keeps showing the typed text until the value changes.
                        if (Single.TryParse(x, out result))
                        {
                            fc.CurrentValue = result;
                        }
                    });
                    // ToString uses the current culture, the same one Single.TryParse reads back
                    // with.
                    _input.text = fc.CurrentValue.ToString();
                    fc.OnValueChanged += (object x, EventArgs y) =>
                    {
                        if (_input != null && _input.text != fc.CurrentValue.ToString())
                        {
                            _input.text = fc.CurrentValue.ToString();
                        }
                    };

                    return true;
                }
                if (_text != null)
                {
                    _text.text = fc.CurrentValue.ToString();
                    fc.OnValueChanged += (object x, EventArgs y) =>
                    {
                        if (_text.text != fc.CurrentValue.ToString())
                        {
                            _text.text = fc.CurrentValue.ToString();
                        }
                    };

                    return true;
                }
            }


            // The reflected sources are read from _ctx.target and only drive _text.
            FieldInfo fieldInfo = GetPropertyControllerFieldByName(typeof(PropertyController), false);

            if (fieldInfo != null)
            {
                _p = fieldInfo.GetValue(_ctx.target) as PropertyController;
                // The untyped controller passes the new value as an object, which is shown through
                // ToString.
                _p.OnValueChanged += (object x) => _text.text = x.ToString();

                _text.text = _p.Value.ToString();

                return true;
            }

            fieldInfo = GetPropertyControllerFieldByName(typeof(PropertyController<float>), false);

            if (fieldInfo != null)
            {
                _field = fieldInfo.GetValue(_ctx.target) as PropertyController<float>;

                // FloatDisplay is a named method, so the event and the initial value use the same
                // formatting.
                _field.OnValueChanged += FloatDisplay;
                FloatDisplay(_field.Value);


                return true;
            }

            fieldInfo = GetPropertyControllerFieldByName(typeof(PropertyController<Color>), false);

            if (fieldInfo != null)
            {
                _color = fieldInfo.GetValue(_ctx.target) as PropertyController<Color>;
                // Shows the controller's current Value rather than the event argument.
                _color.OnValueChanged += (Color x) => _text.text = _color.Value.ToString();

                _text.text = _color.Value.ToString();

                return true;
            }

            return false;
        }

        public override void Unbind()
        {
            // Each control found again through GetPropertyControl is disposed, not just
            // unsubscribed.
            TextFieldPropertyControl pcstring = GetPropertyControl() as TextFieldPropertyControl;
            if (pcstring != null)
            {
                pcstring.Dispose();
            }

            FloatPropertyControl pcfloat = GetPropertyControl() as FloatPropertyControl;
            if (pcfloat != null)
            {
                pcfloat.Dispose();
            }

            // Reflected controllers are set only if Bind reached them, so each one is
            // null-checked.
            if (this._p != null)
            {
                this._p.ClearEventListeners();
            }

            if (_field != null)
            {
                _field.ClearEventListeners();
            }
            if (_color != null)
            {
                _color.ClearEventListeners();
            }
        }

        private void FloatDisplay(float x)
        {
            _text.text = x.ToString();
        }

        private void ColorDisplay(Color x)
        {
            _text.text = x.ToString();
        }
    }
}
