/*
 * Logs the key with an "_on" or "_off" suffix taken from the toggle's state at click time.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Toggle))]
public class LogToggleActivity : LogSelectableActivity
{
	Toggle _toggle;
	
	protected override void InitSelectable()
	{
		base.InitSelectable();
		_toggle = (Toggle) _selectable;
	}
	
	protected override void LogActivity(string key)
	{
		_activityLogger.Log(key + (_toggle.isOn ? "_on" : "_off"));
	}
}
