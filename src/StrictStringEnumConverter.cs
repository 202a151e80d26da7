/*
 * Enum converter that reads and writes names only and rejects integer values on read.
 */
using Newtonsoft.Json.Converters;

public class StrictStringEnumConverter : StringEnumConverter
{
	public StrictStringEnumConverter()
	{
		AllowIntegerValues = false;
	}
}
