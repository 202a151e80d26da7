/*
 * Binds a Color property of an object to a colour control through reflection; colorListKey is
 * stored for the UI and is not read here.
 */
using UnityEngine;
using System.Reflection;

public class ColorPropertyControl : PropertyControl
{
	public string colorListKey;
	public ColorPropertyControl(object o, PropertyInfo p, string label, string colorListKey) : base(o, p, label)
	{
		if (_propInfo.GetValue(_obj, null).GetType() != typeof(Color))
		{
			Debug.LogError("UI Binding error, " + this.ToString() + " is not a color");
		}
		this.colorListKey = colorListKey;
	}

	public Color CurrentValue
	{
		get
		{
			return (Color)_propInfo.GetValue(_obj, null);
		}
		set
		{
			// Skips the write when the colour already matches.
			if ((Color)_propInfo.GetValue(_obj, null) != value)
			{
				_propInfo.SetValue(_obj, value, null);
			}
		}
	}





}
