using System;
using System.Net;

public static class LORREDORUrlParser
{
    public enum EnvironmentType
    {
        Production,
        SandboxProduction,
        // Servers addressed by IP or by a single-label name (127.0.0.1, localhost...)
        Development,
        // Legacy V4 environment checked by GuidelineRequesterV4; no URL maps to it
        ENVIRONMENT_PUBLIC
    }

    // Environment of the server at apiUrl, null if apiUrl is not an absolute URL
    public static EnvironmentType? GetEnvironment(string apiUrl)
    {
        string host = GetHost(apiUrl);
        if (host == null)
        {
            return null;
        }

        if (IsLocalHost(host))
        {
            return EnvironmentType.Development;
        }

        // Matches "sandbox" anywhere in the host. It runs after the local test, so a bare
        // "sandbox" host is Development.
        if (host.Contains("sandbox"))
        {
            return EnvironmentType.SandboxProduction;
        }

        return EnvironmentType.Production;
    }

    // Instance name of a client URL: its first host label (https://acme.lorredor.com/ gives "acme"),
    // or the whole host for an IP or single-label host; null if url is not an absolute URL
    public static string GetInstanceName(string url)
    {
        string host = GetHost(url);
        if (host == null)
        {
            return null;
        }

        // IndexOf cannot be -1 here, because a host without a dot is treated as local.
        return IsLocalHost(host) ? host : host.Substring(0, host.IndexOf('.'));
    }

    private static string GetHost(string url)
    {
        Uri uri;
        if (string.IsNullOrEmpty(url) || !Uri.TryCreate(url.Trim(), UriKind.Absolute, out uri) || string.IsNullOrEmpty(uri.Host))
        {
            return null;
        }

        // Lowercased so the "sandbox" test and instance names ignore case.
        return uri.Host.ToLowerInvariant();
    }

    private static bool IsLocalHost(string host)
    {
        IPAddress address;
        // Brackets that Uri.Host keeps around IPv6 addresses are stripped before parsing.
        return !host.Contains(".") || IPAddress.TryParse(host.Trim('[', ']'), out address);
    }
}
