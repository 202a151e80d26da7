/*
 * Contract for reading the current cookie set and merging newly received cookies into it.
 */
using System.Net;

public interface ICookies
{
    CookieCollection Get { get; }
    void Update(CookieCollection cookies);
}
