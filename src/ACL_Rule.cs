/// <summary>
/// Plain holder for one access rule, its privileges keyed by integer index.
/// </summary>
public class ACL_Rule
{
	public string type;
	public string resource;
	public string role;
	public SerializableDictionary<int, string> privileges;
	public string assert;
}
