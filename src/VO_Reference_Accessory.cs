/*
 * Stores the zone and behaviour text that the base shelf-talker and glorifier checks read.
 */
using System.Xml.Serialization;

public class VO_Reference_Accessory : VO_Reference
{
    public string zone;
    public string behaviour;
    public override string Zone => zone;
    public override string Behaviour => behaviour;
}
