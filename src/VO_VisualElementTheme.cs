/// <summary>
/// Asset in V4.
/// </summary>
public class VO_VisualElementTheme : VO_Document 
{
    public string url;
    public string uuid;
    /// <summary>
    /// Starts at -1 until a date is read or assigned.
    /// </summary>
    public int modificationDate = -1;

	public VO_VisualElementTheme () : base()
	{
	}
}

/// <summary>
/// Holds themes in a single int-keyed SerializableDictionary field.
/// </summary>
public class VO_VisualElementTheme_Array 
{
	public SerializableDictionary<int, VO_VisualElementTheme> array;
}
