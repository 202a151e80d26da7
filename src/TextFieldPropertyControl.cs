using UnityEngine;
using System.Reflection;
/// <summary>
/// A UI declaration of a string. To be instantiate in the ObjectInspector
/// </summary>
public class TextFieldPropertyControl : StringPropertyControl
{
	public bool multiline;
	/// <summary>
	/// The constructor always overwrites this, so passing null leaves helpText null.
	/// </summary>
	public string helpText = "";
	public bool autoFocus;

	public TextFieldPropertyControl(object o, PropertyInfo p, string label, string helpText, bool autoFocus, bool multiline) : base(o, p, label)
	{
		this.multiline = multiline;
		this.helpText = helpText;
		this.autoFocus = autoFocus;
	}
}
