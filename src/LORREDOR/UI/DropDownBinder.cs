/*
 * Binds a Dropdown to two PropertyController fields of the context target. The field named
 * choiceList supplies the option labels, and the field named fieldName holds the selected label as
 * a string. Options are filled before the selection is bound, so the first selection search sees
 * the current list. Picking an option writes its text to the field, and a change to the field
 * selects the matching option.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace LORREDOR.UI
{
    public class DropDownBinder : BinderBase
    {
        public string choiceList;
        private Dropdown _control;
        private PropertyController _field;
        private PropertyController _choice;

        // Use this for initialization
        private void Start ()
        {
            _control = GetComponent<Dropdown> ();
            isBound = Bind();
        }

        private bool Bind()
        {
			// A parent BindingContext with a non-null target must exist by the time Start runs.
			_ctx = GetComponentInParent<BindingContext>();
            
            FieldInfo[] fields = _ctx.target.GetType().GetFields();
            FieldInfo found = null;
            foreach (FieldInfo f in fields)
            {
                object v = f.GetValue(_ctx.target);
                Type t = v == null ? null : v.GetType();
                // Only a value whose runtime type is exactly the non-generic PropertyController is
                // accepted.
                if (f.Name == choiceList && t == typeof(PropertyController))
                {
                    found = f;
                    break;
                }
                 
            }
            if (found != null)
            {
                _choice = found.GetValue(_ctx.target) as PropertyController;
                _choice.OnValueChanged += (x) =>
                {
                    // Values other than string arrays are ignored, and the current options stay in
                    // place.
                    if (x is string[])
                    {
                        _control.ClearOptions();
                        _control.AddOptions(new List<string>(x as string[]));
                    }

                };
                if (_choice.Value is string[])
                {
                    _control.ClearOptions();
                    _control.AddOptions(new List<string>(_choice.Value as string[]));
                }
                else
                    Debug.Log(_choice.Value);
            }

           FieldInfo found1 = GetPropertyControllerFieldByName(typeof(PropertyController));
		   if (found1 != null) {
		       _field = found1.GetValue(_ctx.target) as PropertyController;
		       _control.onValueChanged.AddListener ((x) => {
		           _field.Value = _control.options [x].text;
		       });
		       _field.OnValueChanged += (x) => {
		           for (int i = 0; i < _control.options.Count; i++) {
		               // The value is set only when it differs, so onValueChanged is not raised
		               // again and the same text is not written back.
		               if (_control.options [i].text == x as string && _control.value != i) {
		                  _control.value = i;
		               }
		           }
		       };
		       // If no option matches, the dropdown keeps its value. With duplicate labels, the
		       // last match wins.
		       for (int i = 0; i < _control.options.Count; i++) {
		           if (_control.options [i].text == _field.Value as string) {
		               _control.value = i;
		           }
		       }
		   }
            return true;
        }

		public override void Unbind ()
		{
		    if (_choice != null)
		        _choice.ClearEventListeners();
			_control.onValueChanged.RemoveAllListeners ();
			if(_field != null) _field.ClearEventListeners ();
		}
	}
}
