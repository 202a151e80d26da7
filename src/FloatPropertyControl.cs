/*
 * Binds a float property of an object through reflection, logging an error at construction if the
 * current value's runtime type is not float.
 */
using UnityEngine;
using System.Reflection;

/// <summary>
/// A UI declaration of a Float.
/// </summary>
public class FloatPropertyControl : PropertyControl
{
	public FloatPropertyControl(object o, PropertyInfo p, string label) : base(o, p, label)
	{
		if (_propInfo.GetValue(_obj, null).GetType() != typeof(float))
		{
			Debug.LogError("UI Binding error, " + this.ToString() + " is not a float");
		}
	}
	public float CurrentValue
	{
		get
		{
			return (float)_propInfo.GetValue(_obj, null);
		}
		set
		{
			// Exact comparison: any difference, however small, is written back.
			if ((float)_propInfo.GetValue(_obj, null) != value)
			{
				_propInfo.SetValue(_obj, value, null);
			}
		}
	}
}
