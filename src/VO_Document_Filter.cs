/// <summary>
/// Content filter adding index-keyed linked category and related document integer ids.
/// </summary>
public class VO_Document_Filter : VO_Content_Filter 
{
	public SerializableDictionary<int, int> linkedCategoryId;
	public SerializableDictionary<int, int> relatedToDocumentId;
}
