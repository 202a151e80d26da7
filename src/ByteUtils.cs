/// <summary>
/// Byte array helpers.
/// </summary>
public static class ByteUtils
{
    /// <summary>
    /// Tells whether both arrays have the same length and the same bytes.
    /// </summary>
    public static bool ByteArrayEquals(byte[] a, byte[] b)
    {
        // Same reference, both null included, counts as equal.
        if (a == b)
        {
            return true;
        }

        // A single null never equals anything, and unequal lengths cannot match.
        if (a == null || b == null || a.Length != b.Length)
        {
            return false;
        }

        for (int i = 0; i < a.Length; ++i)
        {
            if (a[i] != b[i])
            {
                return false;
            }
        }

        return true;
    }
}
