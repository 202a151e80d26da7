using System;

/// <summary>
/// An object shown in the object inspector that tells when its properties change, so that the property controls refresh their values.
/// </summary>
public interface IInspectable
{
	/// <summary>
	/// Handlers receive plain EventArgs, so no property name is passed.
	/// </summary>
	event EventHandler OnPropertyChanged;
}
