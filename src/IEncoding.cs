/// <summary>
/// Turns a string into its UTF-8 bytes behind an interface.
/// </summary>
public interface IEncoding
{
    byte[] GetUTF8Bytes(string text);
}
