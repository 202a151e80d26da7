using System.Xml.Serialization;

/// <summary>
/// Adds nothing to VO_Reference; only the concrete type differs.
/// </summary>
public class VO_Reference_Object3D : VO_Reference
{    

}
