/*
 * Declares attribute types that carry labels and control settings for fields and properties; they
 * only store their constructor arguments. Most derive from GUIAttribute and so carry a label,
 * while Layout and EndSection derive directly from Attribute. Some restrict their targets with
 * AttributeUsage to fields, or to fields and properties, and the rest can be applied to any
 * target.
 */
using System;
using UnityEngine;
namespace UIControlAttributes
{
	/// <summary>
	/// Carries layout settings; any field the chosen constructor does not set keeps its default.
	/// </summary>
	public class Layout : Attribute
	{
		public enum Editable
		{
			True,
			False
		}

		public enum Type
		{
			Vertical,
			Horizontal
		}

		public Type layoutType;
		public float marginLeft;
		public float marginRight;
		/// <summary>
		/// Fraction of the row given to the label, 0.5 unless a constructor sets it.
		/// </summary>
		public float labelPercentageSize = 0.5f;
		public bool editable = true;

		/// <summary>
		/// Leaves editable at true.
		/// </summary>
		public Layout (Type layoutType, float marginLeft, float marginRight, float labelPercentageSize)
		{
			this.labelPercentageSize = labelPercentageSize;
			this.layoutType = layoutType;
			this.marginLeft = marginLeft;
			this.marginRight = marginRight;
		}

		/// <summary>
		/// Leaves layoutType at Vertical, both margins at 0 and labelPercentageSize at 0.5.
		/// </summary>
		public Layout (Editable editable)
		{
			this.editable = editable == Editable.True;
		}

		public Layout (Type layoutType, float marginLeft, float marginRight, float labelPercentageSize, bool editable)
		{
			this.labelPercentageSize = labelPercentageSize;
			this.layoutType = layoutType;
			this.marginLeft = marginLeft;
			this.marginRight = marginRight;
			this.editable = editable;
		}
	}

	/// <summary>
	/// Base of the control attributes, holding the label text passed by each subclass.
	/// </summary>
	public class GUIAttribute : Attribute
	{
		public string label;

		public GUIAttribute (string label)
		{
			this.label = label;
		}
	}

	/// <summary>
	/// Carries an empty label and no other data.
	/// </summary>
	public class GUIIgnore : GUIAttribute
	{
		public GUIIgnore () : base ("")
		{

		}
	}

	/// <summary>
	/// Applying this attribute to a property that is of type bool adds a few empty lines after the label; the amount defaults to 1, unless otherwise specified through the constructor
	/// NOTE: if this attribute is applied to something that is not boolean, it will not have any effect
	/// </summary>
	public class GUISpace : GUIAttribute
	{
		public int lines = 1;
		public GUISpace (int lines) : base ("")
		{
			this.lines = lines;
		}
		public GUISpace () : base ("")
		{
		}
	}

	public class Section : GUIAttribute
	{
		public Section (string label) : base (label)
		{
		}
	}

	/// <summary>
	/// Holds no data.
	/// </summary>
	public class EndSection : Attribute
	{
		public EndSection () : base ()
		{
		}
	}

	/// <summary>
	/// Alignment stays at Left when the one-argument constructor is used.
	/// </summary>
	public class GUIAlignableAttribute : GUIAttribute
	{
		public enum Alignment { Left, Center, Right }
		public Alignment alignment;
		public GUIAlignableAttribute (string label, Alignment alignment) : base (label)
		{
			this.alignment = alignment;
		}
		public GUIAlignableAttribute (string label) : base (label)
		{
		}
	}

	/// <summary>
	/// Allowed on fields only; min, max and step are stored exactly as given.
	/// </summary>
	[AttributeUsage (AttributeTargets.Field)]
	public class FloatSlider : GUIAttribute
	{
		public float min;
		public float max;
		public float step;
		public FloatSlider (string label, float min, float max, float step) : base (label)
		{
			this.min = min;
			this.max = max;
			this.step = step;
		}
	}

