public class FileUtils : IFileUtils
{
}
