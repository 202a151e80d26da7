/// <summary>
/// Declares no members; it serves only as a type to implement or pass around.
/// </summary>
public interface IFileUtils
{
}
