/*
 * Thin wrappers over System.IO for IFileSystem: directory checks, file listing and deletion, and
 * text read and write through a FileStream with the caller's mode, access and share.
 */
using System.IO;
using System.Text;

public class FileSystem : IFileSystem
{
    public bool DirExists(string path)
    {
        return Directory.Exists(path);
    }

    public string[] GetFiles(string path, string searchPattern)
    {
        return Directory.GetFiles(path, searchPattern);
    }

    public void DeleteFile(string path)
    {
        if (File.Exists(path))
        {
            File.Delete(path);
        }
    }

    public void CreateDir(string path)
    {
        Directory.CreateDirectory(path);
    }

    public void WriteText(string path, string text, FileMode mode, FileAccess access, FileShare share)
    {
        // Text is written as UTF-8 without a byte order mark; the reader skips such a mark if one
        // is present.
        using (var stream = new FileStream(path, mode, access, share))
        using (var writer = new StreamWriter(stream, new UTF8Encoding(false)))
        {
            writer.Write(text);
        }
    }

    public string ReadText(string path, FileMode mode, FileAccess access, FileShare share)
    {
        using (var stream = new FileStream(path, mode, access, share))
        using (var reader = new StreamReader(stream, Encoding.UTF8))
        {
            return reader.ReadToEnd();
        }
    }
}
