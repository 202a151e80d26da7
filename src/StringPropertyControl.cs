/*
 * Binds any property as text: the getter formats the value with ToString, or gives an empty string
 * for null, and the setter parses text back with ReadType.
 */
using UnityEngine;
using System.Reflection;
/// <summary>
/// A UI declaration of a string.
/// </summary>
public class StringPropertyControl : PropertyControl
{
	public StringPropertyControl(object o, PropertyInfo p, string label) : base(o, p, label)
	{
	}
	public string CurrentValue
	{
		get
		{
			return _propInfo.GetValue(_obj, null)?.ToString() ?? string.Empty;
		}
		set
		{
			if (CurrentValue != value)
			{
				// Parses to the current value's runtime type, or the declared type when it is
				// null; "3" on a float property holding 2.5 writes 3f, and types ReadType does not
				// list receive null.
				object cast = ReadType(value, _propInfo.GetValue(_obj, null)?.GetType() ?? _propInfo.PropertyType);
				_propInfo.SetValue(_obj, cast, null);
			}
		}
	}
}
