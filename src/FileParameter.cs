/// <summary>
/// Holds a file's raw bytes and file name, which the multipart form sends as one file part.
/// </summary>
public class FileParameter
{
    public const string CONTENT_TYPE = "application/octet-stream";
    
    public byte[] Content { get; }
    public string FileName { get; }

    public FileParameter(byte[] content, string filename)
    {
        Content     = content;
        FileName    = filename;
    }
}
