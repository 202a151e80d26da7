/*
 * Makes a Toggle act as a tab. Switching it on writes tabChoice to the string-valued
 * PropertyController field named fieldName, and the toggle shows as on exactly when that field
 * equals tabChoice. Switching it off writes nothing, so the binder of another tab has to select a
 * different value.
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace LORREDOR.UI
{
	public class TabBinder : BinderBase
	{
		public string tabChoice;
		private Toggle _control;
		private PropertyController _field;

		// Use this for initialization
		void Start ()
		{
			_control = GetComponent<Toggle> ();
		    isBound = Bind();
		}

        private bool Bind()
        {
            FieldInfo found1 = GetPropertyControllerFieldByName(typeof(PropertyController));
            if (found1 != null)
            {
                _field = found1.GetValue(_ctx.target) as PropertyController;

                _control.onValueChanged.AddListener( (x) =>
                {
                    if (x)
                        _field.Value = tabChoice;
                });
                _field.OnValueChanged += (x) => { _control.isOn = (tabChoice == x as string); };
                _control.isOn = (_field.Value as string == tabChoice);
            }
	        return true;
		}

	    public override void Unbind()
	    {
			_control.onValueChanged.RemoveAllListeners ();
			if(_field != null) 
				_field.ClearEventListeners ();
	    }
	}
}
