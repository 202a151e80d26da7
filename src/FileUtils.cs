/// <summary>
/// Implements IFileUtils with no members of its own.
/// </summary>
public class FileUtils : IFileUtils
{
}
