/*
 * Exposes the app's version number, an editable label and a release-build check.
 */
using System;

public interface IAppVersion
{
	Version Version { get; }
	
	string Label { get; set; }

	/// <summary>
	/// AppVersion returns true when the label is null or empty.
	/// </summary>
	bool IsReleaseBuild();
}