	/// <summary>
	/// Holds the same data as FloatSlider but may also be applied to properties.
	/// </summary>
	[AttributeUsage (AttributeTargets.Field | AttributeTargets.Property)]
	public class FloatField : GUIAttribute
	{
		public float min;
		public float max;
		public float step;
		public FloatField (string label, float min, float max, float step) : base (label)
		{
			this.min = min;
			this.max = max;
			this.step = step;
		}
	}

	[AttributeUsage (AttributeTargets.Field)]
	public class TextField : GUIAttribute
	{
		/// <summary>
		/// Autofocus is off and helpText is empty unless a constructor sets them.
		/// </summary>
		public bool autofocus = false;
		public string helpText = "";
		public TextField (string label) : base (label)
		{

		}
		public TextField (string label, string helpText) : base (label)
		{
			this.helpText = helpText;
		}

		public TextField (string label, bool autofocus) : base (label)
		{
			this.autofocus = autofocus;
		}

		public TextField (string label, string helpText, bool autofocus) : base (label)
		{
			this.helpText = helpText;
			this.autofocus = autofocus;
		}
	}

	[AttributeUsage (AttributeTargets.Field)]
	public class TextArea : GUIAttribute
	{
		public bool autofocus = false;
		public string helpText = "";
		public TextArea (string label) : base (label)
		{

		}
		public TextArea (string label, string helpText) : base (label)
		{
			this.helpText = helpText;
		}

		public TextArea (string label, bool autofocus) : base (label)
		{
			this.autofocus = autofocus;
		}

		public TextArea (string label, string helpText, bool autofocus) : base (label)
		{
			this.helpText = helpText;
			this.autofocus = autofocus;
		}
	}

	[AttributeUsage (AttributeTargets.Field)]
	public class Button : GUIAlignableAttribute
	{
		/// <summary>
		/// Width stays -1 when no width is given.
		/// </summary>
		public int width = -1;
		public Button (string label) : base (label)
		{
		}
		public Button (string label, GUIAlignableAttribute.Alignment alignment) : base (label, alignment)
		{
		}

		public Button (string label, GUIAlignableAttribute.Alignment alignment, int width) : base (label, alignment)
		{
			this.width = width;
		}
	}

	[AttributeUsage (AttributeTargets.Field)]
	public class ToggleButton : GUIAlignableAttribute
	{
		public int width = -1;
		public ToggleButton (string label) : base (label)
		{
		}
		public ToggleButton (string label, GUIAlignableAttribute.Alignment alignment) : base (label, alignment)
		{
		}

		public ToggleButton (string label, GUIAlignableAttribute.Alignment alignment, int width) : base (label, alignment)
		{
			this.width = width;
		}
	}

	[AttributeUsage (AttributeTargets.Field | AttributeTargets.Property)]
	public class CheckBox : GUIAttribute
	{
		public CheckBox (string label) : base (label)
		{
		}
	}
	[AttributeUsage (AttributeTargets.Field)]
	public class Combo : GUIAttribute
	{
		public string[] items;
		/// <summary>
		/// The array is stored by reference, not copied.
		/// </summary>
		public Combo (string label, string[] items) : base (label)
		{
			this.items = items;
		}
	}
	[AttributeUsage (AttributeTargets.Field)]
	public class RadioList : GUIAttribute
	{
		public string[] items;
		/// <summary>
		/// Every constructor requires horizontal, so it is always given explicitly.
		/// </summary>
		public bool horizontal;
		public RadioList (string label, string[] items, bool horizontal) : base (label)
		{
			this.items = items;
			this.horizontal = horizontal;
		}
	}

	[AttributeUsage (AttributeTargets.Field)]
	public class ColorPicker : GUIAttribute
	{
		/// <summary>
		/// The key stays empty when only a label is given.
		/// </summary>
		public string colorListKey = "";
		public ColorPicker (string label, string colorListKey) : base (label)
		{
			this.colorListKey = colorListKey;
		}
		public ColorPicker (string label) : base (label)
		{
		}
	}
}
