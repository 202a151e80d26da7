/*
 * Extends the float binding with a range and a step taken from the property's FloatSlider or
 * FloatField attribute, chosen by the control type passed in; ObjectInspector builds it with
 * Slider for float properties.
 */
using UnityEngine;
using System.Reflection;

/// <summary>
/// A UI declaration of an range float. To be instantiate in the ObjectInspector
/// </summary>
public class FloatRangePropertyControl : FloatPropertyControl
{
	public enum ControlType { Slider, FloatField }

	public ControlType controlType;
	/// <summary>
	/// Stays (0, 0), and _step stays 0, when the property carries no matching attribute.
	/// </summary>
	Vector2 _minMax;
	float _step;
	public Vector2 MinMax
	{
		get { return _minMax; }
	}
	public float Step
	{
		get { return _step; }
	}

	public FloatRangePropertyControl(object o, PropertyInfo p, string label, ControlType type) : base(o, p, label)
	{
		controlType = type;
		object[] attr;
		switch (type)
		{
			case ControlType.Slider:
				// Matching attributes include inherited ones; if several match, the last one read
				// wins, e.g. min 0, max 10 and step 0.5 give MinMax (0, 10) and Step 0.5.
				attr = p.GetCustomAttributes(typeof(UIControlAttributes.FloatSlider), true);

				foreach (object customAttribute in attr)
				{
					UIControlAttributes.FloatSlider slider = (UIControlAttributes.FloatSlider)customAttribute;
					_minMax = new Vector2(slider.min, slider.max);
					_step = slider.step;
				}
				break;
			case ControlType.FloatField:
				attr = p.GetCustomAttributes(typeof(UIControlAttributes.FloatField), true);

				foreach (object customAttribute in attr)
				{
					UIControlAttributes.FloatField fField = (UIControlAttributes.FloatField)customAttribute;
					_minMax = new Vector2(fField.min, fField.max);
					_step = fField.step;
				}
				break;
		}
	}
}
