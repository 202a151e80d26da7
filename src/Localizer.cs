/*
 * Translates text keys and formats dates for one of two languages, with texts downloaded through
 * the network dependency. LoadLocalize picks the language, selects that language's URI table and
 * requests the "application" text file; its lines are parsed into a lowercase key table, then the
 * "instance" file is requested and parsed on top, so its entries replace matching application
 * ones. Listeners registered beforehand are invoked when this chain ends, whether by success, a
 * failed request or an invalid argument. Until texts arrive, Localize returns keys unchanged apart
 * from measure-unit substitution.
 */
using System;
using System.Collections.Generic;
using System.IO;

public class Localizer : ILocalizer
{
	private const Language _defaultLanguage = Language.en_US;
	private Action _onLocalizedTextsAvailableCallback;
	private Dictionary<string, string> _localesURIs;
	private Dictionary<string, Dictionary<string, string>> _locales;
	private string _userMeasureUnit;
	private readonly INetwork _network;

	public Language Language { get; private set; }
	private readonly Dictionary<string, string> _localizedTexts = new Dictionary<string, string>();

	/// <summary>
	/// Records the new object as the one GetInstance returns.
	/// </summary>
	private Localizer(INetwork network)
	{
		_network = network;
		_instance = this;
	}

	private static Localizer _instance;

	/// <summary>
	/// Returns the most recently constructed Localizer, or null if none has been constructed.
	/// </summary>
	public static Localizer GetInstance()
	{
		return _instance;
	}

	public void LoadLocalize(string language, Dictionary<string, Dictionary<string, string>> locales,
		string userMeasureUnit)
	{
		// Throws only when a previous call stored both locales and a non-empty measure unit;
		// listeners are notified before the throw.
		if (_locales != null && !string.IsNullOrEmpty(_userMeasureUnit))
		{
			ExitWithException(new Exception("Localize already loaded"));
		}
		_userMeasureUnit = userMeasureUnit;
		// Order matters: SetLocalesURIs looks up its table by the Language chosen here, and the
		// request reads the URIs that table provides.
		SetLanguage(language);
		SetLocalesURIs(locales);
		RequestApplicationLocalize();
	}

	/// <summary>
	/// Callbacks are combined into one multicast delegate, so every registered callback runs on
	/// each notification.
	/// </summary>
	public void AddLocalizedTextsAvailableListener(Action callback)
	{
		if (_onLocalizedTextsAvailableCallback != null)
		{
			_onLocalizedTextsAvailableCallback += callback;
		}
		else
		{
			_onLocalizedTextsAvailableCallback = callback;
		}
	}

	/// <summary>
	/// Replaces "#requireUnit" with the user's unit, lowercases the key and, on macOS, prefers a
	/// ".macos" variant. E.g. "Speed_#requireUnit" with unit "kmh" looks up "speed_kmh.macos" or
	/// "speed_kmh"; if neither exists, "Speed_kmh" itself is returned.
	/// </summary>
	public string Localize(string key)
	{
		if (_localizedTexts == null || key == null) return key;
		if (key.Contains(_requireUnit)) key = ReplaceRequireUnit(key);
		var text = key;

		key = key.ToLower();
		var keyMacOS = key + ".macos";

		if (IsPlatformOSX() && _localizedTexts.ContainsKey(keyMacOS))
		{
			key = keyMacOS;
		}

		if (_localizedTexts.TryGetValue(key, out var value))
		{	
			return value;
		}

		return text;
	}

	/// <summary>
	/// French puts the day first; the time suffix is appended after the date pattern.
	/// </summary>
	public string Localize(DateTime date, bool includeTime = false)
	{
		string format = "MM/dd/yyyy";
		if (Language == Language.fr_FR) format = "dd/MM/yyyy";

		if (includeTime) format = $"{format} HH:mm tt";

		return date.ToString(format);
	}
	
