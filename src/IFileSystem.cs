/*
 * Wraps directory checks and creation, file listing by pattern, deletion, and text reads and
 * writes with System.IO open flags.
 */
using System.IO;

public interface IFileSystem
{
    bool DirExists(string path);

    string[] GetFiles(string path, string searchPattern);

    void DeleteFile(string path);

    void CreateDir(string path);

    void WriteText(string path, string text, FileMode mode, FileAccess access, FileShare share);

    string ReadText(string path, FileMode mode, FileAccess access, FileShare share);
}
