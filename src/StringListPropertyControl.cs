/*
 * Binds an int or enum property to a set of string items shown as a combo or radio list, reading
 * and writing the value as an int through reflection.
 */
using UnityEngine;
using System.Reflection;

public class StringListPropertyControl : PropertyControl
{
	public string[] items;
	public enum ControlType { ComboList, RadioListHorizontal, RadioListVertical }
	public ControlType controlType;
	public StringListPropertyControl(object o, PropertyInfo p, string label, string[] items, ControlType type) : base(o, p, label)
	{
		this.items = items;
		controlType = type;
		if (_propInfo.GetValue(_obj, null).GetType() != typeof(int) && !_propInfo.GetValue(_obj, null).GetType().IsEnum)
		{
			Debug.LogError("UI Binding error, " + this.ToString() + " is not an int or an enum");
		}

	}
	public int CurrentValue
	{
		get
		{
			return (int)_propInfo.GetValue(_obj, null);
		}
		set
		{
			// Compares the integer value and writes only on a change.
			if ((int)_propInfo.GetValue(_obj, null) != value)
			{
				_propInfo.SetValue(_obj, value, null);
			}
		}
	}
}