	/// <summary>
	/// Uses the same day and month order rule as the DateTime overload, with no time part.
	/// </summary>
	public string UnixTimeStampToLocalizedDate(double timestamp)
	{
		var date = DateUtils.TimestampToDateTime(timestamp);
		
		if (Language == Language.fr_FR)
		{
			return date.ToString("dd/MM/yyyy");
		}
		
		return date.ToString("MM/dd/yyyy");
	}

	private string ReplaceRequireUnit(string key)
	{
		key = key.Replace(_requireUnit, _userMeasureUnit);
		return key;
	}

	/// <summary>
	/// Parses "key;value" lines, splitting only at the first ';' so values may contain ';'. E.g.
	/// "\"Title\";\"A; B\"" stores "title" -&gt; "A; B". Lines missing a key or value are logged,
	/// blank lines are skipped, and empty input throws for the caller to catch.
	/// </summary>
	private void SetLocales(string localeString)
	{
		if (string.IsNullOrEmpty(localeString))
		{
			throw new ArgumentNullException("localeString");
		}

		var reader = new StringReader(localeString);
		var line = reader.ReadLine();
		while (line != null)
		{
			var splitedLine = line.Split(new[] {';'}, 2);
			if (splitedLine.Length > 1 && !string.IsNullOrEmpty(splitedLine[0]) &&
			    !string.IsNullOrEmpty(splitedLine[1]))
				AddLocaleEntry(splitedLine[0], splitedLine[1]);
			else if (line.Length > 0)
				Logger.LogWarning("Invalid locale line : " + line);
			line = reader.ReadLine();
		}
	}

	private void SetLocalesURIs(Dictionary<string, Dictionary<string, string>> locales)
	{
		// ExitWithException always throws, so execution never continues past a failed check.
		if (locales == null) ExitWithException(new ArgumentNullException("locales"));

		_locales = locales;
		_localesURIs = new Dictionary<string, string>();

		// The outer key is the enum name, e.g. "fr_FR"; the inner table maps "application" and
		// "instance" to URIs. A missing language falls back to the en_US table and switches
		// Language to match.
		if (_locales.ContainsKey(Language.ToString()))
		{
			_localesURIs = _locales[Language.ToString()];
		}
		else if (!Language.Equals(_defaultLanguage) && _locales.ContainsKey(_defaultLanguage.ToString()))
		{
			Logger.LogWarning("Locales does not contain language " + Language.ToString() +
			                  ". Language is set by default : " + _defaultLanguage.ToString());
			Language = _defaultLanguage;
			_localesURIs = _locales[Language.ToString()];
		}
		else
		{
			ExitWithException(new ArgumentException("Language " + Language.ToString() + " not available.", "locales"));
		}
	}

	private void SetLanguage(string language)
	{
		if (string.IsNullOrEmpty(language))
		{
			Logger.LogWarning("language is null or empty, set default language : " + _defaultLanguage.ToString());
			Language = _defaultLanguage;
			return;
		}

		// Exact enum names match case-insensitively, e.g. "FR_fr"; otherwise a prefix decides, so
		// "fr-CA" gives fr_FR, and anything unrecognized falls back to en_US with a warning.
		if (!Enum.TryParse(language, true, out Language lang))
		{
			if (language.StartsWith("fr"))
			{
				Language = Language.fr_FR;
			}
			else if (language.StartsWith("en"))
			{
				Language = Language.en_US;
			} 
			else
			{
				Language = Language.en_US;
				Logger.LogWarning("User language : " + language + " not recognized, set default language : " + _defaultLanguage.ToString());
			}
		}
		else
		{
			Language = lang;
		}
	}

	/// <summary>
	/// Second stage: a missing URI or failed request ends loading and notifies listeners.
	/// </summary>
	private void RequestInstanceLocalize()
	{
		Logger.Log(
			"Load locale : " + Language.ToString() + " - Time : " + UnityEngine.Time.time + "\n",
			Logger.DebugMask.Localization);
		if (!_localesURIs.TryGetValue("instance", out var uri))
		{
			Logger.LogWarning("Unable to find client locale uri\n");
			FailLoadInstanceLocales();
			return;
		}

		Logger.Log("Load client instance locales at : " + uri + "\n");
		_network.SendRequestAsync(uri, OnInstanceLocalizedTextsReceived, Priority.MEDIUM);
	}

