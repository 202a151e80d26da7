/*
 * Validates a raw cookie string and keeps only the allowed name=value pairs, with values
 * percent-encoded, in Content. The constructor calls Set, so invalid input throws during
 * construction.
 */
using System;
using System.Linq;

public class AuthenticationCookie : IAuthenticationKey
{
    public string Content { get; private set; }

    /// <summary>
    /// Only pairs whose name exactly matches one of these, case-sensitively, survive parsing.
    /// </summary>
    private readonly string[] _validAuthenticationCookieNames = { "session", "lorredor-login" };

    public AuthenticationCookie(string content)
    {
        Set(content);
    }

    public void Set(string content)
    {
        if (string.IsNullOrEmpty(content))
        {
            throw new ArgumentException("The content of the cookie is null or empty.");
        }

        // Any occurrence of this substring, even inside a value, rejects the whole string.
        if (content.Contains("undefined"))
        {
            throw new Exception("Client cookie undefined.");
        }

        content = ParseCookie(content);
        Content = content;
    }

    private string ParseCookie(string nonParsedCookie)
    {
        // Remove ; or / characters at the end of the string
        nonParsedCookie = nonParsedCookie.TrimEnd('/', ';');

        string[] cookieComponents = nonParsedCookie.Split(';');
        string parsedCookie = "";

        foreach (string cookieComponent in cookieComponents)
        {
            // Splitting on the first '=' only keeps any later '=' inside the value; components
            // without '=' are skipped.
            string[] cookieNameContent = cookieComponent.Trim().Split(new[] { '=' }, 2);

            if (cookieNameContent.Length == 2)
            {
                // Check if this cookie is the authentication cookie
                if (_validAuthenticationCookieNames.Contains(cookieNameContent[0]))
                {
                    // For example "a=1; session=x y;" yields "session=x%20y;", and every kept pair
                    // ends with ';'.
                    parsedCookie += $"{cookieNameContent[0]}={Uri.EscapeDataString(cookieNameContent[1])};";
                }
            }
        }

        if (string.IsNullOrEmpty(parsedCookie))
        {
            throw new FormatException($"Invalid cookie: {nonParsedCookie}");
        }

        return parsedCookie;
    }
}
