/*
 * Stores typed user preferences in Unity PlayerPrefs under a key looked up for each Setting value.
 * Keys come from two tables built in the constructor. Zenject's call to Init appends the session's
 * instance name to keys in the second table, so reads and writes made before injection use the
 * bare key. Booleans are stored as the ints 1 and 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenject;
using UnityEngine;
using JetBrains.Annotations;

public class UserSettings : IUserSettings
{
	private static UserSettings _instance;

	private readonly Dictionary<Setting, string> _settingNames;
	private readonly Dictionary<Setting, string> _instanceSettingNames;

	public static UserSettings GetInstance()
	{
		return _instance;
	}

	[Inject]
	[UsedImplicitly]
	void Init(ISessionInfo sessionInfo)
	{
		// ToList copies the keys first, because writing through the indexer while enumerating the
		// dictionary's own key collection would invalidate the enumerator. With instance name "A",
		// HD's key becomes "useHDImages_A".
		foreach (Setting key in _instanceSettingNames.Keys.ToList())
		{
			_instanceSettingNames[key] += "_" + sessionInfo.InstanceName;
		}
	}

	UserSettings()
	{
		_settingNames = new Dictionary<Setting, string>
		{
				{Setting.AO, "useAO"},
				{Setting.DataCachePath, "dataCachePath"},
				{Setting.WhatsNewReadDate, "WhatsNewReadDate"},
		};

		_instanceSettingNames = new Dictionary<Setting, string>
		{
			{Setting.HD, "useHDImages"}
		};


		// Each construction overwrites this static, so GetInstance returns the most recently built
		// object.
		_instance = this;
	}

	public bool HasSetting(Setting setting)
	{
		return PlayerPrefs.HasKey(GetSettingName(setting));
	}

	public void GetSetting(Setting setting, out bool value)
	{
		string settingName = GetSettingName(setting);
		if (!PlayerPrefs.HasKey(settingName))
		{
			throw new ArgumentException("No value found for setting " + setting);
		}

		// Any stored int other than 1 reads as false.
		value = (PlayerPrefs.GetInt(settingName) == 1);
	}

	public void GetSetting(Setting setting, out string value)
	{
		string settingName = GetSettingName(setting);
		if (!PlayerPrefs.HasKey(settingName))
		{
			throw new ArgumentException("No value found for setting " + setting);
		}

		value = PlayerPrefs.GetString(settingName);
	}

	public bool GetSetting(Setting setting)
	{
		string settingName = GetSettingName(setting);
		if (!PlayerPrefs.HasKey(settingName))
		{
			throw new ArgumentException("No value found for setting " + setting);
		}

		return PlayerPrefs.GetInt(settingName) == 1;
	}

	public void SetSetting(Setting setting, bool enable)
	{
		// Writing 1 or 0 matches the boolean getters, which treat only 1 as true.
		PlayerPrefs.SetInt(GetSettingName(setting), enable ? 1 : 0);
	}

	public void SetSetting(Setting setting, string value)
	{
		PlayerPrefs.SetString(GetSettingName(setting), value);
	}

	public bool GetSetting(Setting setting, bool defaultValue)
	{
		var settingName = GetSettingName(setting);
		if (!PlayerPrefs.HasKey(settingName))
		{
			return defaultValue;
		}

		return (PlayerPrefs.GetInt(settingName) == 1);
	}

	public string GetSetting(Setting setting, string defaultValue)
	{
		var settingName = GetSettingName(setting);
		// Unlike the bool overload, this uses PlayerPrefs' own default argument instead of
		// checking HasKey first.
		return PlayerPrefs.GetString(settingName, defaultValue);
	}

	/// <summary>
	/// The shared table is checked first. A Setting found in neither table makes the indexer throw
	/// KeyNotFoundException.
	/// </summary>
	string GetSettingName(Setting setting)
	{
		string settingName;
		if (_settingNames.TryGetValue(setting, out settingName))
		{
			return settingName;
		}

		return _instanceSettingNames[setting];
	}
}

public interface IUserSettings
{
	bool HasSetting(Setting setting);

	void SetSetting(Setting setting, bool enable);
	void SetSetting(Setting setting, string value);
	string GetSetting(Setting setting, string defaultValue);
	bool GetSetting(Setting setting, bool defaultValue);
	void GetSetting(Setting setting, out string value);
	void GetSetting(Setting setting, out bool value);
}

public enum Setting
{
	AO,
	DataCachePath,
	WhatsNewReadDate,
	HD
}