	/// <summary>
	/// First stage: a missing URI moves on to the instance stage rather than stopping.
	/// </summary>
	private void RequestApplicationLocalize()
	{
		Logger.Log(
			"Load locale : " + Language.ToString() + " - Time : " + UnityEngine.Time.time + "\n",
			Logger.DebugMask.Localization);
		if (!_localesURIs.TryGetValue("application", out var uri))
		{
			Logger.LogError("Unable to find application locale uri\n");
			FailLoadApplicationLocales();
			return;
		}

		Logger.Log("Load application locales at : " + uri + "\n");
		_network.SendRequestAsync(uri, OnApplicationLocalizedTextsReceived, Priority.MEDIUM);
	}

	/// <summary>
	/// Keys are lowercased to match Localize's lowercase lookup; surrounding quotes and spaces are
	/// stripped and doubled quotes become single ones. A repeated key overwrites, which lets
	/// instance texts replace application texts.
	/// </summary>
	private void AddLocaleEntry(string key, string value)
	{
		key = key.ToLower();
		key = key.Trim('"', ' ');
		value = value.Trim('"', ' ');
		value = value.Replace("\"\"", "\"");

		if (_localizedTexts.ContainsKey(key))
			_localizedTexts[key] = value;
		else
			_localizedTexts.Add(key, value);
	}

	private void FailLoadInstanceLocales()
	{
		Logger.LogWarning("Instance client locales fail to load. Locale loading is over, notify listeners");
		_onLocalizedTextsAvailableCallback?.Invoke();
	}

	private void FailLoadApplicationLocales()
	{
		Logger.LogError("Application locales fail to load, trying to load instance client locales");
		RequestInstanceLocalize();
	}

	/// <summary>
	/// Listeners are notified in finally, so they run even when the body is empty or malformed.
	/// </summary>
	private void OnInstanceLocalizedTextsReceived(IHttpResponse response)
	{
		if (!response.StatusDone)
		{
			Logger.LogError("Error requesting client instance localized texts : " +
			                response.RequestURI + "\n");
			FailLoadInstanceLocales();
			return;
		}

		try
		{
			SetLocales(response.Text);
		}
		catch (Exception e)
		{
			Logger.LogWarning("Set client instance locales : " + e.Message);
		}
		finally
		{
			_onLocalizedTextsAvailableCallback?.Invoke();
		}
	}

	/// <summary>
	/// A parse failure here still moves on to the instance stage, keeping any entries added before
	/// the exception.
	/// </summary>
	private void OnApplicationLocalizedTextsReceived(IHttpResponse response)
	{
		if (!response.StatusDone)
		{
			Logger.LogError("Error requesting application localized texts : " +
			                response.RequestURI);
			FailLoadApplicationLocales();
			return;
		}

		try
		{
			SetLocales(response.Text);
			RequestInstanceLocalize();
		}
		catch (Exception e)
		{
			Logger.LogError("Set application locales : " + e);
			FailLoadApplicationLocales();
		}
	}

	/// <summary>
	/// Listeners run before the throw so they are notified even though loading stops here.
	/// </summary>
	private void ExitWithException(Exception e)
	{
		_onLocalizedTextsAvailableCallback?.Invoke();
		throw e;
	}

	/// <summary>
	/// Both the OSX editor and player count, enabling ".macos" key variants in Localize.
	/// </summary>
	private bool IsPlatformOSX()
	{
		return UnityEngine.Application.platform == UnityEngine.RuntimePlatform.OSXEditor ||
		       UnityEngine.Application.platform == UnityEngine.RuntimePlatform.OSXPlayer;
	}

	private const string _requireUnit = "#requireUnit";
}
