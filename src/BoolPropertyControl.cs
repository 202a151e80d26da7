/*
 * Binds one bool property of an object to a button, toggle or checkbox, reading and writing the
 * value through reflection each time CurrentValue is used.
 */
using UnityEngine;
using System.Reflection;

public class BoolPropertyControl : PropertyControl
{
	public int alignment = 0;
	public int width = -1;

	public enum ControlType { Button, ToggleButton, CheckBox }
	public ControlType controlType = ControlType.CheckBox;
	float _currentValue;

	public BoolPropertyControl(object o, PropertyInfo p, string label, int alignment, int width, ControlType type) : base(o, p, label)
	{
		controlType = type;
		this.alignment = alignment;
		this.width = width;
		if (_propInfo.GetValue(_obj, null).GetType() != typeof(bool))
		{
			Debug.LogError("UI Binding error, " + this.ToString() + " is not a bool");
		}
	}
	public bool CurrentValue
	{
		get
		{
			return (bool)_propInfo.GetValue(_obj, null);
		}
		set
		{
			// Writes only when the value differs, so assigning the current value does not run the
			// property's setter.
			if ((bool)_propInfo.GetValue(_obj, null) != value)
			{
				_propInfo.SetValue(_obj, value, null);
			}
		}
	}
}
