/// <summary>
/// Plain data holder; map stays null until it is assigned.
/// </summary>
public class Turnover_Gradient_VO
{
	public int size ; // depth of the map

	// EG : Store an iterative map here : (rgb,506,0...4)
	public SerializableDictionary<string, SerializableDictionary<string, uint>> map;
}
