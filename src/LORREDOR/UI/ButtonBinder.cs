/*
 * Makes a Button set the BoolPropertyControl named by fieldName to true on each click. Unbind
 * removes every click listener on the button, including ones it did not add.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LORREDOR.UI
{
	public class ButtonBinder : BinderBase
	{
		private Button _control;
		private PropertyController<bool> _field;

		// Use this for initialization
		void Start ()
		{
			_control = GetComponent<Button> ();
		    isBound = Bind();
        }

        private bool Bind()
        {
			BoolPropertyControl pc = GetPropertyControl () as BoolPropertyControl;
		    if (pc != null)
		    {
                _control.onClick.AddListener(() => pc.CurrentValue = true);
                return true;
		    }
            return false;
		}

		public override void Unbind ()
		{
			if (_control != null)
				_control.onClick.RemoveAllListeners ();
        }
	}
}
