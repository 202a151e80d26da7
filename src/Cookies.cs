/*
 * Keeps the current cookie set and merges each newly received set into it, with new values winning
 * by cookie name.
 */
using Zenject;
using System;
using System.Net;

public class Cookies : ICookies
{
    /// <summary>
    /// Replaced rather than changed in place on each non-empty update, so a reference taken earlier
    /// from Get keeps the older set.
    /// </summary>
    private CookieCollection _cookies = new CookieCollection();
    public CookieCollection Get => _cookies;

    public void Update(CookieCollection cookies)
    {
        if (cookies == null || cookies.Count == 0)
        {
            return;
        }

        // Example: stored {a=1, b=2} merged with incoming {a=3} gives {a=3, b=2} and logs that a
        // came back with a new value.
        var updatedCookies = new CookieCollection();
        updatedCookies.Add(cookies);

        foreach (Cookie c in _cookies)
        {
            if (updatedCookies[c.Name] == null)
            {
                updatedCookies.Add(c);
            }
            else if (!updatedCookies[c.Name].Value.Equals(c.Value))
            {
                Logger.Log($"Cookie {c.Name} received again with new value", Logger.DebugMask.NETWORK);
            }
        }

        _cookies = updatedCookies;

        var cookieNames = "";
        foreach (Cookie c in updatedCookies)
        {
            cookieNames += c.Name + ", ";
        }

        Logger.Log($"Cookies after update {updatedCookies.Count}: {cookieNames.TrimEnd(' ', ',')}", Logger.DebugMask.NETWORK);
    }
}
