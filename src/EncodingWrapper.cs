/*
 * Turns text into UTF-8 bytes, without a byte order mark, behind IEncoding.
 */
using System.Text;

public class EncodingWrapper : IEncoding
{
    public byte[] GetUTF8Bytes(string text)
    {
        return Encoding.UTF8.GetBytes(text);
    }
}
