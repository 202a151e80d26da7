using System.Collections.Generic;

public class Locales_VO : SerializableDictionary<string, SerializableDictionary<string, string>>, ILocales
{
	public Dictionary<string, Dictionary<string, string>> Dictionary
	{
		get
		{
			return this.CastValuesTo<Dictionary<string, string>>();
		}
	}
}
