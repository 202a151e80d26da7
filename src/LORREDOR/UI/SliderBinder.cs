/*
 * Binds a Slider to a float value. It first tries a FloatRangePropertyControl from an
 * ObjectInspector target and, when none is found, falls back to a public PropertyController<float>
 * field named fieldName. In both cases the slider starts at the current value, and each side
 * pushes its changes to the other.
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace LORREDOR.UI
{
    public class SliderBinder : BinderBase
    {
        private Slider _slider;
        private PropertyController<float> _field;

        // Use this for initialization
        private void Start ()
        {
            _slider = GetComponent<Slider> ();
            isBound = Bind();
        }

        private bool Bind()
        {
            FloatRangePropertyControl pc = GetPropertyControl () as FloatRangePropertyControl;
            if (pc != null)
            {
                _slider.value = pc.CurrentValue;
                pc.OnValueChanged += (x,y) =>
                {
                    // These inequality checks keep the two listeners from feeding each other,
                    // because a value that is already equal is not written again.
                    if (_slider.value != pc.CurrentValue)
                        _slider.value = pc.CurrentValue;
                };
                _slider.onValueChanged.AddListener( (x) =>
                {
                    if (_slider.value != pc.CurrentValue)
                        pc.CurrentValue = _slider.value;
                });
                return true;
            }

            FieldInfo found1 = GetPropertyControllerFieldByName(typeof(PropertyController<float>));
            if (found1 != null){
                _field = found1.GetValue(_ctx.target) as PropertyController<float>;
                _slider.value = _field.Value;
                _slider.onValueChanged.AddListener( (x) =>
                { _field.Value = x; });
                _field.OnValueChanged += (x) => { _slider.value = x; };
            }
            return true;
        }

		public override void Unbind ()
		{
            // This disposes the property control when the first path applied and clears the
            // field's listeners when the fallback was used.
            FloatRangePropertyControl pc = GetPropertyControl() as FloatRangePropertyControl;
            if (pc != null)
                pc.Dispose();
            _slider.onValueChanged.RemoveAllListeners ();
			if(_field != null) _field.ClearEventListeners ();
		}
	}
}
