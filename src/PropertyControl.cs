/*
 * Base binding between one property of an object and a UI element, holding the target, its
 * PropertyInfo and a label. Derived controls read and write the value through _propInfo; when the
 * target implements IInspectable, its OnPropertyChanged event is forwarded to RefreshValue, which
 * raises OnValueChanged for the UI. Dispose undoes both links. The static Parse helpers turn text
 * into values, falling back to a default when a part does not parse.
 */
using UnityEngine;
using System.Reflection;
using System;
using UnityEngine.EventSystems;

/// <summary>
/// Base class for PropertyControl. A PropertyControl is use to convert a property to a GUI element.
/// </summary>
public class PropertyControl
{
	protected object _obj;
	protected PropertyInfo _propInfo;
	protected string _label;

	public PropertyInfo PropInfo
	{
		get { return _propInfo; }
	}

	public string Label
	{
		get { return _label; }
	}


	//GUI callback, called when the value change in the UI
	public event EventHandler OnValueChanged;

	public PropertyControl(object o, PropertyInfo p, string label)
	{
		_label = label;
		_propInfo = p;
		_obj = o;

		// No handler can be attached yet, so here the call raises nothing; an override of
		// RefreshValue runs before the derived constructor body sets its fields.
		RefreshValue();

		if (_obj is IInspectable)
		{
			(_obj as IInspectable).OnPropertyChanged += OnRefresh;
		}

	}

	//refresh the displayed value
	public virtual void RefreshValue()
	{
		if (OnValueChanged != null)
		{
			OnValueChanged(this, new EventArgs());
		}
	}

	public void Dispose()
	{
		if (_obj is IInspectable)
		{
			(_obj as IInspectable).OnPropertyChanged -= OnRefresh;
		}

		// Drops every UI subscriber along with the target's subscription.
		OnValueChanged = null;
	}



	void OnRefresh(object sender, EventArgs args)
	{
		RefreshValue();
	}

	public override string ToString()
	{
		return _obj.GetType()?.ToString() + "." + _propInfo.Name + " (" + _propInfo.PropertyType?.ToString() + " = " + _propInfo.GetValue(_obj, null)?.ToString() + ")";
	}

	protected static object ReadType(string value, Type t)
	{
		// Arrays and any type not listed below yield null.
		if (t.IsArray)
		{
			return null;
		}
		else if (t == typeof(float))
		{
			return ParseFloat(value);
		}
		else if (t == typeof(int))
		{
			return ParseInt(value);
		}
		else if (t == typeof(bool))
		{
			return ParseBool(value);
		}
		else if (t == typeof(string))
		{
			return value;
		}
		else if (t == typeof(Color))
		{
			return ParseColor(value);
		}
		else if (t == typeof(Vector2))
		{
			return ParseVector2(value);
		}
		else if (t == typeof(Vector3))
		{
			return ParseVector3(value);
		}
		else if (t == typeof(Quaternion))
		{
			return ParseQuaternion(value);
		}
		return null;
	}

	static public int ParseInt(string s)
	{
		int i = 0;
		if (int.TryParse(s, out i))
		{
			return i;
		}
		return 0;
	}

	static public float ParseFloat(string s)
	{
		float i = 0;
		if (float.TryParse(s, out i))
		{
			return i;
		}
		return 0;
	}

	static public bool ParseBool(string s)
	{
		// Any string containing "true" in any case counts, so "True" and "(TRUE)" give true and
		// anything else false.
		return s.ToLower().IndexOf("true") >= 0;

	}

	static public Color ParseColor(string s)
	{

		// Keeps the text after the first '(' (the whole string if there is none), drops ')' and
		// splits on commas: "RGBA(1, 0.5, 0, 1)" gives four parts and the colour (1, 0.5, 0, 1).
		string[] cols = s.Substring(s.IndexOf('(') + 1).Replace(")", "").Split(',');
		if (cols.Length != 4)
		{
			return Color.white;
		}
		// A part that fails to parse keeps black's value, 0 for r, g and b and 1 for alpha.
		Color c = Color.black;
		float i = 0;
		if (float.TryParse(cols[0], out i))
		{
			c.r = i;
		}
		if (float.TryParse(cols[1], out i))
		{
			c.g = i;
		}
		if (float.TryParse(cols[2], out i))
		{
			c.b = i;
		}
		if (float.TryParse(cols[3], out i))
		{
			c.a = i;
		}
		return c;
	}

	static public Vector2 ParseVector2(string s)
	{
		// Strips every parenthesis, so "(1.5, 2)" gives (1.5, 2); any other part count gives zero,
		// and numbers are read in the current culture.
		string[] vect = s.Replace("(", "").Replace(")", "").Split(',');
		if (vect.Length != 2)
		{
			return Vector2.zero;
		}
		Vector2 v = Vector2.zero;
		float i = 0;
		if (float.TryParse(vect[0], out i))
		{
			v.x = i;
		}
		if (float.TryParse(vect[1], out i))
		{
			v.y = i;
		}
		return v;
	}

	static public Vector3 ParseVector3(string s)
	{
		string[] vect = s.Replace("(", "").Replace(")", "").Split(',');
		if (vect.Length != 3)
		{
			return Vector3.zero;
		}
		Vector3 v = Vector3.zero;
		float i = 0;
		if (float.TryParse(vect[0], out i))
		{
			v.x = i;
		}
		if (float.TryParse(vect[1], out i))
		{
			v.y = i;
		}
		if (float.TryParse(vect[2], out i))
		{
			v.z = i;
		}
		return v;
	}

	static public Quaternion ParseQuaternion(string s)
	{
		string[] vect = s.Replace("(", "").Replace(")", "").Split(',');
		if (vect.Length != 4)
		{
			return Quaternion.identity;
		}
		// Unparsed parts keep identity's values, 0 for x, y and z and 1 for w; the result is not
		// normalised.
		Quaternion q = Quaternion.identity;
		float i = 0;
		if (float.TryParse(vect[0], out i))
		{
			q.x = i;
		}
		if (float.TryParse(vect[1], out i))
		{
			q.y = i;
		}
		if (float.TryParse(vect[2], out i))
		{
			q.z = i;
		}
		if (float.TryParse(vect[3], out i))
		{
			q.w = i;
		}
		return q;
	}

}
