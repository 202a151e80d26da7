using System;
using System.Collections.Generic;

/// <summary>
/// Populate always throws, so a LocalesRequester holding this type reports every answer as null.
/// </summary>
public class Locales_VO : SerializableDictionary<string, SerializableDictionary<string, string>>, ILocales
{
	public Dictionary<string, Dictionary<string, string>> Dictionary
	{
		get
		{
			return this.CastValuesTo<Dictionary<string, string>>();
		}
	}

	// V4 VOs are read by XmlSerializer, not by the cross-platform Populate
	public void Populate(string serializedSource)
	{
		throw new NotSupportedException();
	}
}
