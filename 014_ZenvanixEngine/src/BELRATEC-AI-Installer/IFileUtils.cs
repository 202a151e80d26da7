public interface IFileUtils
{
}
