using System;
using UnityEngine;
using Zenject;

[CreateAssetMenu(fileName = "AppVersion", menuName = "Scriptable objects/AppVersion")]
public class AppVersion : ScriptableObject, IAppVersion
{
	private Version _version;

	[SerializeField]
	private int _major;
	[SerializeField]
	private int _minor;
	[SerializeField]
	private int _patch;

	[SerializeField]
	private string _label;
	
	public Version Version
	{
		get
		{
			if (_version == null)
			{
				_version = new Version(_major, _minor, _patch);
			}
			return _version;
		}
		set
		{
			if (value != null)
			{
				_version = value;
				_major = _version.Major;
				_minor = _version.Minor;
				_patch = _version.Build;
			}
		}
	}

	public string Label
	{
		get{ return _label;}
		set { _label = value; }
	}
	
	private static AppVersion _instance;
	public static AppVersion Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = Resources.Load("AppVersion") as AppVersion;
#if UNITY_EDITOR
				InitForEditor(_instance);
#endif
			}
			return _instance;
		}
	}

	[Inject]
	private void Init()
	{
#if UNITY_EDITOR
		InitForEditor(this);
#endif
	}

	public bool IsReleaseBuild()
	{
		return string.IsNullOrEmpty(_label);
	}

#if UNITY_EDITOR
	private static void InitForEditor(AppVersion instance)
	{
	}
#endif

	public override string ToString()
	{
		if (string.IsNullOrEmpty(_label))
		{
			return string.Format("{0}.{1}.{2}", _major, _minor, _patch);
		}

		return string.Format("{0}.{1}.{2}-{3}", _major, _minor, _patch, _label);
	}
}
