/// <summary>
/// Element with a parent id and color, returned as stored, without the trimming VO_Element gives Id
/// and Name.
/// </summary>
public class Category_VO : VO_Element, IFolderItem
{
    public string parentId;
    public string color;

    public string ParentId
	{
		get { return parentId; }
	}

    public string Color
    {
        get { return color; }
    }
}
