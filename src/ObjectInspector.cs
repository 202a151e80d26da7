/*
 * Builds one PropertyControl per supported public property of an object through reflection and
 * keeps them for the UI to draw. A control is picked by the property's exact type (string, float,
 * bool or Color); other types and properties marked GUIIgnore are skipped. RefreshValues asks
 * every control to re-raise its change event, and Clear drops both the object and the list.
 */
using UnityEngine;
using System.Collections.Generic;
using GuidelineTypes;
using System.Reflection;


/// <summary>
/// contains private data that describe a UI elements and how they representate internal values
/// </summary>
public class ObjectInspector
{
    object _inspected;
    List<PropertyControl> _properties;
    public List<PropertyControl> PropertyControls { get { return _properties; } }

    public void Init(object obj)
    {
        _inspected = obj;
        _properties = new List<PropertyControl>();
        // GetProperties returns public instance and static properties in no guaranteed order, so
        // the list order follows reflection.
        PropertyInfo[] properties = _inspected.GetType().GetProperties();
        foreach (PropertyInfo pi in properties)
        {
            PropertyControl ctrl = DeclareControl(pi);
            if (ctrl != null)
            {
                _properties.Add(ctrl);
            }
        }
    }

    public void Clear()
    {
        _inspected = null;
        _properties = null;
    }

    public void RefreshValues()
    {
        // Guards calls made before Init or after Clear, when _properties is null.
        if (_inspected != null)
        {
            for (int i = 0; i < _properties.Count; i++)
            {
                _properties[i].RefreshValue();
            }
        }
    }


    /// <summary>
    /// PropertyControl, this function is used to declare the GUI elements for the given model. 
    /// </summary>
    PropertyControl DeclareControl(PropertyInfo p)
    {
        if (p == null)
        {
            return null;
        }

        object[] attr;
        // Fetches any GUIAttribute or derived attribute, inherited ones included; a single
        // GUIIgnore among them excludes the property.
        attr = p.GetCustomAttributes(typeof(UIControlAttributes.GUIAttribute), true);
        foreach (object customAttribute in attr)
        {
            if (customAttribute is UIControlAttributes.GUIIgnore)
            {
                return null;
            }
        }

        string name;
        name = p.Name;


        if (p.PropertyType == typeof(string))
        {
            return new TextFieldPropertyControl(_inspected, p, name, null, false, false);
        }

        // Every float becomes a slider, whose range comes from a FloatSlider attribute if present.
        if (p.PropertyType == typeof(float))
        {
            return new FloatRangePropertyControl(_inspected, p, name, FloatRangePropertyControl.ControlType.Slider);
        }

        if (p.PropertyType == typeof(bool))
        {
            // default gives alignment 0; the button is given width 10.
            return new BoolPropertyControl(_inspected, p, name, default, 10, BoolPropertyControl.ControlType.Button);
        }


        if (p.PropertyType == typeof(Color))
        {
            return new ColorPropertyControl(_inspected, p, name, null);
        }


        // Exact type matches only, so int, Vector3 or enum properties get no control.
        return null;
    }

}
