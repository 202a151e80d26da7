/// <summary>
/// Search description and filter mode, with filters keyed by integer index and starting empty.
/// </summary>
public class VO_Search
{
    public string description;

    public string filterBy;

    public SerializableDictionary<int, VO_Search_Filter> filter = new SerializableDictionary<int, VO_Search_Filter>();
}
